/*
 * Hosts a Chromium browser in a WinForms control and, in design mode, lets the user pick page
 * elements by hovering. Each instance attaches context-menu, popup, dialog, download and request
 * handlers. When a design context exists, it also hooks frame load events and a 60 ms timer. A
 * finished main-frame load injects helper script and turns picking on, and a new main-frame load
 * turns it off. On each tick, if the pointer is over this control in the selected tab, a selector
 * script runs and its result goes to SetXPath. Form activation starts and stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using litsdk;

namespace litcef
{
    public class CefUI : System.Windows.Forms.UserControl
    {
        static CefUI s_Instance;
        public static CefUI Instance
        {
            get
            {
                // A disposed instance is also replaced. Creation goes through Invoke so the
                // control and its browser are built on the main form's thread.
                if (s_Instance == null || s_Instance.IsDisposed)
                {
                    // 使用 Invoke 方法确保线程安全
                    API.GetMainForm().Invoke((EventHandler)(delegate
                    {
                        s_Instance = new CefUI() { AccessibleName = "当前选择浏览器" };
                    }));
                }
                return s_Instance;
            }
        }

        public ChromiumWebBrowser browser;
        internal DownloadHandling.DownloadHandler ClientDownloadHandler = new DownloadHandling.DownloadHandler();

        public CefUI()
        {
            InitializeComponent();
            browser = new ChromiumWebBrowser("about:blank");

            this.Controls.Add(this.browser);
            this.browser.Dock = DockStyle.Fill;

            browser.MenuHandler = new global::ContextMenu.ContextMenuHandler();
            browser.LifeSpanHandler = new LifeSpan.LifeSpanHandler();
            browser.JsDialogHandler = new BrowserDialogs.JsDialogHandler();
            browser.DownloadHandler = ClientDownloadHandler;
            browser.RequestHandler = new RequestHandling.RequestHandler();

            if (API.GetDesignActivityContext != null)
            {
                browser.FrameLoadEnd += Browser_FrameLoadEnd;
                browser.FrameLoadStart += Browser_FrameLoadStart;
                // The timer starts before the control loads, but ticks do nothing until a page
                // finishes loading and BackReload is set.
                timer.Enabled = true;
            }

            this.Tag = StringTable.G8e7e4SeYl(3278);
        }
        bool BackReload = false;
        private void CefUI_Deactivate(object sender, System.EventArgs e)
        {
            timer.Enabled = false;
        }
        private void CefUI_Activated(object sender, System.EventArgs e)
        {
            timer.Enabled = true;
        }
        void Browser_FrameLoadStart(object sender, CefSharp.FrameLoadStartEventArgs e)
        {
            // Only a main-frame navigation turns picking off; loads in subframes leave it
            // unchanged.
            if (API.GetDesignActivityContext() != null && e.Frame.IsMain)
            {
                BackReload = false;
            }
        }
        void Browser_FrameLoadEnd(object sender, CefSharp.FrameLoadEndEventArgs e)
        {
            if (API.GetDesignActivityContext() != null)
            {
                // The initial about:blank page is skipped, so picking stays off until a real page
                // loads in the main frame.
                if (e.Frame != null && e.Frame.IsMain && e.Url != "about:blank")
                {
                    string js = litcore.iecef.XPath.GetAfterLoadJs();
                    e.Frame.ExecuteJavaScriptAsync(js, "about:blank", 1);
                    BackReload = true;
                }
            }
        }
        private void Timer_Tick(object sender, System.EventArgs e)
        {
            if (BackReload == false) return;
            if (this.IsDisposed) return;

            // Each guard from here returns early. Script runs only when the pointer is inside this
            // control, the context-menu flag is off, a SetXPath receiver exists and this control's
            // tab is the selected one.
            if (!this.ClientRectangle.Contains(this.PointToClient(Control.MousePosition)))
            {
                return;
            }

            if (ContextMenuToggled)
            {
                return;
            }

            if (API.SetXPath == null || tabControl == null)
            {
                return;
            }

            // tabPage stays null when the control is not placed directly in a TabPage, which turns
            // picking off for it.
            if (tabPage == null)
            {
                return;
            }

            if (this.tabControl.SelectedTab != tabPage)
            {
                return;
            }

            string selector = litcore.iecef.XPath.GetRnd();
            // Removing the namespaced handler before binding it keeps a single window handler,
            // even though this runs every 60 ms.
            string js = "console.log($('" + selector + "').length);$('" + selector + "').blur();$(window).unbind('touchstart click.DemoBind').bind('touchstart click.DemoBind', function (e){$('" + selector + "').focus();});";

            // The continuation is not marshalled back to the UI thread. Any non-null script result
            // becomes a one-item list passed to SetXPath with an empty first argument.
            browser.GetMainFrame().EvaluateScriptAsync(js, "about:blank", 1).ContinueWith(x =>
            {
                var result = x.Result.Result;
                if (result != null)
                {
                    var xpaths = new List<string> { result.ToString() };
                    API.SetXPath?.Invoke("", xpaths);
                }
            });
        }
        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The form outlives this control, so its events must no longer reach it.
            if (form != null)
            {
                form.Activated -= CefUI_Activated;
                form.Deactivate -= CefUI_Deactivate;
            }
            timer.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timer
            // 
            this.timer.Interval = 60;
            this.timer.Tick += new System.EventHandler(this.Timer_Tick);
            // 
            // CefUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "网页浏览器";
            this.Load += new System.EventHandler(this.CefUI_Load);
            this.ResumeLayout(false);
        }

        #endregion
        void CefUI_Load(object sender, System.EventArgs e)
        {
            form = this.FindForm();
            // These handlers stop the timer while the form is inactive and start it again when the
            // form is activated; Dispose removes them.
            form.Activated += CefUI_Activated;
            form.Deactivate += CefUI_Deactivate;

            var page = this.Parent as System.Windows.Forms.TabPage;
            if (page == null)
            {
                return;
            }

            tabPage = page;
            tabControl = page.Parent as System.Windows.Forms.TabControl;
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timer;
        /// <summary>
        /// Static, so one right-click toggle pauses picking in every CefUI instance.
        /// </summary>
        internal static bool ContextMenuToggled;
        TabPage tabPage;
        TabControl tabControl;
        Form form;
    }
}
