/*
 * A WebClient that turns off keep-alive on each HTTP request, so connections close after use;
 * other request types pass through unchanged.
 */
using System;
using System.Net;

namespace ObdaDor.OutlookAddin.Proxy
{
    public class NoKeepAlivesWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            var httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
                httpRequest.KeepAlive = false;
            return request;
        }
    }
}
