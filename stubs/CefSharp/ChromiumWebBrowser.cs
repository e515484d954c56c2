// Stand-in for CefSharp.WinForms' ChromiumWebBrowser: a control backed by one page of the headless
// Chromium that Cef starts, showing that page as a picture and forwarding clicks into it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using P = PuppeteerSharp;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        internal P.IPage Page;
        Image picture;
        bool closePopup;
        readonly Dictionary<string, (DownloadItem Item, string Path)> downloads = new Dictionary<string, (DownloadItem, string)>();

        public IContextMenuHandler MenuHandler { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }
        public IJsDialogHandler JsDialogHandler { get; set; }
        public IDownloadHandler DownloadHandler { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public bool IsBrowserInitialized => Page != null;
        public string Address => Page.Url;

        public ChromiumWebBrowser(string address)
        {
            Cef.Start();
            Attach(Cef.Run(() => Cef.Context.NewPageAsync()));
            if (address != "about:blank") Load(address);
        }

        public IBrowser GetBrowser() => new Browser(this);

        public IFrame GetMainFrame() => GetBrowser().MainFrame;

        /// <summary>
        /// Navigates without waiting for the page; first moves to the shared request context
        /// when a proxy has made a new one.
        /// </summary>
        public void Load(string url) => Cef.UIThreadTaskFactory.StartNew(() => Cef.Run(async () =>
        {
            if (Page.BrowserContext.Id != Cef.Context.Id)
            {
                var old = Page;
                Attach(await Cef.Context.NewPageAsync());
                await old.CloseAsync();
            }
            _ = Page.GoToAsync(url).ContinueWith(t => t.Exception);
        }));

        void Attach(P.IPage page)
        {
            page.Client.MessageReceived += (s, e) => { if (page == Page) OnMessage(e.MessageID, e.MessageData); };
            page.Dialog += OnDialog;
            page.Popup += (s, e) => { if (closePopup) e.PopupPage.CloseAsync().ContinueWith(t => t.Exception); };
            page.Request += (s, e) =>
            {
                var disable = false;
                RequestHandler?.GetResourceRequestHandler(this, GetBrowser(), e.Request.Frame == null ? null : new Frame(GetBrowser(), e.Request.Frame),
                    new Request { Url = e.Request.Url, Method = e.Request.Method.ToString() }, e.Request.IsNavigationRequest, false, "", ref disable);
            };
            Page = page;
            FitViewport();
        }

        void OnMessage(string id, JsonElement data)
        {
            switch (id)
            {
                case "Page.frameStartedLoading":
                case "Page.frameStoppedLoading":
                    var frame = Page.Frames.FirstOrDefault(f => f.Id == data.GetProperty("frameId").GetString());
                    if (frame == null) return;
                    var args = new FrameLoadEndEventArgs { Frame = new Frame(GetBrowser(), frame), Url = frame.Url };
                    var loading = id == "Page.frameStartedLoading";
                    if (loading && args.Frame.IsMain) LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs { IsLoading = true });
                    if (loading) FrameLoadStart?.Invoke(this, args);
                    else FrameLoadEnd?.Invoke(this, args);
                    if (loading || !args.Frame.IsMain) return;
                    LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs { IsLoading = false });
                    TakePicture();
                    break;
                case "Page.windowOpen":
                    var noJavascriptAccess = false;
                    closePopup = LifeSpanHandler?.OnBeforePopup(this, GetBrowser(), GetMainFrame(), data.GetProperty("url").GetString(), data.GetProperty("windowName").GetString(),
                        default, data.GetProperty("userGesture").GetBoolean(), null, null, null, ref noJavascriptAccess, out _) == true;
                    break;
                case "Page.downloadWillBegin":
                    var item = new DownloadItem { Url = data.GetProperty("url").GetString() };
                    var callback = new BeforeDownloadCallback();
                    DownloadHandler?.OnBeforeDownload(this, GetBrowser(), item, callback);
                    downloads[data.GetProperty("guid").GetString()] = (item, callback.Path);
                    break;
                case "Page.downloadProgress":
                    var guid = data.GetProperty("guid").GetString();
                    if (!downloads.TryGetValue(guid, out var download)) return;
                    DownloadHandler?.OnDownloadUpdated(this, GetBrowser(), download.Item, null);
                    if (data.GetProperty("state").GetString() != "completed") return;
                    var file = Path.Combine(Cef.DownloadDir, guid);
                    if (download.Path == null)
                        File.Delete(file);
                    else
                    {
                        File.Delete(download.Path);
                        File.Move(file, download.Path);
                    }
                    break;
            }
        }

        void OnDialog(object sender, P.DialogEventArgs e)
        {
            if (!Enum.TryParse(e.Dialog.DialogType.ToString(), out CefJsDialogType type))
            {
                e.Dialog.Accept();
                return;
            }
            var suppressMessage = false;
            var callback = new JsDialogCallback { Dialog = e.Dialog };
            if (JsDialogHandler?.OnJSDialog(this, GetBrowser(), Address, type, e.Dialog.Message, e.Dialog.DefaultValue, callback, ref suppressMessage) != true)
                callback.Continue(false);
        }

        /// <summary>
        /// Asks Chromium itself for the picture: a capture that never returns (as one taken while
        /// a page commits can) then holds up no other call.
        /// </summary>
        void TakePicture() => Task.Run(async () =>
        {
            var shot = await Page.Client.SendAsync<JsonElement>("Page.captureScreenshot");
            picture = Image.FromStream(new MemoryStream(Convert.FromBase64String(shot.GetProperty("data").GetString())));
            if (IsHandleCreated) BeginInvoke(new Action(Invalidate));
        }).ContinueWith(t => t.Exception);

        void FitViewport()
        {
            if (Page != null && Width > 0 && Height > 0)
                Page.SetViewportAsync(new P.ViewPortOptions { Width = Width, Height = Height }).ContinueWith(t => TakePicture());
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            FitViewport();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (picture != null) e.Graphics.DrawImage(picture, 0, 0);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Left)
                Task.Run(async () =>
                {
                    // Chromium leaves the input of a page in the background waiting.
                    await Page.BringToFrontAsync();
                    await Page.Mouse.ClickAsync(e.X, e.Y);
                }).ContinueWith(t => TakePicture());
            else if (e.Button == MouseButtons.Right)
                MenuHandler?.RunContextMenu(this, GetBrowser(), GetMainFrame(), null, new MenuModel(), null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Page.CloseAsync().ContinueWith(t => t.Exception);
            base.Dispose(disposing);
        }
    }

    class Browser : IBrowser
    {
        readonly ChromiumWebBrowser owner;

        public Browser(ChromiumWebBrowser owner) => this.owner = owner;

        public IFrame MainFrame => new Frame(this, owner.Page.MainFrame);

        public List<string> GetFrameNames() => owner.Page.Frames.Select(Name).ToList();

        public IFrame GetFrame(string name) => owner.Page.Frames.Where(f => Name(f) == name).Select(f => new Frame(this, f)).FirstOrDefault();

        /// <summary>
        /// The main frame's name is ""; a sub-frame without a name goes by its id.
        /// </summary>
        static string Name(P.IFrame frame) => frame.ParentFrame == null ? "" : string.IsNullOrEmpty(frame.Name) ? frame.Id : frame.Name;

        public IBrowserHost GetHost() => new BrowserHost();

        public Task<bool> PrintToPdfAsync(string path, PdfPrintSettings settings = null)
        {
            var page = owner.Page;
            return Task.Run(() => page.PdfAsync(path, new P.PdfOptions { Scale = settings?.ScaleFactor > 0 ? settings.ScaleFactor / 100m : 1 }))
                .ContinueWith(t => t.Exception == null);
        }
    }

    class Frame : IFrame
    {
        readonly P.IFrame frame;

        public Frame(IBrowser browser, P.IFrame frame)
        {
            Browser = browser;
            this.frame = frame;
        }

        public bool IsMain => frame.ParentFrame == null;

        public IBrowser Browser { get; }

        /// <summary>
        /// The script's completion value, once a Promise that it gives has settled.
        /// </summary>
        public Task<JavascriptResponse> EvaluateScriptAsync(string script, string scriptUrl = "about:blank", int startLine = 1, TimeSpan? timeout = null) => Task.Run(async () =>
        {
            try
            {
                var value = frame.EvaluateExpressionAsync<JsonElement>(script);
                if (timeout != null && await Task.WhenAny(value, Task.Delay(timeout.Value)) != value)
                    return new JavascriptResponse { Message = "Timeout" };
                return new JavascriptResponse { Success = true, Result = Convert(await value) };
            }
            catch (Exception e)
            {
                return new JavascriptResponse { Message = e.Message };
            }
        });

        static object Convert(JsonElement value)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.String: return value.GetString();
                case JsonValueKind.Number: return value.TryGetInt32(out var i) ? i : (object)value.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Array: return value.EnumerateArray().Select(Convert).ToList();
                case JsonValueKind.Object: return value.EnumerateObject().ToDictionary(p => p.Name, p => Convert(p.Value));
                default: return null;
            }
        }

        public void ExecuteJavaScriptAsync(string code, string scriptUrl = "about:blank", int startLine = 1) =>
            Task.Run(() => frame.EvaluateExpressionAsync(code)).ContinueWith(t => t.Exception);

        public Task<string> GetSourceAsync() => Task.Run(() => frame.GetContentAsync());
    }

    class BrowserHost : IBrowserHost
    {
        public IRequestContext RequestContext { get; } = new RequestContext();
    }

    /// <summary>
    /// The one request context that all browsers share.
    /// </summary>
    class RequestContext : IRequestContext
    {
        public bool SetPreference(string name, object value, out string error)
        {
            error = null;
            if (name != "proxy" || !(value is IDictionary<string, object> proxy) || !Equals(proxy["mode"], "fixed_servers"))
            {
                error = "Only the proxy preference in fixed_servers mode is supported";
                return false;
            }
            Cef.SetProxy(proxy["server"] as string ?? "");
            return true;
        }
    }

    class MenuModel : IMenuModel
    {
        public bool Clear() => true;
    }

    class JsDialogCallback : IJsDialogCallback
    {
        public P.Dialog Dialog;

        public void Continue(bool success, string userInput = "") =>
            (success ? Dialog.Accept(userInput) : Dialog.Dismiss()).ContinueWith(t => t.Exception);
    }

    class BeforeDownloadCallback : IBeforeDownloadCallback
    {
        public string Path;

        public bool IsDisposed { get; private set; }

        public void Continue(string downloadPath, bool showDialog) => Path = downloadPath;

        public void Dispose() => IsDisposed = true;
    }

    class Request : IRequest
    {
        public string Url { get; set; }
        public string Method { get; set; }

        public override string ToString() => Method + " " + Url;
    }
}
