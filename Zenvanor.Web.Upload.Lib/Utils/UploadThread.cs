/*
 * Wraps one HttpWebRequest for one uploader. It appends a query to the URL, then starts the
 * request either plainly or as a POST of a byte array. Either way it ends by calling the caller's
 * AsyncCallback with the caller's state. If starting the request or writing the body throws,
 * Failed calls that same callback with an already-completed task instead, so the caller always
 * gets exactly one callback per start. StartTime and Data are public for the caller to read and
 * set; Dispose releases only Data.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Zenvanor.Web.Upload.Lib.Utils
{
    /// <summary>
    /// 一个上传者的一次http请求
    /// </summary>
    public class UploadThread : IDisposable
    {
        public string UploaderID;
        public HttpWebRequest Request;
        public DateTime StartTime = DateTime.Now;
        public DataBlock Data;

        public UploadThread(string uploaderID, string url, string query)
        {
            UploaderID = uploaderID;
            // The query is joined with "&" when the URL already has a query and with "?"
            // otherwise, e.g. "up.aspx" + "cmd=check" gives "up.aspx?cmd=check", while
            // "up.aspx?a=1" gives "up.aspx?a=1&cmd=check".
            Request = (HttpWebRequest)WebRequest.Create(url + (url.Contains("?") ? "&" : "?") + query);
        }

        /// <summary>
        /// 发送请求，响应到达后以带state的IAsyncResult回调
        /// </summary>
        public void StartRequest(AsyncCallback callback, object state)
        {
            // Reset on each send, so StartTime measures this send rather than when the object was
            // built.
            StartTime = DateTime.Now;
            try
            {
                Request.BeginGetResponse(callback, state);
            }
            catch
            {
                Failed(callback, state);
            }
        }

        /// <summary>
        /// 先以POST发送data，再等待响应
        /// </summary>
        public void StartRequest(AsyncCallback callback, object state, byte[] data)
        {
            // Method and ContentLength must be set before BeginGetRequestStream; afterwards
            // HttpWebRequest rejects changes to them.
            Request.Method = "POST";
            Request.ContentLength = data.Length;
            StartTime = DateTime.Now;
            try
            {
                Request.BeginGetRequestStream(o =>
                {
                    try
                    {
                        using (Stream stream = Request.EndGetRequestStream(o))
                        {
                            stream.Write(data, 0, data.Length);
                        }
                        // The response is requested only after the using block has closed the body
                        // stream, so the whole body has been handed over first.
                        Request.BeginGetResponse(callback, state);
                    }
                    catch
                    {
                        Failed(callback, state);
                    }
                }, null);
            }
            catch
            {
                Failed(callback, state);
            }
        }

        /// <summary>
        /// 请求失败时仍然回调，HttpWebRequestEx.GetResponseText 对其返回空
        /// </summary>
        static void Failed(AsyncCallback callback, object state)
        {
            // Passing state to TaskCompletionSource makes the task's AsyncState the caller's
            // state, just as on the success path.
            var failed = new TaskCompletionSource<object>(state);
            failed.SetResult(null);
            callback(failed.Task);
        }

        public void Dispose()
        {
            // Only Data is released; the request is not aborted here.
            if (Data != null) Data.Dispose();
        }
    }
}
