/*
 * Ends an asynchronous HttpWebRequest and reads the whole response body as text, turning any
 * failure into an empty string so a failed or aborted request looks like an empty reply.
 */
using System.IO;
using System.Net;

namespace Zenvanor.Web.Upload.Lib.Utils
{
    /// <summary>
    /// HttpWebRequest的扩展
    /// </summary>
    public static class HttpWebRequestEx
    {
        /// <summary>
        /// 结束请求并返回响应文本；请求失败或被终止时返回空字符串
        /// </summary>
        public static string GetResponseText(this HttpWebRequest request, System.IAsyncResult asyncResult)
        {
            try
            {
                using (var response = request.EndGetResponse(asyncResult))
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch
            {
                // Every exception lands here, including the WebException that EndGetResponse
                // throws for an error status.
                return "";
            }
        }
    }
}
