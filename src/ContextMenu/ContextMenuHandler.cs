//上下文菜单，常规操作进行屏蔽，防止用户使用破坏了它
namespace ContextMenu
{
    /// <summary>
    /// Each right-click empties the menu and flips a flag shared by every CefUI. Returning false
    /// lets CEF show its default menu, which is now empty. Picking is paused while the flag is set,
    /// so one right-click pauses it and the next resumes it.
    /// </summary>
    class ContextMenuHandler : CefSharp.IContextMenuHandler
    {
        public void OnBeforeContextMenu(CefSharp.IWebBrowser chromiumWebBrowser, CefSharp.IBrowser browser, CefSharp.IFrame frame, CefSharp.IContextMenuParams parameters, CefSharp.IMenuModel model)
        {
        }
        /// <summary>
        /// Returning true marks every menu command as handled, so CEF runs no default action for
        /// it.
        /// </summary>
        public bool OnContextMenuCommand(CefSharp.IWebBrowser chromiumWebBrowser, CefSharp.IBrowser browser, CefSharp.IFrame frame, CefSharp.IContextMenuParams parameters, CefSharp.CefMenuCommand commandId, CefSharp.CefEventFlags eventFlags)
        {
            return true;
        }
        public void OnContextMenuDismissed(CefSharp.IWebBrowser chromiumWebBrowser, CefSharp.IBrowser browser, CefSharp.IFrame frame)
        {
        }
        public bool RunContextMenu(CefSharp.IWebBrowser chromiumWebBrowser, CefSharp.IBrowser browser, CefSharp.IFrame frame, CefSharp.IContextMenuParams parameters, CefSharp.IMenuModel model, CefSharp.IRunContextMenuCallback callback)
        {
            model.Clear();
            litcef.CefUI.ContextMenuToggled = !litcef.CefUI.ContextMenuToggled;
            return false;
        }
    }
}
