namespace BrowserDialogs
{
    using CefSharp;

    /// <summary>
    /// 弹窗处理
    /// </summary>
    internal class JsDialogHandler : IJsDialogHandler
    {
        /// <summary>
        /// 弹窗处理
        /// </summary>
        /// <param name="browserControl"></param>
        /// <param name="browser"></param>
        /// <param name="messageText"></param>
        /// <param name="isReload"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public bool OnBeforeUnloadDialog(IWebBrowser browserControl, IBrowser browser, string messageText, bool isReload, IJsDialogCallback callback)
        {
            return true;
        }

        /// <summary>
        /// 弹窗处理
        /// </summary>
        /// <param name="browserControl"></param>
        /// <param name="browser"></param>
        public void OnDialogClosed(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public bool OnJSDialog(IWebBrowser browserControl, IBrowser browser, string originUrl, CefJsDialogType dialogType, string messageText, string defaultPromptText, IJsDialogCallback callback, ref bool suppressMessage)
        {
            switch (dialogType)
            {
                // Alert处理
                case CefJsDialogType.Alert:
                    {
                        // 点击弹窗Yes
                        callback.Continue(true);
                        suppressMessage = false;
                        return true;
                    }

                // Cofirm处理，点击OK
                case CefJsDialogType.Confirm:
                    {
                        callback.Continue(true, string.Empty);
                        suppressMessage = false;
                        return true;
                    }

                // Prompt处理
                case CefJsDialogType.Prompt:
                    {
                        callback.Continue(true);
                        suppressMessage = false;
                        return true;
                    }
            }

            // 返回false，执行默认操作；返回true，不执行默认操作
            return false;
        }

        /// <summary>
        /// 重设弹窗状态
        /// </summary>
        /// <param name="browserControl"></param>
        /// <param name="browser"></param>
        public void OnResetDialogState(IWebBrowser browserControl, IBrowser browser)
        {
        }
    }
}
