using System.Net;

namespace Zenvanor.Web.Upload.Lib.Utils
{
    /// <summary>
    /// 异步请求状态包装
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class AsyncState<T>
    {
        /// <summary>
        /// http请求
        /// </summary>
        public HttpWebRequest Request;

        /// <summary>
        /// 关联数据
        /// </summary>
        public T Data;

        /// <summary>
        /// 初始化异步请求包装
        /// </summary>
        /// <param name="request">http请求</param>
        /// <param name="data">关联数据</param>
        public AsyncState(HttpWebRequest request, T data)
        {
            // Bundles the request with caller data so one object can travel through an
            // asynchronous call's state and both can be read back in the callback.
            Request = request;
            Data = data;
        }

    }
}
