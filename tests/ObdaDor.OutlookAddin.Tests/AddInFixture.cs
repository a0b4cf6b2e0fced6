using System;
using System.Collections.Specialized;
using System.ComponentModel.Design;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Tools.Outlook;
using Xunit;
using OutlookApplication = Microsoft.Office.Interop.Outlook.Application;

namespace ObdaDor.OutlookAddin.Tests
{
    [CollectionDefinition("AddIn")]
    public class AddInCollection : ICollectionFixture<AddInFixture>
    {
    }

    /// <summary>
    /// The stub server at the add-in's configured endpoint, the stand-in Outlook, and the add-in
    /// created and loaded as VSTO does, started without its WPF step.
    /// </summary>
    public class AddInFixture : IDisposable
    {
        public const string Email = "demo@obdador.test";
        public const string Password = "demo";

        public ObdaDorServer.ApiServer Server;
        public ThisAddIn AddIn;
        public OutlookApplication Outlook;

        public AddInFixture()
        {
            // Credentials a previous run stored must not carry over.
            Properties.Settings.Default.Reset();
            var endpoint = Settings.LoadSettings(Properties.Settings.Default).ObdaDorApiEndpoint;
            Server = new ObdaDorServer.ApiServer(endpoint.TrimEnd('/') + "/");
            Server.Start();

            Outlook = new OutlookApplication();
            var services = new ServiceContainer();
            services.AddService(typeof(OutlookApplication), Outlook);
            AddIn = new ThisAddIn(new Factory(), services);
            AddIn.InitializeAddIn();
            AddIn.StartAddIn();
        }

        /// <summary>
        /// Signs the seeded user in through the server's sign-in page and stores the tokens the
        /// page carries, as the login window does; then the add-in counts as connected, as after
        /// ShowLoginUi.
        /// </summary>
        public void SignIn()
        {
            if (AddIn.Connected)
            {
                return;
            }
            string page;
            using (var client = new WebClient())
            {
                var form = new NameValueCollection { { "email", Email }, { "password", Password } };
                page = Encoding.UTF8.GetString(client.UploadValues(AddIn.Settings.ObdaDorApiEndpoint + "/auth/login/mobile", form));
            }
            Assert.True(AddIn.CredentialCache.StoreSsoCredentials(Field(page, "email"), Field(page, "auth_token"),
                Field(page, "refresh_token"), Field(page, "user_vid"), Field(page, "api_url")));
            AddIn.Connected = true;
        }

        public void SignOut()
        {
            AddIn.CredentialCache.DeleteSso();
        }

        public void Dispose()
        {
            AddIn.ConnectionMonitor.Stop();
            Server.Dispose();
        }

        private static string Field(string page, string name)
        {
            return Regex.Match(page, "\"" + name + "\":\"([^\"]*)\"").Groups[1].Value;
        }
    }
}
