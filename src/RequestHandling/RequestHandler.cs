namespace RequestHandling
{
    using System;
    using System.Security.Cryptography.X509Certificates;
    using CefSharp;

    /// <summary>
    /// 请求处理
    /// </summary>
    internal class RequestHandler : IRequestHandler
    {
        /// <summary>
        /// 鉴权处理
        /// </summary>
        /// <param name="browserControl"></param>
        /// <param name="browser"></param>
        /// <param name="originUrl"></param>
        /// <param name="isProxy"></param>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="realm"></param>
        /// <param name="scheme"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public bool GetAuthCredentials(IWebBrowser browserControl, IBrowser browser,
            string originUrl, bool isProxy, string host, int port,
            string realm, string scheme, IAuthCallback callback)
        {
            return true;
        }

        /// <summary>
        /// 资源请求处理
        /// </summary>
        /// <param name="browserControl"></param>
        /// <param name="browser"></param>
        /// <param name="frame"></param>
        /// <param name="request"></param>
        /// <param name="isNavigation"></param>
        /// <param name="isDownload"></param>
        /// <param name="requestInitiator"></param>
        /// <param name="disableDefaultHandling"></param>
        /// <returns></returns>
        public IResourceRequestHandler GetResourceRequestHandler(IWebBrowser browserControl,
            IBrowser browser, IFrame frame, IRequest request, bool isNavigation,
            bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            Console.WriteLine(request);
            return null;
        }

        /// <summary>
        /// 页面跳转处理，page跳转、frane跳转
        /// </summary>
        /// <param name="browserControl"></param>
        /// <param name="browser"></param>
        /// <param name="frame"></param>
        /// <param name="request"></param>
        /// <param name="isUserGesture"></param>
        /// <param name="isRedirect"></param>
        /// <returns></returns>
        public bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser,
            IFrame frame, IRequest request, bool isUserGesture,
            bool isRedirect)
        {
            return false;
        }

        /// <summary>
        /// 证书状态
        /// </summary>
        /// <param name="browserControl"></param>
        /// <param name="browser"></param>
        /// <param name="errorCode"></param>
        /// <param name="requestUrl"></param>
        /// <param name="sslInfo"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public bool OnCertificateError(IWebBrowser browserControl, IBrowser browser,
            CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo,
            IRequestCallback callback)
        {
            return true;
        }

        /// <summary>
        /// 新标签打开链接处理
        /// </summary>
        /// <param name="browserControl"></param>
        /// <param name="browser"></param>
        /// <param name="frame"></param>
        /// <param name="targetUrl"></param>
        /// <param name="targetDisposition"></param>
        /// <param name="userGesture"></param>
        /// <returns></returns>
        public bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser,
            IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition,
            bool userGesture)
        {
            return false;
        }

        /// <summary>
        /// 响应插件崩溃
        /// </summary>
        /// <param name="browserControl">The browser control.</param>
        /// <param name="browser">The browser.</param>
        /// <param name="pluginPath">The plugin path.</param>
        public void OnPluginCrashed(IWebBrowser browserControl,
            IBrowser browser, string pluginPath)
        {
        }

        /// <summary>
        /// 配额检测
        /// </summary>
        /// <param name="browserControl"></param>
        /// <param name="browser"></param>
        /// <param name="originUrl"></param>
        /// <param name="newSize"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public bool OnQuotaRequest(
            IWebBrowser browserControl, IBrowser browser,
            string originUrl, long newSize, IRequestCallback callback)
        {
            return true;
        }

        /// <summary>
        /// 渲染期间渲染器的进程出错，子进程崩溃等
        /// </summary>
        /// <param name="browserControl"></param>
        /// <param name="browser"></param>
        /// <param name="status"></param>
        public void OnRenderProcessTerminated(
            IWebBrowser browserControl, IBrowser browser,
            CefTerminationStatus status)
        {
        }

        /// <summary>
        /// 渲染相应即将结束
        /// </summary>
        /// <param name="browserControl"></param>
        /// <param name="browser"></param>
        public void OnRenderViewReady(
            IWebBrowser browserControl,
            IBrowser browser)
        {
        }

        /// <summary>
        /// 证书客户端选择
        /// </summary>
        /// <param name="browserControl"></param>
        /// <param name="browser"></param>
        /// <param name="isProxy"></param>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="certificates"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public bool OnSelectClientCertificate(IWebBrowser browserControl, IBrowser browser,
            bool isProxy, string host, int port,
            X509Certificate2Collection certificates, ISelectClientCertificateCallback callback)
        {
            return true;
        }
    }
}
