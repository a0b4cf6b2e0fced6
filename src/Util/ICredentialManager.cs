/*
 * Declares how credentials persist; CredentialManager keeps them in user settings, returning false
 * from UpdateUserSettings when saving fails.
 */
using ObdaDor.OutlookAddin.Proxy;

namespace ObdaDor.OutlookAddin.Util
{
    public interface ICredentialManager
    {
        ObdaDorCredential GetCredentials();
        void DeleteSso();
        void DeleteUsernamePassword();
        bool UpdateUserSettings(string email, string authToken, string refreshToken, string userVid, string baseUrl);
    }
}
