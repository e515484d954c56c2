using System;
using CefSharp;
using CefSharp.WinForms;
using litsdk;

namespace litcef
{
    /// <summary>
    /// The browser that the activities work on.
    /// </summary>
    public class CefLoad
    {
        public static readonly Lazy<CefLoad> LazyInstance = new Lazy<CefLoad>(() => new CefLoad());

        public static CefUI CefUI_Select;

        /// <summary>
        /// Selects the default browser when none is selected or the selected one has been closed,
        /// and puts the selected one on a tab of the host when it is on none.
        /// </summary>
        public static void LoadBrowser()
        {
            if (CefUI_Select == null || CefUI_Select.IsDisposed)
                CefUI_Select = CefUI.Instance;
            if (CefUI_Select.Parent == null)
                API.AddTabPage(CefUI_Select);
        }

        /// <summary>
        /// The main frame for an empty name, else the frame of that name; null when there is none.
        /// </summary>
        public static IFrame GetIframe(ChromiumWebBrowser browser, string frameName) =>
            string.IsNullOrEmpty(frameName) ? browser.GetMainFrame() : browser.GetBrowser().GetFrame(frameName);

        /// <summary>
        /// 加载首页浏览器
        /// </summary>
        public void LoadHomeBrowser() => LoadBrowser();
    }
}
