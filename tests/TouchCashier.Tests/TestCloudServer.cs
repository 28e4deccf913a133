using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using TouchCashier.WorkUtils;

namespace TouchCashier.Tests
{
    /// <summary>
    /// 测试用云端替身：127.0.0.1空闲端口上的HttpListener，用测试给的应答回答，并记下收到的请求
    /// </summary>
    sealed class TestCloudServer : IDisposable
    {
        public sealed class Request
        {
            public HttpListenerRequest Http;
            public byte[] Body;
            public string Text => Encoding.UTF8.GetString(Body);
        }

        readonly HttpListener listener = new HttpListener();
        readonly ConcurrentQueue<Request> received = new ConcurrentQueue<Request>();
        readonly Func<HttpListenerRequest, string> answer;
        public readonly string Uri = "http://127.0.0.1:" + Till.FreePort();

        /// <summary>
        /// 启动并把本机的云端地址指向这里；answer由请求给出应答文本
        /// </summary>
        public TestCloudServer(Func<HttpListenerRequest, string> answer)
        {
            listener.Prefixes.Add(Uri + "/");
            listener.Start();
            PointTillAt(Uri);
            // Assigned before the first BeginGetContext, so Answer never runs with answer unset.
            this.answer = answer;
            listener.BeginGetContext(Answer, null);
        }

        void Answer(IAsyncResult result)
        {
            try
            {
                // When Dispose has closed the listener, EndGetContext throws, and the empty catch
                // ends the accept chain there.
                HttpListenerContext context = listener.EndGetContext(result);
                // Starts the next accept at once, so a second request can arrive while this one is
                // read and answered.
                listener.BeginGetContext(Answer, null);
                var body = new MemoryStream();
                // The body is copied out in full, so Request.Text still works after the
                // connection's stream is gone.
                context.Request.InputStream.CopyTo(body);
                // The request is queued before the reply is written, so Wait can return before the
                // client has its answer.
                received.Enqueue(new Request { Http = context.Request, Body = body.ToArray() });
                byte[] data = Encoding.UTF8.GetBytes(answer(context.Request));
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
            catch { }
        }

        /// <summary>
        /// A snapshot copy: requests that arrive later do not appear in an array already returned.
        /// </summary>
        public Request[] Received => received.ToArray();

        /// <summary>
        /// 等待（最多10秒）路径以path结尾的请求
        /// </summary>
        public Request Wait(string path)
        {
            // 100 tries with a 100 ms sleep after each miss give the roughly 10-second limit.
            for (int i = 0; i < 100; i++)
            {
                // Matches by path suffix and returns the earliest queued request that fits; for
                // example, "/PosDataUpload" matches a request to "/x/PosDataUpload".
                Request request = received.FirstOrDefault(r => r.Http.Url.AbsolutePath.EndsWith(path));
                if (request != null) return request;
                Thread.Sleep(100);
            }
            throw new TimeoutException("云端未收到请求：" + path);
        }

        /// <summary>
        /// 云端地址按LocalConfig.LocalConfiguration的格式指向uri（传入关闭的端口即云端不可达）
        /// </summary>
        public static void PointTillAt(string uri)
        {
            LocalConfig.Cloud_ApiServerUri = uri + "/webApi_publish";
            LocalConfig.Cloud_WebServiceUri = uri + "/DataTransferService/Service.asmx";
            LocalConfig.Cloud_FileUploadUri = uri + "/PosDataUpload";
        }

        public void Dispose() => listener.Close();
    }
}
