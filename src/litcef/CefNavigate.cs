/*
 * Loads a URL in the selected Chromium browser and blocks until the page reports that loading has
 * finished or the configured timeout passes. Execute sets a static flag and subscribes a handler
 * that copies each LoadingStateChanged IsLoading value into it. It then polls every 300 ms,
 * checking for cancellation and pumping Windows messages. The finally block clears the flag and
 * unsubscribes, so no handler stays attached after Execute returns, even on cancellation.
 */
using CefSharp;
using CefSharp.WinForms;
using litsdk;
using System.Diagnostics;
using System.Threading;

namespace litcef
{
    [ActivityInfo(Name = "打开网页", IsFront = false, IsWinForm = true, RefFile = nameof(CefSharp), Index = 4)]
    public class CefNavigate : litcore.iecef.Navigate
    {
        /// <summary>
        /// Static so the static handler can write it; every CefNavigate instance shares this one
        /// flag.
        /// </summary>
        static bool isloading = false;
        public override void Execute(ActivityContext context)
        {
            CefLoad.LoadBrowser();
            ChromiumWebBrowser chromeHost = CefLoad.CefUI_Select!.browser;
            string url = context.ReplaceVar(this.Url)!;

            context.ReplaceVar(Referer);
            chromeHost.Tag = NewWindow;
            Stopwatch stopWatch = new Stopwatch();
            try
            {
                isloading = true;
                chromeHost.LoadingStateChanged += CefNavigate_LoadingStateChanged;//设置事件
                // 开始加载页面
                chromeHost.Load(url);
                stopWatch.Start();
                // The first check comes only after this one-second sleep, so even a fast load
                // waits about a second.
                Thread.Sleep(1000);

                // 等待加载结果
                while (isloading)
                {
                    context.ThrowIfCancellationRequested();
                    Thread.Sleep(300);
                    // Pumps pending Windows messages so the browser control's events can still be
                    // handled while this loop blocks.
                    System.Windows.Forms.Application.DoEvents();
                    // Elapsed time includes the initial one-second sleep; for example,
                    // TimeOutSenconds = 5 breaks the loop once more than 5000 ms have passed since
                    // Load.
                    if (stopWatch.ElapsedMilliseconds > this.TimeOutSenconds * 1000)
                    { // 超时
                        stopWatch.Stop();
                        API.WriteLog("操作超时");
                        break;
                    }
                }
                // 终止等待
                stopWatch.Stop();
                API.WriteLog("页面加载等待结束");
            }
            finally
            {
                isloading = false;
                chromeHost.LoadingStateChanged -= CefNavigate_LoadingStateChanged;
            }
        }

        private static void CefNavigate_LoadingStateChanged(object? sender, LoadingStateChangedEventArgs e)
        {
            isloading = e.IsLoading;//设置标志
        }

        public override void ShowConfig()
        {
            if (CefLoad.LazyInstance.IsValueCreated == false)
            {
                CefLoad.LazyInstance.Value.LoadHomeBrowser();
            }
            // Set before base.ShowConfig so the base configuration sees it.
            SupportReferer = false;
            base.ShowConfig();
        }

        public override void Validate(ActivityContext context)
        {
            if (CefLoad.LazyInstance.IsValueCreated == false)
            {
                // The home browser is created here only when a main form exists; otherwise
                // validation goes on without it.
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
