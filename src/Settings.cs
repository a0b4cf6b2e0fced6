/*
 * Holds the add-in's configuration values, read from the appSettings of the add-in DLL's own
 * config file together with the user settings object. LoadSettings is the factory: the four
 * logging keys are optional with defaults, and every other key is required. All values are kept as
 * strings, and converting them is left to the code that reads them. Most properties are fixed
 * after construction; the two notification URLs have public setters.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Windows;

namespace ObdaDor.OutlookAddin
{
    public class Settings
    {
        public Settings(string clientName, string apiVersion, string clientType, string deviceType, string requestTimeout,
            string keepAlive, string obdaDorApiEndpoint, string obdaDorStartLivePitchUrl,
            string uploadFilterString, Properties.Settings userSettings, string obdaDorNotificationDetailsUrl,
            string obdaDorNotificationCompanyUrl, string isLogEnabled, string logToConsoleOnly, string logPath, string logLevel)
        {
            ClientName = clientName;
            ApiVersion = apiVersion;
            ClientType = clientType;
            DeviceType = deviceType;
            RequestTimeout = requestTimeout;
            KeepAlive = keepAlive;
            ObdaDorApiEndpoint = obdaDorApiEndpoint;
            ObdaDorStartLivePitchUrl = obdaDorStartLivePitchUrl;
            UploadFilterString = uploadFilterString;
            UserSettings = userSettings;
            ObdaDorNotificationDetailsUrl = obdaDorNotificationDetailsUrl;
            ObdaDorNotificationCompanyUrl = obdaDorNotificationCompanyUrl;
            IsLogEnabled = isLogEnabled;
            LogToConsoleOnly = logToConsoleOnly;
            LogPath = logPath;
            LogLevel = logLevel;
        }

        public string ClientName { get; private set; }
        public string ApiVersion { get; private set; }
        public string ClientType { get; private set; }
        public string DeviceType { get; private set; }
        public string RequestTimeout { get; private set; }
        public string KeepAlive { get; private set; }
        public string ObdaDorApiEndpoint { get; private set; }
        public string ObdaDorStartLivePitchUrl { get; private set; }
        /// <summary>
        /// These two URLs, unlike the other values, can be replaced after loading.
        /// </summary>
        public string ObdaDorNotificationDetailsUrl { get; set; }
        public string ObdaDorNotificationCompanyUrl { get; set; }
        public string IsLogEnabled { get; private set; }
        public string LogToConsoleOnly { get; private set; }
        public string LogPath { get; private set; }
        public string LogLevel { get; private set; }
        public string UploadFilterString { get; private set; }
        public Properties.Settings UserSettings { get; private set; }

        public static Settings LoadSettings(Properties.Settings userSettings)
        {
            // Passing the DLL path makes OpenExeConfiguration read "<assembly>.dll.config" in the
            // AppDomain base directory instead of the host executable's config.
            var configFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Assembly.GetExecutingAssembly().GetName().Name + ".dll");
            var addInConfig = ConfigurationManager.OpenExeConfiguration(configFilePath);

            // Each optional key has its own try. A missing key makes the indexer return null, so
            // .Value throws, the catch swallows it, and the default stays: "False", "False", an
            // empty path and "Error".
            var isLogEnabled = false.ToString();
            try { isLogEnabled = addInConfig.AppSettings.Settings["IsLogEnabled"].Value; } catch {}

            var logToConsoleOnly = false.ToString();
            try { logToConsoleOnly = addInConfig.AppSettings.Settings["LogToConsoleOnly"].Value; } catch {}

            var logPath = string.Empty;
            try { logPath = addInConfig.AppSettings.Settings["LogPath"].Value; } catch {}

            var logLevel = Util.Logger.MessageType.Error.ToString();
            try { logLevel = addInConfig.AppSettings.Settings["LogLevel"].Value; } catch { }

            // The required keys have no guard, so any one missing throws a NullReferenceException
            // out of LoadSettings.
            return new Settings(addInConfig.AppSettings.Settings["ClientName"].Value,
               addInConfig.AppSettings.Settings["ApiVersion"].Value,
               addInConfig.AppSettings.Settings["ClientType"].Value,
               addInConfig.AppSettings.Settings["DeviceType"].Value,
                addInConfig.AppSettings.Settings["RequestTimeout"].Value,
                addInConfig.AppSettings.Settings["KeepAlive"].Value,
                addInConfig.AppSettings.Settings["ObdaDorApiEndpoint"].Value,
                addInConfig.AppSettings.Settings["ObdaDorStartLivePitchUrl"].Value,
                addInConfig.AppSettings.Settings["UploadFilterString"].Value,
                userSettings,
                addInConfig.AppSettings.Settings["ObdaDorNotificationDetailsUrl"].Value,
                addInConfig.AppSettings.Settings["ObdaDorNotificationCompanyUrl"].Value, isLogEnabled,
                logToConsoleOnly, logPath, logLevel);
        }
    }
}
