namespace DownloadHandling
{
    using System.Windows.Forms;
    using CefSharp;
    using litsdk;

    /// <summary>
    /// 下载句柄
    /// </summary>
    internal class DownloadHandler : IDownloadHandler
    {
        /// <summary>
        /// 开始接收处理
        /// </summary>
        /// <param name="browserControl"></param>
        /// <param name="browser"></param>
        /// <param name="downloadItem"></param>
        /// <param name="callback"></param>
        public void OnBeforeDownload(IWebBrowser browserControl, IBrowser browser,
            DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            this.CurrentDownload = downloadItem;

            if (callback.IsDisposed) return;

            // 路径为空时不处理，不为空时则保存在指定路径
            if (!string.IsNullOrEmpty(this.DefaultDownloadPath))
            {
                using (callback)
                {
                    callback.Continue(this.DefaultDownloadPath, false);
                    API.WriteLog($"开始接收{downloadItem.Url}");
                }
            }
        }

        /// <summary>
        /// 下载期间处理
        /// </summary>
        /// <param name="browserControl"></param>
        /// <param name="browser"></param>
        /// <param name="downloadItem"></param>
        /// <param name="callback"></param>
        public void OnDownloadUpdated(IWebBrowser browserControl,
            IBrowser browser, DownloadItem downloadItem,
            IDownloadItemCallback callback)
        {
            if (this.DownloadCallback == null)
            {
                this.DownloadCallback = callback;
            }

            this.CurrentDownload = downloadItem;
        }

        /// <summary>
        /// 下载句柄
        /// </summary>
        public DownloadHandler()
        {
            this.DefaultDownloadPath = "";
        }

        public string DefaultDownloadPath;
        internal IDownloadItemCallback DownloadCallback;
        internal DownloadItem CurrentDownload;
    }
}
