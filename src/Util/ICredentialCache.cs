/*
 * Declares the credential store that the proxies read tokens from. ThisAddIn builds the
 * CredentialCache behind it over an auth proxy and an ICredentialManager.
 */
using ObdaDor.OutlookAddin.Proxy;

namespace ObdaDor.OutlookAddin.Util
{
    public interface ICredentialCache
    {
        IAuthObdaDorProxy AuthObdaDorProxy { get; }
        string BaseUrl { get; }
        string Email { get; }
        bool AuthTokenExpired { get; }
        bool IsRefreshingAuthToken { get; }
        /// <summary>
        /// ShowLoginUi compares this value before and after the sign-in window to tell whether a
        /// new token arrived.
        /// </summary>
        string GetAuthToken();
        string GetRefreshAuthToken();
        string GetUserVid();
        void TryRefreshToken();
        void ExpireAuthToken();
        void DeleteSso();
        void DeleteUsernamePassword();
        bool StoreSsoCredentials(string email, string authToken, string refreshToken, string userVid, string baseUrl);
        ObdaDorCredential GetCredentials();
    }
}
