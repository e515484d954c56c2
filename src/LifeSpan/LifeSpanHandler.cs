/*
 * Cancels every browser popup and sends its URL elsewhere. A background thread waits 300 ms. If
 * the Tag of the browser that raised the popup does not convert to true, the URL loads into that
 * browser. Otherwise the thread switches to the main form's thread, adds a new CefUI tab, waits
 * for its browser to initialise and loads the URL there. The new tab copies the Tag, so popups
 * from it also open as tabs.
 */
using System;
using System.Threading;
using System.Diagnostics;
using litsdk;
using litcef;
using CefSharp.WinForms;
using CefSharp;

namespace LifeSpan
{
    class LifeSpanHandler : CefSharp.ILifeSpanHandler
    {
        /// <summary>
        /// Returning true tells CefSharp the close is handled here rather than by its default
        /// behaviour.
        /// </summary>
        public bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
            return true;
        }
        public void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
        } 
        public void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
        }
        public bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            newBrowser = null;
            parentBrowser = chromiumWebBrowser as ChromiumWebBrowser;
            // Convert.ToBoolean gives false for a null Tag, so a browser without a Tag loads its
            // popups in place.
            openInNewTab = Convert.ToBoolean(parentBrowser.Tag);

            new Thread(() =>
            {
                Thread.Sleep(300);
                if (openInNewTab)
                {
                    Stopwatch stopwatch = new Stopwatch();
                    // Timing starts before the call to the UI thread, so the 30-second limit also
                    // counts time spent waiting for Invoke.
                    stopwatch.Start();
                    try
                    {
                        API.GetMainForm().Invoke(new EventHandler((a, o) =>
                        {
                            CefUI cefUi = new CefUI() { AccessibleName = targetUrl };
                            cefUi.browser.Tag = openInNewTab;
                            API.AddTabPage(cefUi);

                            // This loop runs on the UI thread, so DoEvents keeps messages pumping
                            // while the browser initialises; after 30 seconds it throws, and the
                            // failure is logged below.
                            while (cefUi.browser.IsBrowserInitialized == false)
                            {
                                Thread.Sleep(100);
                                System.Windows.Forms.Application.DoEvents();
                                if (stopwatch.ElapsedMilliseconds > 30000) throw new Exception("浏览器初始化超时!");
                            }

                            cefUi.browser.Load(targetUrl);
                        }));
                    }
                    catch (Exception ex)
                    {
                        API.WriteLog(ex.Message);
                    }
                    finally
                    {
                        stopwatch.Stop();
                    }
                }
                else
                {
                    parentBrowser.Load(targetUrl);
                }
            }).Start();
            // Returning true cancels CEF's own popup window, and newBrowser stays null.
            return true;
        }
        ChromiumWebBrowser parentBrowser = null;
        bool openInNewTab;
    }
}
