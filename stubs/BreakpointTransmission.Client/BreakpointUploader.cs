// Stand-in for the BreakpointTransmission chunked uploader: POSTs a file chunk by chunk (application/octet-stream) to the
// upload URL with headers X-Remote-Name, X-File-Name, Content-Range "bytes start-end/total" and those of RequestHeaders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace BreakpointTransmission.Client
{
    public enum UploadType { File }

    public enum UploadStatus { Uploading, Success }

    public class UploadEventArgs : EventArgs
    {
        /// <summary>Percentage 0-100 of the file sent.</summary>
        public double Progress { get; set; }
        public UploadStatus Status { get; set; }
    }

    public interface ICreateRequestHeaders
    {
        List<KeyValuePair<string, string>> CreateRequestHeaders(string filePath, string uploadUrl);
    }

    public class BreakpointUploader
    {
        private readonly int chunkSize;

        public BreakpointUploader(int chunkSize, UploadType uploadType)
        {
            this.chunkSize = chunkSize;
        }

        /// <summary>Supplies extra request headers for every chunk.</summary>
        public ICreateRequestHeaders RequestHeaders { get; set; }

        public event EventHandler<UploadEventArgs> OnUploading;

        /// <summary>Sends the file; a failed chunk throws (WebException), so the caller can retry the whole file.</summary>
        public UploadStatus Upload(string remoteName, string filePath, string url)
        {
            List<KeyValuePair<string, string>> headers = RequestHeaders?.CreateRequestHeaders(filePath, url);
            using (FileStream file = File.OpenRead(filePath))
            {
                byte[] buffer = new byte[chunkSize];
                long total = file.Length;
                int read;
                while ((read = file.Read(buffer, 0, buffer.Length)) > 0)
                {
                    long start = file.Position - read;
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "POST";
                    request.ContentType = "application/octet-stream";
                    request.ContentLength = read;
                    request.Headers["X-Remote-Name"] = Uri.EscapeDataString(remoteName);
                    request.Headers["X-File-Name"] = Uri.EscapeDataString(Path.GetFileName(filePath));
                    request.Headers["Content-Range"] = $"bytes {start}-{start + read - 1}/{total}";
                    headers?.ForEach(h => request.Headers[h.Key] = h.Value);
                    using (Stream body = request.GetRequestStream()) body.Write(buffer, 0, read);
                    request.GetResponse().Close();
                    bool last = file.Position >= total;
                    OnUploading?.Invoke(this, new UploadEventArgs
                    {
                        Progress = file.Position * 100.0 / total,
                        Status = last ? UploadStatus.Success : UploadStatus.Uploading
                    });
                }
            }
            return UploadStatus.Success;
        }
    }
}
