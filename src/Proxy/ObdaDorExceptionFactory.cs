/*
 * Turns an API reply into a typed exception, or into a token refresh and retry.
 * TryThrowObdaDorException reads the reply first as XML and then as JSON, and looks for an error
 * element; a reply with no error element, or one with no code, passes through without effect.
 * Known codes map to credential, missing-field or generic API exceptions. An expired-token code
 * calls TryRefreshToken, which refreshes through the add-in's credential cache, reissues either
 * the given RestSharp request or the proxy's last request, and writes the new reply back through
 * the ref parameter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using ObdaDor.OutlookAddin.Util;
using RestSharp;

namespace ObdaDor.OutlookAddin.Proxy
{
    public static class ObdaDorExceptionFactory
    {
        public static void TryThrowObdaDorException(ref string response, string resource,
            List<KeyValuePair<string, string>> requestParameters,
            BaseObdaDorProxy.HttpVerb httpVerb, RestClient client = null, RestRequest request = null)
        {
            XElement errorNode = null;
            XDocument responseDoc = null;
            try
            {
                // XDocument.Parse throws XmlException on JSON text, which sends control to the
                // JSON path below.
                responseDoc = XDocument.Parse(response);
                errorNode = (from p in responseDoc.Descendants("error")
                    select p).FirstOrDefault();
            }
            catch (XmlException)
            {
                Logger.Info("Can't parse XML, trying JSON format");
                // The JSON reader maps object keys to element names, so a top-level "errors" key
                // becomes an errors element that the XPath query below can find.
                var jsonReader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(response),
                    new XmlDictionaryReaderQuotas());
                XElement root;
                try
                {
                    root = XElement.Load(jsonReader);
                }
                catch (XmlException)
                {
                    // Neither XML nor JSON, such as an HTML error page.
                    throw new ObdaDorApiException(response);
                }
                errorNode = (from x in root.XPathSelectElements("//errors") select x).FirstOrDefault();
            }
            if (errorNode != null)
            {
                Logger.Info("TryThrowObdaDorException errorNode is not null");
                XElement errorCodeNode = errorNode.Descendants("code").FirstOrDefault();
                XElement errorMsgNode = errorNode.Descendants("msg").FirstOrDefault();
                if (errorCodeNode != null)
                {
                    Logger.Info("TryThrowObdaDorException error code is not null");
                    // Comparisons are ordinal and case-sensitive, so an error code in any other
                    // casing falls through to the generic ObdaDorApiException.
                    if (errorCodeNode.Value == ErrorCodes.INVALID_USER)
                    {
                        throw new InvalidObdaDorCredentialsException(errorMsgNode != null ? errorMsgNode.Value : "");
                    }
                    if (errorCodeNode.Value == ErrorCodes.EXPIRED_TOKEN)
                    {
                        // Guarding on IsRefreshingAuthToken keeps a reply that arrives during a
                        // refresh from starting a second refresh; the token is expired instead.
                        if (!Globals.ThisAddIn.CredentialCache.IsRefreshingAuthToken)
                        {
                            Logger.Info("Trying to refresh token");
                            // The caller's response is replaced by the retried reply, and this
                            // method does not check the new reply for errors.
                            response = TryRefreshToken(resource, requestParameters, httpVerb, client, request);
                        }
                        else
                        {
                            Logger.Info("Expiring auth token");
                            Globals.ThisAddIn.CredentialCache.ExpireAuthToken();
                        }
                    }
                    else if (errorCodeNode.Value == ErrorCodes.REQUIRED_FIELD)
                    {
                        // Only the XML path fills responseDoc; a JSON reply's fields are read
                        // from its errors.
                        var fields = (from x in (responseDoc != null ? responseDoc.Descendants("error") : errorNode.Elements()).Descendants("domain").ToList() select x.Value).ToArray();
                        throw new ObdaDorApiMissingFieldException(fields);
                    } else
                    {
                        // Unknown codes surface the msg text, or the bare code when there is no
                        // msg element.
                        throw new ObdaDorApiException(errorMsgNode != null ? errorMsgNode.Value : errorCodeNode.Value);
                    }

                }
            }
        }


        /// <summary>
        /// Refreshes through the credential cache, then resends. With a RestClient, the same
        /// RestRequest is executed again and its Content is returned; otherwise the proxy's
        /// ReTryLastRequest is given the resource, parameters and verb.
        /// </summary>
        private static string TryRefreshToken(string resource,
            List<KeyValuePair<string, string>> requestParameters,
            BaseObdaDorProxy.HttpVerb httpVerb, RestClient client, RestRequest request)
        {
            Globals.ThisAddIn.CredentialCache.TryRefreshToken();

            if(client != null)
            {
                Logger.Info("re-try to upload file after refresh token.");
                return client.Execute(request).Content;
            }
            return Globals.ThisAddIn.ObdaDorProxy.ReTryLastRequest(resource, requestParameters, httpVerb);
        }
    }
}
