/*
 * Turns a relative upload URL into an absolute one using the browser page's location. URLs
 * starting with http, https, file or ftp schemes are returned unchanged.
 */
using System;
using System.Windows.Browser;

namespace  Zenvanor.Web.Upload.Lib.Utils
{
    public class HttpUtils
    {
        /// <summary>
        /// 相对Url地址转为绝对路径
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string ToAbsoluteUrl(string url)
        {
            if (!(
                url.StartsWith("http://")
                || url.StartsWith("https://")
                || url.StartsWith("file://")
                || url.StartsWith("ftp://")
            ))
            {
                var location = HtmlPage.Window.GetProperty("location") as ScriptObject;
                // For a root-relative path, the location's protocol, which includes its colon, is
                // joined with "//", the host and the path.
                if (url.StartsWith("/"))
                {
                    url = string.Format("{0}//{1}{2}",
                        location.GetProperty("protocol"),
                        location.GetProperty("host"),
                        url);
                }
                else
                {
                    string href = location.GetProperty("href").ToString();
                    var len = href.IndexOfAny(new[] { '?', '#' });
                    if (len > -1) href = href.Substring(0, len);
                    if (href.EndsWith("/"))
                    {
                        url = href + url;
                    }
                    else
                    {
                        // The query and fragment have been cut from the page URL. A page URL not
                        // ending in "/" gets "/../", which standard URL resolution turns into the
                        // page's folder.
                        url = href + "/../" + url;
                    }
                }
            }
            return url;
        }
    }
}
