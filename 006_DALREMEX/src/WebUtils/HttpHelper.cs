/*
 * Builds a platform request from query and form maps and decodes the answer, whether it is JSON or
 * JSONP. Both public calls share Send, which appends the query, sets the headers and writes a form
 * only for POST. SendDataRequest always uses the form content type and a 30-second timeout, and
 * sets no extra headers.
 */
using System.Collections.Generic;
using System.Net;
using DALREMEX.Definition;
using Newtonsoft.Json;

namespace DALREMEX.WebUtils
{
    public class HttpHelper
    {
        /// <summary>
        /// Sends queryParams in the URL and formParams as the form body, and reads the answer as a
        /// ResponseModel.
        /// </summary>
        public static ResponseModel SendRequest(string url, IDictionary<string, string> queryParams,
            IDictionary<string, string> formParams, string method,
            string contentType = HttpService.FORM, int timeout = 30000, string userAgent = null,
            string referer = null, string accept = null, CookieContainer cookies = null)
        {
            string body = Send(url, queryParams, formParams, method, contentType, timeout, userAgent, referer, accept, cookies);
            // FormatMessage strips a callback(...) wrapper before parsing, so plain JSON and JSONP
            // answers both deserialize.
            return JsonConvert.DeserializeObject<ResponseModel>(ResponseHelper.FormatMessage(body));
        }

        /// <summary>
        /// The same request, answered with a table (ResponseDataModel).
        /// </summary>
        public static ResponseDataModel SendDataRequest(string url, IDictionary<string, string> queryParams,
            IDictionary<string, string> formParams, string method)
        {
            string body = Send(url, queryParams, formParams, method, HttpService.FORM, 30000, null, null, null, null);
            return JsonConvert.DeserializeObject<ResponseDataModel>(ResponseHelper.FormatMessage(body));
        }

        private static string Send(string url, IDictionary<string, string> queryParams,
            IDictionary<string, string> formParams, string method, string contentType, int timeout,
            string userAgent, string referer, string accept, CookieContainer cookies)
        {
            if (queryParams != null)
            {
                // Uses '&' when the URL already has a '?'. For example, "/download?" with {a=1}
                // gives "/download?&a=1".
                url += (url.Contains("?") ? "&" : "?") + HttpService.Join(queryParams);
            }
            HttpWebRequest request = HttpService.Create(url, method, timeout);
            request.UserAgent = userAgent;
            if (!string.IsNullOrEmpty(referer))
            {
                request.Referer = referer;
            }
            request.Accept = accept;
            request.CookieContainer = cookies;
            // For POST a null form becomes an empty one, so a zero-length body is still sent. Any
            // other method sends no body and no content type.
            return HttpService.Send(request, method == "POST" ? (formParams ?? new Dictionary<string, string>()) : null, contentType);
        }
    }
}
