using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace DALREMEX
{
    /// <summary>
    /// Form posts to the platform and the signing service (in DALREMEX, where apiCrypt reaches
    /// it too). Values are sent as the callers give them: they encode the ones that need it
    /// (aoData, names, questions) themselves.
    /// </summary>
    public class HttpService
    {
        public const string FORM = "application/x-www-form-urlencoded;charset=UTF-8";
        private static WebProxy proxy;

        public static string Post(string url, IDictionary<string, string> param)
        {
            return Send(Create(url, "POST", 30000), param, FORM);
        }

        /// <summary>
        /// A post that carries the header value from hebei_getheader.
        /// </summary>
        public static string GXCX_Post(string url, IDictionary<string, string> param, string header)
        {
            HttpWebRequest request = Create(url, "POST", 30000);
            request.Headers.Add("HebeiHeader", header);
            return Send(request, param, FORM);
        }

        /// <summary>
        /// A post to the local signing service. Its certificate is its own (made on this machine
        /// for 127.0.0.1), so it is accepted for these posts only.
        /// </summary>
        public static string KeyPost(string url, IDictionary<string, string> param)
        {
            HttpWebRequest request = Create(url, "POST", 30000);
            request.ServerCertificateValidationCallback = delegate { return true; };
            return Send(request, param, FORM);
        }

        /// <summary>
        /// Gets url with the given cookies and hashLocation as its query, following redirects;
        /// the caller reads where it ended (ResponseUri).
        /// </summary>
        public static HttpWebResponse HttpGet(string url, Dictionary<string, string> cookies, string hashLocation)
        {
            HttpWebRequest request = Create(url + "?hashLocation=" + Uri.EscapeDataString(hashLocation), "GET", 30000);
            request.CookieContainer = new CookieContainer();
            foreach (var cookie in cookies)
            {
                request.CookieContainer.Add(new Cookie(cookie.Key, cookie.Value, "/", request.RequestUri.Host));
            }
            return (HttpWebResponse)request.GetResponse();
        }

        public static void SetProxy(string uri, int port, string userName, string password)
        {
            proxy = new WebProxy(uri, port);
            if (!string.IsNullOrEmpty(userName))
            {
                proxy.Credentials = new NetworkCredential(userName, password);
            }
        }

        internal static string Join(IDictionary<string, string> param)
        {
            return string.Join("&", param.Select(p => p.Key + "=" + p.Value));
        }

        internal static HttpWebRequest Create(string url, string method, int timeout)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = timeout;
            if (proxy != null)
            {
                request.Proxy = proxy;
            }
            return request;
        }

        /// <summary>
        /// Writes the form (when there is one) and reads the answer as UTF-8 text.
        /// </summary>
        internal static string Send(HttpWebRequest request, IDictionary<string, string> form, string contentType)
        {
            if (form != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(Join(form));
                request.ContentType = contentType;
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
