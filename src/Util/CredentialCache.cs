/*
 * Keeps the session's credentials in memory, backed by the credential manager's store. The
 * constructor seeds the base URL and, for a stored SSO credential, the tokens, user id and email.
 * StoreSsoCredentials and a successful token refresh write to the store and update memory.
 * ExpireAuthToken and DeleteSso mark the add-in disconnected and stop its connection monitor,
 * while StoreSsoCredentials restarts it. Proxies read AuthTokenExpired, which ObdaDorFileProxy
 * turns into an exception.
 */
using System;
using Newtonsoft.Json;
using ObdaDor.OutlookAddin.Proxy;

namespace ObdaDor.OutlookAddin.Util
{
    public class CredentialCache : ICredentialCache
    {
        private readonly ICredentialManager _credentialManager;
        private string _authToken;
        private string _refreshToken;
        private string _userVid;

        /// <summary>
        /// A stored non-blank base URL overrides the one passed in. Tokens are loaded only for an
        /// SSO credential, so a non-SSO credential leaves them null.
        /// </summary>
        public CredentialCache(string baseUrl, IAuthObdaDorProxy authObdaDorProxy, ICredentialManager credentialManager)
        {
            BaseUrl = baseUrl;
            AuthObdaDorProxy = authObdaDorProxy;
            _credentialManager = credentialManager;

            var storedCredential = _credentialManager.GetCredentials();

            if (storedCredential != null && !string.IsNullOrWhiteSpace(storedCredential.BaseUrl))
            {
                BaseUrl = storedCredential.BaseUrl;
            }

            if (storedCredential != null && storedCredential.IsSso)
            {
                _authToken = storedCredential.AuthToken;
                _refreshToken = storedCredential.RefreshAuthToken;
                _userVid = storedCredential.UserVid;
                Email = storedCredential.Email;
            }

        }

        public IAuthObdaDorProxy AuthObdaDorProxy { get; private set; }

        public string BaseUrl { get; private set; }
        public string Email { get; private set; }
        public bool AuthTokenExpired { get; private set; }
        public bool IsRefreshingAuthToken { get; private set; }

        public string GetAuthToken()
        {
            return _authToken;
        }

        public string GetRefreshAuthToken()
        {
            return _refreshToken;
        }

        public string GetUserVid()
        {
            return _userVid;
        }

        /// <summary>
        /// The refreshing flag is set before the synchronous request and cleared only when the
        /// reply carries a new token. If the request throws, the flag stays true.
        /// </summary>
        public void TryRefreshToken()
        {
            IsRefreshingAuthToken = true;
            var refreshTokenResponse = AuthObdaDorProxy.TryRefreshAuthToken(_authToken, _refreshToken);
            UpdateAuthToken(refreshTokenResponse);
        }

        /// <summary>
        /// The tokens are kept; only the expired flag and the connection state change.
        /// </summary>
        public void ExpireAuthToken()
        {
            AuthTokenExpired = true;

            Globals.ThisAddIn.Connected = false;
            Globals.ThisAddIn.ConnectionMonitor.Stop();
        }

        /// <summary>
        /// Clears both tokens but leaves _userVid, Email and both flags as they were.
        /// </summary>
        public void DeleteSso()
        {
            _credentialManager.DeleteSso();

            _authToken = null;
            _refreshToken = null;
            Globals.ThisAddIn.Connected = false;
            Globals.ThisAddIn.ConnectionMonitor.Stop();
        }

        public void DeleteUsernamePassword()
        {
            _credentialManager.DeleteUsernamePassword();
        }

        public bool StoreSsoCredentials(string email, string authToken, string refreshToken, string userVid, string baseUrl)
        {
            // Memory is changed only when the store update returns true. Both flags are then
            // reset, and a blank baseUrl keeps the current one.
            var result = _credentialManager.UpdateUserSettings(email, authToken, refreshToken, userVid, baseUrl);
            if (result)
            {
                AuthTokenExpired = false;
                IsRefreshingAuthToken = false;
                _authToken = authToken;
                _refreshToken = refreshToken;
                _userVid = userVid;
                Email = email;

                if (!string.IsNullOrWhiteSpace(baseUrl))
                {
                    BaseUrl = baseUrl;
                }

                Globals.ThisAddIn.ConnectionMonitor.Start();
            }

            return result;
        }

        public ObdaDorCredential GetCredentials()
        {
            return _credentialManager.GetCredentials();
        }

        private void UpdateAuthToken(string refreshTokenResponse)
        {
            // For example, a reply of {"auth_token":"abc"} replaces the token; a reply without
            // that field yields null, so the token and both flags stay as they were.
            dynamic deserialized = JsonConvert.DeserializeObject(refreshTokenResponse);
            // Only a response with an auth_token replaces the token; otherwise the old one is kept.
            string authToken = deserialized.auth_token;
            if (!String.IsNullOrEmpty(authToken))
            {
                _authToken = authToken;
                AuthTokenExpired = false;
                IsRefreshingAuthToken = false;
                // The new token is persisted together with the existing refresh token; the result
                // of this store update is not checked.
                _credentialManager.UpdateUserSettings(Email, _authToken, _refreshToken, _userVid, BaseUrl);
            }
        }
    }
}
