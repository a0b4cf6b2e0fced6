using System;
using ObdaDor.OutlookAddin.Proxy;

namespace ObdaDor.OutlookAddin.Util
{
    /// <summary>
    /// Keeps the credential in the user settings and saves them on every change.
    /// </summary>
    public class CredentialManager : ICredentialManager
    {
        private readonly Properties.Settings _userSettings;

        public CredentialManager(Properties.Settings userSettings)
        {
            _userSettings = userSettings;
        }

        public ObdaDorCredential GetCredentials()
        {
            return new ObdaDorCredential
            {
                IsSso = _userSettings.IsSso,
                Email = _userSettings.SsoEmail,
                AuthToken = _userSettings.SsoAuthToken,
                RefreshAuthToken = _userSettings.SsoRefreshToken,
                UserVid = _userSettings.SsoUserVid,
                BaseUrl = _userSettings.BaseUrl,
                Username = _userSettings.Username,
                Password = _userSettings.Password
            };
        }

        /// <summary>
        /// Drops the tokens; the email and vid stay, as the credential cache keeps them.
        /// </summary>
        public void DeleteSso()
        {
            _userSettings.IsSso = false;
            _userSettings.SsoAuthToken = string.Empty;
            _userSettings.SsoRefreshToken = string.Empty;
            Save();
        }

        public void DeleteUsernamePassword()
        {
            _userSettings.Username = string.Empty;
            _userSettings.Password = string.Empty;
            Save();
        }

        /// <summary>
        /// Stores a single sign-on credential; an empty base URL keeps the stored one. False when
        /// the settings could not be saved.
        /// </summary>
        public bool UpdateUserSettings(string email, string authToken, string refreshToken, string userVid, string baseUrl)
        {
            _userSettings.IsSso = true;
            _userSettings.SsoEmail = email;
            _userSettings.SsoAuthToken = authToken;
            _userSettings.SsoRefreshToken = refreshToken;
            _userSettings.SsoUserVid = userVid;
            if (!string.IsNullOrWhiteSpace(baseUrl))
            {
                _userSettings.BaseUrl = baseUrl;
            }
            return Save();
        }

        private bool Save()
        {
            try
            {
                _userSettings.Save();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Can't save credentials: " + ex);
                return false;
            }
        }
    }
}
