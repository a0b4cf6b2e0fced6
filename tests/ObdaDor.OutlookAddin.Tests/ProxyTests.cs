/*
 * The tests drive the add-in's service proxies against the stub server that AddInFixture starts.
 * Through the "AddIn" collection they share one fixture, so every test meets the same add-in,
 * server and stored sign-in. Each test first calls SignIn, which returns at once while the add-in
 * still counts as connected. A test that signs out, stores a bad refresh token or changes server
 * state puts it back in a finally block, so the next test starts connected. The monitor and upload
 * tests poll with SpinWait or Thread.Sleep, because their results arrive later on other threads or
 * requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using ObdaDor.OutlookAddin.Appointment;
using ObdaDor.OutlookAddin.Appointment.ApiHelpers;
using ObdaDor.OutlookAddin.Onboarding;
using ObdaDor.OutlookAddin.Proxy;
using ObdaDor.OutlookAddin.Util;
using Xunit;

namespace ObdaDor.OutlookAddin.Tests
{
    /// <summary>
    /// The service jobs through the proxies the add-in creates, against the stub server.
    /// </summary>
    [Collection("AddIn")]
    public class ProxyTests
    {
        /// <summary>
        /// This is the name of a template the stub server must list exactly once, because the
        /// lookup below uses Single and fails on none or several matches.
        /// </summary>
        private const string PricingTemplate = "Pricing follow-up";
        private readonly AddInFixture _fixture;

        /// <summary>
        /// xUnit builds a new instance of this class for each test, so SignIn runs before every
        /// test. A sign-in request is sent only when an earlier test left the add-in disconnected.
        /// </summary>
        public ProxyTests(AddInFixture fixture)
        {
            _fixture = fixture;
            _fixture.SignIn();
        }

        /// <summary>
        /// This is read from Globals.ThisAddIn on each access rather than held, so a test always
        /// uses the add-in's current proxy.
        /// </summary>
        private static IObdaDorProxy Proxy
        {
            get { return Globals.ThisAddIn.ObdaDorProxy; }
        }

        private static AdvancedOptions SharingOptions
        {
            // A new AdvancedOptions is built on each access. The same values go to
            // GenerateFullTemplateMessageAsync and CreatePitchAsync.
            get { return new AdvancedOptions(true, false, "LF1", "bottom", false, 7, true, false, null); }
        }

        private static ICredentialCache Cache
        {
            get { return Globals.ThisAddIn.CredentialCache; }
        }

        /// <summary>
        /// Each ConnectionChanged event appends its Connected flag under a lock on the list, so the
        /// list keeps the reported states in the order they arrive.
        /// </summary>
        private static ConnectionMonitor RecordingMonitor(List<bool> states)
        {
            OnboardingHelper.HideOnboardingDlg(Cache.Email);
            var monitor = new ConnectionMonitor(Proxy);
            monitor.ConnectionChanged += (sender, e) => { lock (states) states.Add(e.Connected); };
            return monitor;
        }

        [Fact]
        public void ConnectionMonitorTurnsConnectedAndBackWhenSignedOut()
        {
            // The expected record is one true after the start, then one false after the sign-out.
            var states = new List<bool>();
            var monitor = RecordingMonitor(states);
            try
            {
                monitor.Start();
                // This waits up to 4 s for the first poll to report a connection.
                Assert.True(SpinWait.SpinUntil(() => states.Contains(true), TimeSpan.FromSeconds(4)));

                _fixture.SignOut();
                // Deleting the SSO credentials turns Connected false at once, before the monitor
                // has polled again.
                Assert.False(Globals.ThisAddIn.Connected);
                // The monitor notices the missing token at its next poll, 8 s after connecting.
                Assert.True(SpinWait.SpinUntil(() => states.Count == 2, TimeSpan.FromSeconds(10)));
                Assert.Equal(new[] { true, false }, states);
            }
            finally
            {
                // Stopping in finally keeps the monitor from polling past a failed assertion.
                // SignIn then restores the connection that SignOut removed.
                monitor.Stop();
                _fixture.SignIn();
            }
        }

        [Fact]
        public void AMonitorStoppedAgainAfterARestartPollsNoMore()
        {
            var states = new List<bool>();
            var monitor = RecordingMonitor(states);
            try
            {
                monitor.Start();
                Assert.True(SpinWait.SpinUntil(() => states.Contains(true), TimeSpan.FromSeconds(4)));

                // Restarted and stopped while its loops sleep between polls.
                monitor.Stop();
                monitor.Start();
                // The 300 ms pause lets the second start run before it is stopped. The last Start
                // and Stop pair has no pause, so both a short run and an immediate stop are
                // covered.
                Thread.Sleep(300);
                monitor.Stop();
                monitor.Start();
                monitor.Stop();
                // The sign-out comes after every Stop, so only a loop that is still running could
                // see the missing token.
                _fixture.SignOut();

                // A loop left running would report the missing token at its first poll.
                Thread.Sleep(2500);
                // Only the first connection is recorded. No report of false arrived after the
                // stops.
                Assert.Equal(new[] { true }, states);
            }
            finally
            {
                monitor.Stop();
                _fixture.SignIn();
            }
        }

        [Fact]
        public void SignInIsStoredAndReadBackAndOnboardingShowsOncePerEmail()
        {
            // A new CredentialManager over the same UserSettings reads back what SignIn stored.
            // Each field is checked against what the cache returns or the configured endpoint.
            var stored = new CredentialManager(Globals.ThisAddIn.Settings.UserSettings).GetCredentials();
            Assert.True(stored.IsSso);
            Assert.Equal(AddInFixture.Email, stored.Email);
            Assert.Equal(Cache.GetAuthToken(), stored.AuthToken);
            Assert.Equal(Cache.GetRefreshAuthToken(), stored.RefreshAuthToken);
            Assert.Matches("^[A-Za-z0-9]{20}$", stored.UserVid);
            Assert.Equal(Globals.ThisAddIn.Settings.ObdaDorApiEndpoint, stored.BaseUrl);

            // The reply's keys are spelled as the service sends them: "auth-token" with a hyphen
            // and "api_url" with an underscore.
            var login = Cache.AuthObdaDorProxy.LoginAsync(AddInFixture.Email, AddInFixture.Password).Result;
            Assert.False(string.IsNullOrEmpty(login["auth-token"]));
            Assert.Equal(stored.BaseUrl, login["api_url"]);

            // A fresh random address has never been hidden, so the first check must say the dialog
            // should show.
            var newEmail = Guid.NewGuid().ToString("N") + "@obdador.test";
            Assert.True(OnboardingHelper.ShouldShowOnboardingDlg(newEmail));
            OnboardingHelper.HideOnboardingDlg(newEmail);
            // The address is hidden in lower case and queried in upper case, so the test expects
            // the check to ignore case.
            Assert.False(OnboardingHelper.ShouldShowOnboardingDlg(newEmail.ToUpperInvariant()));
        }

        [Fact]
        public void CompaniesAndAssetsAreFoundByText()
        {
            // The lower-case "acme" must find both Acme companies, in this order. The first has an
            // empty Info string.
            var companies = Proxy.GetCompaniesAsync("acme").Result.ToList();
            Assert.Equal(new[] { "Acme Corporation (Opp: Q3 Renewal)", "Acme Labs" }, companies.Select(c => c.Name));
            Assert.Equal("", companies[0].Info);

            var assets = Proxy.GetPresentationsAsync("PRICING").Result.ToList();
            Assert.Equal("Pricing 2024", Assert.Single(assets).Title);
            // Empty search text must return every asset; the stub seeds at least four.
            Assert.True(Proxy.GetPresentationsAsync("").Result.Count() >= 4);
        }

        [Fact]
        public void AnUploadReachesCompleteAndTheAssetIsFound()
        {
            // A random suffix makes the title unique per run, so the Single lookup by title finds
            // only this upload.
            var title = "Board deck " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var file = Path.Combine(Path.GetTempPath(), title + ".pptx");
            File.WriteAllBytes(file, new byte[] { 0x50, 0x4B, 0x03, 0x04, 0xFF, 0x00, 0x0D, 0x0A });
            try
            {
                // As SelectPresentationViewModel.Upload builds it, but keeping the API's port (UriBuilder(scheme, host) drops it).
                var endpoint = new Uri(Globals.ThisAddIn.Settings.ObdaDorApiEndpoint);
                // The upload host is asked from the service. Files then go through a separate
                // ObdaDorFileProxy built on it with the add-in's credential cache and base
                // parameters.
                var uploadHost = new UriBuilder(endpoint.Scheme, Proxy.GetFileUploadHostAsync().Result, endpoint.Port).ToString();
                var fileProxy = new ObdaDorFileProxy(uploadHost, Globals.ThisAddIn.CredentialCache,
                    BaseRequestParameters.GetBaseRequestParameters(Globals.ThisAddIn.Settings));
                // One random id names the upload and is then used to poll its status.
                var uploadId = Guid.NewGuid().ToString();
                fileProxy.UploadFileAsync(uploadId, file).Wait();

                var progress = new List<UploadProgress>();
                UploadStatus status;
                // This polls every 200 ms until the status leaves Uploading, with a cap of 20
                // polls. The first reading must still be Uploading, so a progress step is seen
                // before Complete.
                do
                {
                    status = fileProxy.CheckUploadStatusAsync(uploadId).Result;
                    progress.Add(status.UploadProgress);
                    Thread.Sleep(200);
                }
                while (status.UploadProgress == UploadProgress.Uploading && progress.Count < 20);

                Assert.Equal(UploadProgress.Uploading, progress.First());
                Assert.Equal(UploadProgress.Complete, status.UploadProgress);
                Assert.Equal(title, status.Presentation.Title);
                // The finished upload's presentation must be the one a search by its title finds.
                Assert.Equal(status.Presentation.PresentationId, Proxy.GetPresentationsAsync(title).Result.Single().PresentationId);
            }
            finally
            {
                // The temporary file is deleted even when an assertion above fails.
                File.Delete(file);
            }
        }

        [Fact]
        public void TemplatesAreListedPreviewedAndGeneratedForALayout()
        {
            // The first Result waits on the task; the second reads the reply's payload, whose
            // Email must be the signed-in user.
            var templates = Proxy.GetEmailTemplatesAsync().Result;
            Assert.Equal(AddInFixture.Email, templates.Result.Email);
            var template = templates.Result.TemplateCategories.SelectMany(c => c.CategoryTemplates).Single(t => t.Name == PricingTemplate);

            // For the left layout the template HTML still holds the {{assets}} placeholder. It
            // lists the template's two presentations in order.
            var details = Proxy.GetEmailTemplateDetailsAsync(template.VID, Layout.left).Result;
            Assert.Contains("{{assets}}", details.Html);
            Assert.StartsWith("<table>", details.Html);
            Assert.Equal(new[] { "Pricing 2024", "Customer Case Study" }, details.Presentations.Select(p => p.Title));

            // In plain text the quick preview joins the asset titles with <br/>. The top layout's
            // preview must contain a .gif reference.
            var preview = Proxy.GenerateQuickPreviewAsync(template.VID, Layout.plain_text, true).Result;
            Assert.Contains("Pricing 2024<br/>Customer Case Study", preview.Html);
            Assert.StartsWith("<html><body><font>", preview.Html);
            Assert.Contains(".gif", Proxy.GenerateQuickPreviewAsync(template.VID, Layout.top, true).Result.Html);

            var ids = details.Presentations.Select(p => p.PresentationId).ToArray();
            // The full message must keep the given subject and replace every {{ placeholder. It
            // must also name the user, carry a /p/ link and list each asset id as a deckVID[]
            // parameter.
            var full = Proxy.GenerateFullTemplateMessageAsync(SharingOptions, template.VID,
                "Prices for Acme", details.Html, "entry-1", Layout.left, false, ids).Result;
            Assert.Equal("Prices for Acme", full.Subject);
            Assert.DoesNotContain("{{", full.Html);
            Assert.Contains("Demo User", full.Html);
            Assert.Contains("/p/", full.Html);
            Assert.All(ids, id => Assert.Contains("deckVID[]=" + id, full.Html));
        }

        [Fact]
        public void ALinkIsCreatedForTheAssets()
        {
            // The first two assets from an empty search supply the ids for the link.
            var ids = Proxy.GetPresentationsAsync("").Result.Take(2).Select(p => p.PresentationId).ToArray();
            var link = Proxy.CreatePitchAsync(SharingOptions, "entry-2", "Acme", ids).Result;

            Assert.Matches("^[A-Za-z0-9]{20}$", link.PreviewLinkId);
            Assert.StartsWith(Globals.ThisAddIn.Settings.ObdaDorApiEndpoint + "/p/" + link.PreviewLinkId + "?", link.Link);
            Assert.All(ids, id => Assert.Contains("deckVID[]=" + id, link.Link));
            // A second call for the same entry, with null options, must give a different link id,
            // so every call makes a new link.
            Assert.NotEqual(link.PreviewLinkId, Proxy.CreatePitchAsync(null, "entry-2", "Acme", ids).Result.PreviewLinkId);
        }

        [Fact]
        public void NotificationsComeInPagesOfTwentyFiveNewestFirstAndUnreadAreCounted()
        {
            // Pages are numbered from 0, and page 0 must be full at 25 items.
            var first = Proxy.GetNotificationsAsync(0).Result.ToList();
            var second = Proxy.GetNotificationsAsync(1).Result.ToList();

            Assert.Equal(25, first.Count);
            Assert.NotEmpty(second);
            Assert.Empty(first.Intersect(second));
            var all = first.Concat(second).ToList();
            // The ids of both pages taken together must already be sorted newest first, so page 1
            // continues where page 0 ends.
            Assert.Equal(all.OrderByDescending(n => n.CreatedOn).Select(n => n.Id), all.Select(n => n.Id));
            Assert.All(all, n => Assert.Equal(DateTimeKind.Local, n.CreatedOn.Kind));
            // The unread count must equal the number of items not viewed on the two pages fetched.
            Assert.Equal(all.Count(n => !n.Viewed), Proxy.GetUnreadNotificationsCountAsync().Result);
        }

        [Fact]
        public void AnUpdateIsFoundOnlyWhenTheServiceHasANewerVersion()
        {
            // The server is shared by all tests, so its version is saved here and restored in
            // finally.
            var latest = _fixture.Server.LatestPluginVersion;
            try
            {
                // A version above the add-in's gives no errors and a result URL under /download/.
                // A lower version must give errors.
                _fixture.Server.LatestPluginVersion = "999.0.0.0";
                var found = JObject.Parse(Proxy.CheckForPlugInUpdate().Result);
                Assert.Empty(found["errors"]);
                Assert.StartsWith(Globals.ThisAddIn.Settings.ObdaDorApiEndpoint + "/download/", (string)found["result"]);

                _fixture.Server.LatestPluginVersion = "0.0.0.1";
                Assert.NotEmpty(JObject.Parse(Proxy.CheckForPlugInUpdate().Result)["errors"]);
            }
            finally
            {
                _fixture.Server.LatestPluginVersion = latest;
            }
        }

        [Fact]
        public void AMeetingIsAddedInvitedAndStartedOnlyByItsOwner()
        {
            // The reply's handler email must be recognized as a handler address. It carries this
            // user's vid and an invite vid that also appears in the description.
            var added = JObject.Parse(Proxy.AddMeeting());
            var handler = (string)added["result"]["email"];
            Assert.True(AppointmentUtils.IsHandlerEmail(handler));
            Assert.Equal(Cache.GetUserVid(), AppointmentUtils.GetUserId(handler));
            var inviteVid = AppointmentUtils.GetInviteVid(handler);
            Assert.Contains(inviteVid, (string)added["result"]["description"]);

            // The invite is sent with the handler's invite vid as its access code. The server then
            // stores the meeting under that inviteVID together with the attendee.
            var invite = new InviteUsersInfo { title = "Demo", accessCode = inviteVid };
            invite.attendees.Add(new Attendees { email = "ann.lee@acme.test", fullName = "Ann Lee" });
            Assert.Empty(JObject.Parse(Proxy.SendMeetingInvite(invite))["errors"]);
            var meeting = _fixture.Server.Meetings.Single(m => (string)m["inviteVID"] == inviteVid);
            Assert.Equal("ann.lee@acme.test", (string)meeting["invites"][0]["attendees"][0]["email"]);

            // The attendee list mixes a plain address with the handler. The reply's live URL must
            // end with the invite vid.
            var started = JObject.Parse(Proxy.StartMeeting(new List<string> { "ann.lee@acme.test", handler }));
            Assert.EndsWith("/live/" + inviteVid, (string)started["result"]["livePitchUrl"]);

            // This address has the handler's shape and the same invite vid, but its middle part is
            // not this user's vid. Starting the meeting with it must return errors.
            var othersHandler = "cs-" + inviteVid + "-Ot4Hr6Ef8Gh1Jk3Lm5Np-handler@127.0.0.1";
            Assert.NotEmpty(JObject.Parse(Proxy.StartMeeting(new List<string> { othersHandler }))["errors"]);
        }

        [Fact]
        public void ARecordedEmailComesBackWithTrackedLinks()
        {
            var ids = Proxy.GetPresentationsAsync("overview").Result.Select(p => p.PresentationId).ToArray();
            var link = Proxy.CreatePitchAsync(null, "entry-3", "Acme", ids).Result;
            var subject = "Deck " + Guid.NewGuid().ToString("N");

            // The link's deckVID[]= parameters are rewritten to deckVID= before recording. The
            // reply must replace the preview link with a /t/ link of 20 letters and digits.
            var reply = new RecordingProxy().Record(subject, "<p>See <a href=\"" + link.Link.Replace("deckVID[]=", "deckVID=") + "\">the deck</a></p>");

            var message = XDocument.Parse(reply).Descendants("message").Single().Value;
            Assert.DoesNotContain(link.PreviewLinkId, message);
            Assert.Matches("<a href=\"" + Globals.ThisAddIn.Settings.ObdaDorApiEndpoint + "/t/[A-Za-z0-9]{20}\">the deck</a>", message);
            // The server's stored copy must hold the same rewritten message and the recipient as
            // sent.
            var stored = _fixture.Server.Emails.Single(m => (string)m["subject"] == subject);
            Assert.Equal(message, (string)stored["message"]);
            Assert.Equal("Ann Lee <ann.lee@acme.test>", (string)stored["to"][0]);
        }

        [Fact]
        public void AnExpiredTokenIsRefreshedAndTheRequestRepeated()
        {
            var token = Cache.GetAuthToken();
            // After the server rejects the current token, the request must still return both
            // companies. The cache must then hold a new, unexpired token, also written to
            // UserSettings.SsoAuthToken.
            _fixture.Server.ExpireAuthTokens();

            Assert.Equal(2, Proxy.GetCompaniesAsync("acme").Result.Count());
            Assert.NotEqual(token, Cache.GetAuthToken());
            Assert.False(Cache.AuthTokenExpired);
            Assert.Equal(Cache.GetAuthToken(), Globals.ThisAddIn.Settings.UserSettings.SsoAuthToken);

            // A POST repeats its form too.
            _fixture.Server.ExpireAuthTokens();
            // The POST must succeed after its refresh and echo the body unchanged.
            var reply = new RecordingProxy().Record("Retried", "<p>Hello</p>");
            Assert.Equal("<p>Hello</p>", XDocument.Parse(reply).Descendants("message").Single().Value);
        }

        [Fact]
        public void AFailedRefreshExpiresTheToken()
        {
            var token = Cache.GetAuthToken();
            // The same email, token and vid are kept, but the refresh token is one the server does
            // not know, so the refresh after expiry fails.
            Assert.True(Cache.StoreSsoCredentials(Cache.Email, token, "unknown-refresh-token", Cache.GetUserVid(), null));
            _fixture.Server.ExpireAuthTokens();
            try
            {
                // Result wraps the failure in an AggregateException, whose inner exception must be
                // the expired-token one. The add-in must then count as disconnected.
                var expired = Assert.Throws<AggregateException>(() => Proxy.GetCompaniesAsync("acme").Result);
                Assert.IsType<ExpiredObdaDorAuthTokenException>(expired.InnerException);
                Assert.True(Cache.AuthTokenExpired);
                Assert.False(Globals.ThisAddIn.Connected);
                // The refresh's reply held no token: the one held is kept.
                Assert.Equal(token, Cache.GetAuthToken());
            }
            finally
            {
                // Connected is false here, so SignIn signs in at the server again and stores fresh
                // tokens.
                _fixture.SignIn();
            }
        }

        [Fact]
        public void WrongCredentialsAndMissingFieldsThrowTheirExceptions()
        {
            var login = Cache.AuthObdaDorProxy;
            // A wrong password must surface as InvalidObdaDorCredentialsException inside the
            // task's AggregateException.
            var invalid = Assert.Throws<AggregateException>(() => login.LoginAsync(AddInFixture.Email, "wrong").Result);
            Assert.IsType<InvalidObdaDorCredentialsException>(invalid.InnerException);

            var missing = Assert.Throws<AggregateException>(() => login.LoginAsync("", "").Result);
            Assert.IsType<ObdaDorApiMissingFieldException>(missing.InnerException);
            // With both fields empty, the message ends with the missing field names joined by a
            // comma with no space.
            Assert.EndsWith(": email,password", missing.InnerException.Message);

            // A JSON error reply names its missing fields too.
            var json = "{\"errors\":[{\"code\":\"INVALID_FIELD\",\"msg\":\"Missing\",\"domain\":\"email\"}]}";
            // Called directly rather than through a task, the factory throws without an
            // AggregateException wrapper. The JSON reply goes in by ref.
            var jsonMissing = Assert.Throws<ObdaDorApiMissingFieldException>(() =>
                ObdaDorExceptionFactory.TryThrowObdaDorException(ref json, "/api/client/lead_forms", null, BaseObdaDorProxy.HttpVerb.GET));
            Assert.EndsWith(": email", jsonMissing.Message);
        }

        /// <summary>
        /// Sends record_email_sent as SendMailProxy does, without its spinner window.
        /// </summary>
        private class RecordingProxy : AuthenticatedBaseObdaDorProxy
        {
            /// <summary>
            /// The base gets the add-in's credential cache and the same base request parameters as
            /// the add-in's own proxies.
            /// </summary>
            public RecordingProxy()
                : base(Globals.ThisAddIn.CredentialCache, OutlookAddin.Proxy.BaseRequestParameters.GetBaseRequestParameters(Globals.ThisAddIn.Settings))
            {
            }

            public string Record(string subject, string body)
            {
                // The base parameters are copied, then subject, body and one email_to[] recipient
                // are appended. The raw reply is returned, and callers parse it as XML.
                var parameters = new List<KeyValuePair<string, string>>(BaseRequestParameters)
                {
                    new KeyValuePair<string, string>("subject", subject),
                    new KeyValuePair<string, string>("body", body),
                    new KeyValuePair<string, string>("email_to[]", "Ann Lee <ann.lee@acme.test>")
                };
                return MakeAuthenticatedRequest("/api/client/email/record_email_sent", parameters, HttpVerb.POST);
            }
        }
    }
}
