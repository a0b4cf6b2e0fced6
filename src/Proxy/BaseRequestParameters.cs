/*
 * Builds a list of key/value pairs that identify this client, device, API version and operating
 * system, for sending alongside requests. The list is rebuilt on each call.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace ObdaDor.OutlookAddin.Proxy
{
    public class BaseRequestParameters
    {
        public static List<KeyValuePair<string, string>> GetBaseRequestParameters(Settings settings)
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // client_version is the file version of the running add-in assembly, read from its
            // file on disk, not its assembly version.
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location); 

            return new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string,string>("client_type", settings.ClientType),
                new KeyValuePair<string, string>("deviceID", settings.UserSettings.DeviceId.ToString()),
                new KeyValuePair<string,string>("client_version", fileVersionInfo.FileVersion), 
                new KeyValuePair<string,string>("client_name", settings.ClientName),
                new KeyValuePair<string,string>("api_version", settings.ApiVersion),                 
                new KeyValuePair<string,string>("os_version", Environment.OSVersion.Version.ToString()),
                new KeyValuePair<string,string>("device_type", settings.DeviceType),
            };
        }
    }
}
