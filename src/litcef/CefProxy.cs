/*
 * Sets a fixed proxy server on the selected browser's request context. The preference change is
 * queued on the CEF UI thread through Cef.UIThreadTaskFactory. Execute does not wait for the
 * queued task, so the change and its log lines may occur after Execute has returned. Validate and
 * ShowConfig create the home browser first when the lazy CefLoad instance does not yet exist.
 */
using CefSharp;
using CefSharp.WinForms;
using litsdk;
using System.Collections.Generic;

namespace litcef
{
    [ActivityInfo(Name = "设置代理", IsFront = false, IsWinForm = true, RefFile = nameof(CefSharp), Index = 56)]

    public class CefProxy : litcore.iecef.Proxy
    {
        public override void Execute(ActivityContext context)
        {
            CefLoad.LoadBrowser();
            ChromiumWebBrowser chromeHost = CefLoad.CefUI_Select!.browser;
            // Resolved on the calling thread before queuing; the lambda captures this string.
            var proxy = context.ReplaceVar(this.ProxySetting)!;

            // Request-context preferences are changed on the CEF UI thread, so the work is queued
            // there.
            Cef.UIThreadTaskFactory.StartNew(() =>
            {
                var rCtx = chromeHost.GetBrowser().GetHost().RequestContext;
                if (rCtx.SetPreference("proxy", new Dictionary<string, object>
                {
                    ["mode"] = "fixed_servers",
                    ["server"] = proxy,
                }, out string error))
                {
                    // An empty proxy string that was applied successfully is reported as the proxy
                    // being cancelled.
                    if (string.IsNullOrEmpty(proxy))
                    {
                        API.WriteLog("代理已被取消");
                        return;
                    }
                    // Nothing is logged when SetPreference fails; its error text is
                    // discarded.
                    API.WriteLog("代理已设定为：" + proxy);
                }
            });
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

        public override void ShowConfig()
        {
            if (CefLoad.LazyInstance.IsValueCreated == false)
            {
                CefLoad.LazyInstance.Value.LoadHomeBrowser();
            }
            base.ShowConfig();
        }
        public override ActivityGroup Group => ActivityGroup.hy;
    }
}
