using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using RestSharp;

namespace ObdaDor.OutlookAddin.Proxy
{
    /// <summary>
    /// Sends requests to the service and hands every reply to the error check. GET and DELETE carry
    /// the parameters in the query string; POST and PUT send them as a form, or in the query string
    /// when a body is given.
    /// </summary>
    public class BaseObdaDorProxy
    {
        public enum HttpVerb
        {
            GET,
            POST,
            PUT,
            DELETE
        }

        // The body of the last authenticated request, kept per thread: the error check runs on the
        // thread of the failed request and retries through Globals.ThisAddIn.ObdaDorProxy, whichever
        // proxy sent it, after the token refresh request has run.
        [ThreadStatic]
        private static string _lastBody;

        private readonly string _baseUrl;

        public BaseObdaDorProxy(string baseUrl, List<KeyValuePair<string, string>> baseRequestParameters)
        {
            _baseUrl = baseUrl;
            BaseRequestParameters = baseRequestParameters;
        }

        public List<KeyValuePair<string, string>> BaseRequestParameters { get; private set; }

        public virtual string BaseUrl
        {
            get { return _baseUrl; }
        }

        /// <summary>
        /// The auth-token header value; null sends no header.
        /// </summary>
        protected virtual string AuthToken
        {
            get { return null; }
        }

        protected string MakeRequest(string resource, List<KeyValuePair<string, string>> parameters, HttpVerb verb, string body)
        {
            return Send(resource, parameters, verb, body, false);
        }

        /// <summary>
        /// Sends the last authenticated request of this thread again, with the current token.
        /// </summary>
        public string ReTryLastRequest(string resource, List<KeyValuePair<string, string>> parameters, HttpVerb verb)
        {
            return Send(resource, parameters, verb, _lastBody, true);
        }

        protected string Send(string resource, List<KeyValuePair<string, string>> parameters, HttpVerb verb, string body, bool authenticated)
        {
            if (authenticated)
            {
                _lastBody = body;
            }

            var query = StringifyAndEncode(parameters);
            var url = BaseUrl.TrimEnd('/') + resource;
            string response;
            using (var client = CreateWebClient())
            {
                client.Encoding = Encoding.UTF8;
                if (authenticated)
                {
                    client.Headers.Add("auth-token", AuthToken ?? "");
                }
                try
                {
                    if (verb == HttpVerb.GET)
                    {
                        response = client.DownloadString(url + "?" + query);
                    }
                    else if (string.IsNullOrEmpty(body) && verb != HttpVerb.DELETE)
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                        response = client.UploadString(url, verb.ToString(), query);
                    }
                    else
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/json";
                        response = client.UploadString(url + "?" + query, verb.ToString(), body ?? "");
                    }
                }
                catch (WebException ex)
                {
                    // An HTTP error still carries the service's error reply, which the check below
                    // turns into the matching exception.
                    if (ex.Response == null)
                    {
                        throw;
                    }
                    using (var reader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                    {
                        response = reader.ReadToEnd();
                    }
                    if (string.IsNullOrWhiteSpace(response))
                    {
                        throw;
                    }
                }
            }

            CheckForError(ref response, resource, parameters, verb);
            return response;
        }

        protected static string StringifyAndEncode(IEnumerable<KeyValuePair<string, string>> parameters)
        {
            if (parameters == null)
            {
                return string.Empty;
            }
            return string.Join("&", parameters.Select(p => HttpUtility.UrlEncode(p.Key) + "=" + HttpUtility.UrlEncode(p.Value ?? "")));
        }

        protected void CheckForError(ref string response, string resource, List<KeyValuePair<string, string>> parameters, HttpVerb verb, RestClient client = null, RestRequest request = null)
        {
            ObdaDorExceptionFactory.TryThrowObdaDorException(ref response, resource, parameters, verb, client, request);
        }

        /// <summary>
        /// The KeepAlive setting "false" opens a fresh connection for every request.
        /// </summary>
        private static WebClient CreateWebClient()
        {
            var keepAlive = Globals.ThisAddIn.Settings.KeepAlive;
            if (string.Equals(keepAlive, "false", StringComparison.OrdinalIgnoreCase))
            {
                return new NoKeepAlivesWebClient();
            }
            return new WebClient();
        }
    }
}
