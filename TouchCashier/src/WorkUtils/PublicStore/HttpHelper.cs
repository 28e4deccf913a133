using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace TouchCashier.WorkUtils.PublicStore
{
    /// <summary>
    /// Http请求帮助类
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// POST请求（UTF-8），timeout为秒，0为默认超时
        /// </summary>
        public static string HttpPost(string postData, string url, string contentType, int timeout)
        {
            HttpWebRequest request = CreateRequest(url, "POST", contentType, timeout);
            byte[] data = Encoding.UTF8.GetBytes(postData ?? "");
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            return ReadResponse(request);
        }

        /// <summary>
        /// POST提交Json数据
        /// </summary>
        public static string HttpPost(string postData, string url)
        {
            return HttpPost(postData, url, "application/json", 0);
        }

        /// <summary>
        /// GET请求，地址未带参数时拼接getData
        /// </summary>
        public static string HttpGet(string getData, string url, string contentType, int timeout)
        {
            string requestUrl = url.Contains("?") || string.IsNullOrEmpty(getData) ? url : url + "?" + getData;
            return ReadResponse(CreateRequest(requestUrl, "GET", contentType, timeout));
        }

        /// <summary>
        /// 地址是否可访问
        /// </summary>
        public static bool UrlIsExist(string url)
        {
            try
            {
                using (CreateRequest(url, "GET", null, 3).GetResponse()) { return true; }
            }
            catch { return false; }
        }

        /// <summary>
        /// 由服务器应答头Date取北京时间（UTC+8），失败时返回defaultTime
        /// </summary>
        public static DateTime GetBeijingTime(string url, DateTime defaultTime)
        {
            try
            {
                using (WebResponse response = CreateRequest(url, "GET", null, 5).GetResponse())
                {
                    return DateTime.ParseExact(response.Headers[HttpResponseHeader.Date], "r", CultureInfo.InvariantCulture).AddHours(8);
                }
            }
            catch { return defaultTime; }
        }

        /// <summary>
        /// 取远程文件长度，失败返回0
        /// </summary>
        public static long GetHttpLength(string url)
        {
            try
            {
                using (WebResponse response = CreateRequest(url, "HEAD", null, 0).GetResponse()) { return response.ContentLength; }
            }
            catch { return 0; }
        }

        private static HttpWebRequest CreateRequest(string url, string method, string contentType, int timeout)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            if (contentType != null) request.ContentType = contentType;
            if (timeout > 0) request.Timeout = timeout * 1000;
            return request;
        }

        private static string ReadResponse(HttpWebRequest request)
        {
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
