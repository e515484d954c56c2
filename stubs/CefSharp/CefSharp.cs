// Stand-in for CefSharp, the Chromium Embedded Framework for WinForms, which runs only on Windows:
// only the types and members that litcef uses. Cef starts Debian's Chromium, headless, through
// PuppeteerSharp; the interfaces hold only the members that this stand-in calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using P = PuppeteerSharp;

namespace CefSharp
{
    public static class Cef
    {
        static P.IBrowser chromium;
        internal static P.IBrowserContext Context;
        internal static readonly string DownloadDir = Path.Combine(Path.GetTempPath(), "litcef-downloads");
        static readonly object StartLock = new object();

        /// <summary>
        /// Runs the browser calls given to it one at a time, in order, off the WinForms thread.
        /// </summary>
        public static TaskFactory UIThreadTaskFactory { get; } = new TaskFactory(new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler);

        internal static T Run<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();

        internal static void Run(Func<Task> call) => Task.Run(call).GetAwaiter().GetResult();

        internal static void Start()
        {
            lock (StartLock)
                if (chromium == null)
                {
                    chromium = Run(() => P.Puppeteer.LaunchAsync(new P.LaunchOptions
                    {
                        ExecutablePath = Environment.GetEnvironmentVariable("CHROMIUM_PATH") ?? "/usr/bin/chromium",
                        Args = new[] { "--no-sandbox", "--disable-gpu", "--disable-background-networking", "--disable-component-update", "--disable-sync", "--no-first-run" },
                    }));
                    SetProxy("");
                }
        }

        /// <summary>
        /// The shared request context becomes a new one through that proxy server (none when
        /// empty); each browser moves into it at its next Load. Its downloads go into DownloadDir,
        /// each named by its guid, until the browser that began it moves the file.
        /// </summary>
        internal static void SetProxy(string server) => Context = Run(() => chromium.CreateBrowserContextAsync(new P.BrowserContextOptions
        {
            ProxyServer = server == "" ? null : server,
            DownloadBehavior = new P.DownloadBehavior { Policy = P.DownloadPolicy.AllowAndName, DownloadPath = DownloadDir },
        }));

        public static void Shutdown()
        {
            UIThreadTaskFactory.StartNew(() => { }).Wait();
            lock (StartLock)
            {
                chromium?.CloseAsync().Wait();
                chromium = null;
            }
        }
    }

    public interface IWebBrowser
    {
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }
        List<string> GetFrameNames();
        IFrame GetFrame(string name);
        IBrowserHost GetHost();
        Task<bool> PrintToPdfAsync(string path, PdfPrintSettings settings = null);
    }

    public interface IFrame
    {
        bool IsMain { get; }
        IBrowser Browser { get; }
        Task<JavascriptResponse> EvaluateScriptAsync(string script, string scriptUrl = "about:blank", int startLine = 1, TimeSpan? timeout = null);
        void ExecuteJavaScriptAsync(string code, string scriptUrl = "about:blank", int startLine = 1);
        Task<string> GetSourceAsync();
    }

    public interface IBrowserHost
    {
        IRequestContext RequestContext { get; }
    }

    public interface IRequestContext
    {
        bool SetPreference(string name, object value, out string error);
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }

    public class PdfPrintSettings
    {
        /// <summary>
        /// In percent; 0 is the default.
        /// </summary>
        public int ScaleFactor { get; set; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public bool IsLoading { get; set; }
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
        public IFrame Frame { get; set; }
        public string Url { get; set; }
    }

    public class FrameLoadEndEventArgs : FrameLoadStartEventArgs
    {
    }

    public interface ILifeSpanHandler
    {
        bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser);
    }

    public interface IContextMenuHandler
    {
        bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public interface IMenuModel
    {
        bool Clear();
    }

    public interface IJsDialogHandler
    {
        bool OnJSDialog(IWebBrowser browserControl, IBrowser browser, string originUrl, CefJsDialogType dialogType, string messageText, string defaultPromptText, IJsDialogCallback callback, ref bool suppressMessage);
    }

    public interface IJsDialogCallback
    {
        void Continue(bool success, string userInput = "");
    }

    public enum CefJsDialogType { Alert, Confirm, Prompt }

    public interface IDownloadHandler
    {
        void OnBeforeDownload(IWebBrowser browserControl, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);
        void OnDownloadUpdated(IWebBrowser browserControl, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback);
    }

    public class DownloadItem
    {
        public string Url { get; set; }
    }

    public interface IBeforeDownloadCallback : IDisposable
    {
        bool IsDisposed { get; }
        void Continue(string downloadPath, bool showDialog);
    }

    public interface IRequestHandler
    {
        IResourceRequestHandler GetResourceRequestHandler(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling);
    }

    public interface IRequest
    {
        string Url { get; }
        string Method { get; }
    }

    // Named by litcef only in signatures that this stand-in never calls.
    public interface IPopupFeatures { }
    public interface IWindowInfo { }
    public interface IBrowserSettings { }
    public interface IContextMenuParams { }
    public interface IRunContextMenuCallback { }
    public interface IDownloadItemCallback { }
    public interface IAuthCallback { }
    public interface IResourceRequestHandler { }
    public interface ISslInfo { }
    public interface IRequestCallback { }
    public interface ISelectClientCertificateCallback { }
    public enum WindowOpenDisposition { }
    public enum CefMenuCommand { }
    public enum CefEventFlags { }
    public enum CefErrorCode { }
    public enum CefTerminationStatus { }
}
