/*
 * Sends GET and form-encoded POST requests and reads the whole response body as text. Both paths
 * build the request through CreateRequest, which gives the connect and read/write timeouts the
 * same value. Both then decode the body through ReadText, which falls back to UTF-8.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace EltaRia.Core
{
    /// <summary>
    /// HTTP 请求，超时以毫秒计
    /// </summary>
    public static class HttpUtils
    {
        /// <summary>
        /// Returns the open response, which the caller must dispose. The default of 100000 ms is
        /// 100 seconds.
        /// </summary>
        public static HttpWebResponse GetResponse(string url, Dictionary<string, string> headers = null, int timeOut = 100000, CookieContainer cookies = null, IWebProxy proxy = null)
        {
            return (HttpWebResponse)CreateRequest(url, "GET", headers, timeOut, cookies, proxy).GetResponse();
        }

        public static string GetData(string url, int timeOut, Dictionary<string, string> headers = null, Encoding encoding = null)
        {
            using (var response = GetResponse(url, headers, timeOut))
            {
                return ReadText(response, encoding);
            }
        }

        public static string PostData(string url, string data, int timeOut, Dictionary<string, string> headers, Encoding encoding)
        {
            // The same encoding turns the body into bytes and decodes the reply, so a null
            // encoding means UTF-8 both ways. A null body is sent as zero bytes.
            encoding = encoding ?? Encoding.UTF8;
            var request = CreateRequest(url, "POST", headers, timeOut, null, null);
            var bytes = encoding.GetBytes(data ?? "");
            request.ContentType = "application/x-www-form-urlencoded";
            // ContentLength must be set before GetRequestStream is called and must match the
            // number of bytes written.
            request.ContentLength = bytes.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                return ReadText(response, encoding);
            }
        }

        private static HttpWebRequest CreateRequest(string url, string method, Dictionary<string, string> headers, int timeOut, CookieContainer cookies, IWebProxy proxy)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = timeOut;
            // ReadWriteTimeout limits reads of the response stream, which Timeout does not cover.
            request.ReadWriteTimeout = timeOut;
            // A null container means no cookies are sent or kept.
            request.CookieContainer = cookies;
            if (proxy != null)
            {
                request.Proxy = proxy;
            }
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    // The indexer replaces any earlier value for the same name. Headers that
                    // HttpWebRequest exposes as properties, such as Content-Type, cannot be set
                    // this way and throw ArgumentException.
                    request.Headers[header.Key] = header.Value;
                }
            }
            return request;
        }

        private static string ReadText(HttpWebResponse response, Encoding encoding)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), encoding ?? Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
