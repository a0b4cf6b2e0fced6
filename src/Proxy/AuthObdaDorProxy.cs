/*
 * Wraps the service's two token endpoints, both sent as POST through the inherited MakeRequest.
 * Login exchanges an email and password for an auth token read from an XML reply. Refresh posts
 * the current tokens along with the device identity and hands back the reply text unparsed. Login
 * runs on a background task and works on a copy of the shared base parameters, so each call adds
 * its own fields without touching the list held by the base class.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using ObdaDor.OutlookAddin.Util;

namespace ObdaDor.OutlookAddin.Proxy
{
    public class AuthObdaDorProxy : BaseObdaDorProxy, IAuthObdaDorProxy
    {
        public AuthObdaDorProxy(string baseUrl, List<KeyValuePair<string, string>> baseRequestParameters)
            : base(baseUrl, baseRequestParameters)
        {
           
        }

        /// <summary>
        /// The result always has "auth-token" and has "api_url" only when the reply contains that
        /// element. A reply with no auth-token element makes First() throw, which faults the
        /// returned task rather than throwing to the caller.
        /// </summary>
        public Task<Dictionary<string, string>> LoginAsync(string username, string password)
        {
            return Task.Factory.StartNew(() =>
            {
                // Copying the list keeps the added email and password out of
                // BaseRequestParameters, which other requests reuse.
                var requestParameters = new List<KeyValuePair<string, string>>(BaseRequestParameters);
                requestParameters.Add(new KeyValuePair<string, string>("email", username));
                requestParameters.Add(new KeyValuePair<string, string>("password", password));

                var response = MakeRequest("/api/client/login", requestParameters, HttpVerb.POST, "");

                var xdoc = XDocument.Parse(response);

                var result = new Dictionary<string, string>();
                result.Add("auth-token", xdoc.Descendants("auth-token").First().Value);
                if (xdoc.Descendants("api_url").FirstOrDefault() != null)
                {
                    result.Add("api_url", xdoc.Descendants("api_url").First().Value);
                }

                return result;
            });
        }

        public string TryRefreshAuthToken(string authToken, string refreshAuthToken)
        {
            // Unlike login, this does not start from BaseRequestParameters; every field comes from
            // the add-in's global settings or the arguments, and the request runs on the caller's
            // thread.
            var requestParameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("deviceID", Globals.ThisAddIn.Settings.UserSettings.DeviceId.ToString()),
                new KeyValuePair<string, string>("client_name", Globals.ThisAddIn.Settings.ClientName),
                new KeyValuePair<string, string>("device_type", Globals.ThisAddIn.Settings.DeviceType),
                new KeyValuePair<string, string>("auth_token", authToken),
                new KeyValuePair<string, string>("refresh-token", refreshAuthToken),
            };

            // CredentialCache.UpdateAuthToken reads this raw text as JSON.
            return MakeRequest("/api/client/token/refresh", requestParameters, HttpVerb.POST, "");
        }
    }
}
