using System.Collections.Generic;
using ObdaDor.OutlookAddin.Util;

namespace ObdaDor.OutlookAddin.Proxy
{
    /// <summary>
    /// A proxy for calls on behalf of the signed-in user: the base URL is the credential cache's,
    /// which may change at sign-in, and requests carry the auth-token header.
    /// </summary>
    public class AuthenticatedBaseObdaDorProxy : BaseObdaDorProxy
    {
        protected ICredentialCache _credentialCache;

        public AuthenticatedBaseObdaDorProxy(ICredentialCache credentialCache, List<KeyValuePair<string, string>> baseRequestParameters)
            : base(credentialCache.BaseUrl, baseRequestParameters)
        {
            _credentialCache = credentialCache;
        }

        public override string BaseUrl
        {
            get { return _credentialCache.BaseUrl; }
        }

        protected override string AuthToken
        {
            get { return _credentialCache.GetAuthToken(); }
        }

        protected string MakeAuthenticatedRequest(string resource, List<KeyValuePair<string, string>> parameters, HttpVerb verb, string body = "")
        {
            var response = Send(resource, parameters, verb, body, true);
            // A failed refresh expires the token and leaves the error reply in response.
            if (_credentialCache.AuthTokenExpired)
            {
                throw new ExpiredObdaDorAuthTokenException();
            }
            return response;
        }
    }
}
