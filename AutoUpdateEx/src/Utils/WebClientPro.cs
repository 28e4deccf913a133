/*
 * Adds timeouts to WebClient: each request gets the same value as its request timeout and, for
 * HTTP, its read/write timeout, and asynchronous file downloads are cancelled by an idle timer.
 * GetWebRequest arms the timer, each progress event pushes its due time back by timeout
 * milliseconds, and the download's completion disposes it.
 */
using System;
using System.Net;
using System.Threading;

namespace AutoUpdateEx.Utils
{
    /// <summary>
    /// 带超时的WebClient：同步请求用请求超时；异步下载超过timeout毫秒未收到数据即取消
    /// </summary>
    public class WebClientPro : WebClient
    {
        private readonly int timeout;
        private readonly Timer idleTimer;

        public WebClientPro(int timeout)
        {
            this.timeout = timeout;
            idleTimer = new Timer(_ => CancelAsync());
            DownloadProgressChanged += (s, e) => idleTimer.Change(timeout, Timeout.Infinite);
            DownloadFileCompleted += (s, e) => idleTimer.Dispose();
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            request.Timeout = timeout;
            if (request is HttpWebRequest http) http.ReadWriteTimeout = timeout;
            idleTimer.Change(timeout, Timeout.Infinite);
            return request;
        }
    }
}
