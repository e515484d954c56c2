namespace litcef
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using CefSharp;
    using CefSharp.WinForms;
    using litcore.ictype;
    using litcore.iecef;
    using litsdk;
    using Newtonsoft.Json;

    /// <summary>
    /// 取值点击
    /// </summary>
    [ActivityInfo(Name = "取值点击", IsWinForm = true, Index = 8, IsFront = false, RefFile = "CefSharp")]
    public class CefXPath : XPath
    {
        /// <summary>
        /// 活动组
        /// </summary>
        public override ActivityGroup Group => ActivityGroup.Cef;

        /// <summary>
        /// 执行XPath操作
        /// </summary>
        /// <param name="context"></param>
        public override void Execute(ActivityContext context)
        {
            CefLoad.LoadBrowser();
            var browser = CefLoad.CefUI_Select.browser;

            // 变量处理
            var xpath = context.ReplaceVar(XPathStr).Trim();
            if (xpath == "") throw new Exception("XPath为空");
            var lines = xpath.Replace("\r", "").Split('\n').ToList();

            var frame = CefLoad.GetIframe(browser, FrameName);
            if (frame == null) throw new Exception("指定的FrameName错误:" + FrameName);

            // 获取xpath元素对应的信息
            switch (XPathType)
            {
                case XPathType.GetAttValue:
                    {
                        var jscode = CefXPath.CefGetAttByXPathJs(lines, Attribute, false);
                        var result = frame.EvaluateScriptAsync(jscode).Result.Result;
                        if (result == null)
                            throw new Exception("GetAttValue值为 NULL");

                        var info = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(result.ToString());
                        var firstValue = info.Count == 0 ? "" : info[0];

                        // 变量保存
                        if (context.ContainsStr(RWVarName))
                        {
                            context.SetVarStr(RWVarName, firstValue);
                            API.WriteLog($"GetAttValue值为：{firstValue.Length}");
                        }
                        else if (context.ContainsInt(RWVarName))
                        {
                            int number = 0;
                            if (int.TryParse(firstValue, out number))
                            {
                                API.WriteLog("延时</Sleep>" + firstValue);
                            }
                            else
                            {
                                API.WriteLog("延时</Sleep>格式错误" + firstValue);
                            }

                            context.SetVarInt(RWVarName, number);
                        }
                        else if (context.ContainsList(RWVarName))
                        {
                            context.AddVarListList(RWVarName, info);
                            API.WriteLog("GetAttValue成功");
                        }

                        break;
                    }

                case XPathType.SetAttValue:
                    {
                        var value = context.GetStr(RWVarName);

                        var jscode = CefXPath.CefSetAttByXPathJs(lines, Attribute, value, false);
                        var result = frame.EvaluateScriptAsync(jscode).Result.Result;
                        if (null == result || result.ToString() != "true")
                            throw new Exception("SetAttValue值为 NULL");

                        API.WriteLog("SetAttValue成功");
                        break;
                    }

                case XPathType.Click:
                    {
                        var jscode = CefXPath.CefClickByXPathJs(lines, Attribute, false);
                        var result = frame.EvaluateScriptAsync(jscode).Result.Result;
                        if (result != null && result.ToString() == "true")
                            API.WriteLog("点击成功");
                        else
                            API.WriteLog("点击位置值为 NULL");

                        break;
                    }
                default:
                    break;
            }

            // 执行指定延时，检测到取消指令则中止
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            while (stopwatch.ElapsedMilliseconds < Sleep)
            {
                Thread.Sleep(100);
                Application.DoEvents();
                context.ThrowIfCancellationRequested();
            }

            stopwatch.Stop();
        }

        /// <summary>
        /// 校验
        /// </summary>
        /// <param name="context"></param>
        public override void Validate(ActivityContext context)
        {
            if (!CefLoad.LazyInstance.IsValueCreated && API.GetMainForm != null)
                CefLoad.LazyInstance.Value.LoadHomeBrowser();

            base.Validate(context);
        }

        /// <summary>
        /// 配置面板
        /// </summary>
        public override void ShowConfig()
        {
            // 加载首页浏览器
            if (!CefLoad.LazyInstance.IsValueCreated)
                CefLoad.LazyInstance.Value.LoadHomeBrowser();

            base.ShowConfig();
        }
    }
}
