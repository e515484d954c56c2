/*
 * Runs user JavaScript in a chosen frame of the selected browser and can store the result as a
 * string variable. Variables in the code are replaced first. The frame is found by name, and a
 * missing frame raises an exception. Script errors are logged rather than rethrown, leaving an
 * empty result. Each run ends with a short pause.
 */
using CefSharp;
using CefSharp.WinForms;
using litsdk;
using System;
using System.Threading;

namespace litcef
{
    [ActivityInfo(Name = "执行Js", IsFront = false, IsWinForm = true, RefFile = nameof(CefSharp), Index = 24)]

    public class CefRunJs : litcore.iecef.RunJs
    {
        public override void Execute(ActivityContext context)
        {
            CefLoad.LoadBrowser();
            ChromiumWebBrowser chromeHost = CefLoad.CefUI_Select!.browser;
            string result = "";
            var execjs = context.ReplaceVar(JsCode)!;
            // A null frame ends Execute with an exception whose message includes the requested
            // FrameName.
            var frame = CefLoad.GetIframe(chromeHost, FrameName!) 
                ?? throw new Exception(Resources.CefRunJs_main_frame_Load_failed_ + FrameName);
            try
            {
                var ret = frame.EvaluateScriptAsync(execjs, chromeHost.Address, 1, System.TimeSpan.FromSeconds(20))
                    .Result.Result;
                // A script that returns undefined or null yields an empty string.
                result = ret == null ? "" : ret.ToString()!;
            }
            catch
            {
                API.WriteLog(Resources.CefRunJs_main_push_JsCode_produce_exception);
            }
            if (string.IsNullOrEmpty(SaveVarName) == false)
            {
                context.SetVarStr(this.SaveVarName!, result);
                // Only the length is logged; for example, a result of "hello" logs 5.
                API.WriteLog(Resources.CefRunJs_ + SaveVarName + ": " + result.Length);
            }
            else
            {
                API.WriteLog(Resources.CefRunJs_push_JsCode_out_);
            }
            // Pauses 200 ms after every run, whether or not the result was saved.
            Thread.Sleep(200);
        }

        public override void ShowConfig()
        {
            if (CefLoad.LazyInstance.IsValueCreated == false)
            {
                CefLoad.LazyInstance.Value.LoadHomeBrowser();
            }
            // Set before base.ShowConfig so the base configuration offers saving the script's
            // return value.
            SupportSaveJsReturn = true;
            base.ShowConfig();
        }

        public override void Validate(ActivityContext context)
        {
            if (CefLoad.LazyInstance.IsValueCreated == false)
            {
                if (API.GetMainForm != null)
                {
                    CefLoad.LazyInstance.Value.LoadHomeBrowser();
                }
            }
            base.Validate(context);
        }

        public override ActivityGroup Group => ActivityGroup.hy;
    }
}
