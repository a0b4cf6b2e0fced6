/*
 * Exercises the add-in's start-up and the points where it hooks into Outlook, against the shared
 * AddIn fixture and its server. One test builds a second ThisAddIn from a service container, calls
 * InitializeAddIn and then StartAddIn, and checks that it restores the fixture's sign-in and
 * connects. Its finally block reinitializes the fixture's add-in so that later tests use that one
 * again. The other tests cover the Outlook 2007 menu, inspector wrapping for create-link mails,
 * the parameters of the email record request, sending a mail not meant for ObdaDor, and how
 * meeting info is kept and cleared.
 */
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Threading;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using ObdaDor.OutlookAddin.Ribbon;
using ObdaDor.OutlookAddin.Ribbon.RibbonHelpers;
using Xunit;

namespace ObdaDor.OutlookAddin.Tests
{
    /// <summary>
    /// The start and its joints: the wiring from the config, new inspectors, sending, meeting info.
    /// </summary>
    [Collection("AddIn")]
    public class StartTests
    {
        private readonly AddInFixture _fixture;

        public StartTests(AddInFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// CreateItem returns an object, so the result is cast to MailItem. Each test that calls
        /// this gets a fresh mail.
        /// </summary>
        private MailItem NewMail()
        {
            return (MailItem)_fixture.Outlook.CreateItem(OlItemType.olMailItem);
        }

        [Fact]
        public void StartRestoresTheStoredSignInAndItsProxyAndMonitorWork()
        {
            _fixture.SignIn();
            // The Outlook Application is registered in the container under its interop type, so
            // the new ThisAddIn can take it from its services.
            var outlook = new Microsoft.Office.Interop.Outlook.Application();
            var services = new ServiceContainer();
            services.AddService(typeof(Microsoft.Office.Interop.Outlook.Application), outlook);
            var addIn = new ThisAddIn(new Factory(), services);
            try
            {
                // InitializeAddIn runs before StartAddIn. The token and email are then compared
                // with the fixture's, showing that the sign-in stored by SignIn was read back.
                addIn.InitializeAddIn();
                addIn.StartAddIn();

                Assert.Equal(_fixture.AddIn.CredentialCache.GetAuthToken(), addIn.CredentialCache.GetAuthToken());
                Assert.Equal(AddInFixture.Email, addIn.CredentialCache.Email);
                // Connected is polled for up to ten seconds. The company search then shows that
                // the proxy reaches the fixture's server with the restored sign-in.
                Assert.True(SpinWait.SpinUntil(() => addIn.Connected, TimeSpan.FromSeconds(10)), "the monitor did not connect");
                Assert.Contains(addIn.ObdaDorProxy.GetCompaniesAsync("acme").Result, c => c.Name.StartsWith("Acme Corporation"));
            }
            finally
            {
                // The second add-in's monitor is stopped even when an assert fails, so that it
                // does not keep running into later tests.
                addIn.ConnectionMonitor.Stop();
                // Globals points at the add-in loaded last: the fixture's again.
                _fixture.AddIn.InitializeAddIn();
            }
        }

        [Fact]
        public void TheOutlook2007MenuReplacesAnEarlierOneAndHoldsTheFourCommands()
        {
            var menuBar = _fixture.Outlook.ActiveExplorer().CommandBars.ActiveMenuBar;
            // Setting the toolbar up twice must still leave exactly one menu with the 2007 tag,
            // since Assert.Single fails on a duplicate. The menu is deleted at once so it does not
            // remain on the shared menu bar. Its caption and its four commands, in order, are then
            // read from it.
            new ObdaDorToolbar().SetupToolbar();
            new ObdaDorToolbar().SetupToolbar();

            var menu = (CommandBarPopup)Assert.Single(menuBar.Controls, c => c.Tag == Constants.OUTLOOK2007_COMMANDBAR_MENU_TAG);
            menu.Delete();
            Assert.Equal(Constants.OUTLOOK2007_COMMANDBAR_CAPTION, menu.Caption);
            Assert.Equal(new[] { Constants.OUTLOOK2007_COMMANDBAR_CREATE_LINK, Constants.OUTLOOK2007_COMMANDBAR_START_LIVE_PITCH,
                Constants.OUTLOOK2007_COMMANDBAR_NOTIFICATION_CENTER, Constants.OUTLOOK2007_COMMANDBAR_SETTINGS }, menu.Controls.Select(c => c.Caption));
        }

        [Fact]
        public void AMailFlaggedForCreateLinkGetsItsWrapperAndItsPaneOnce()
        {
            var mail = NewMail();
            // The flag is set before Display, so the new inspector sees a mail marked for create
            // link. After wrapping, the flag must be cleared, and the pane must be open exactly
            // when Display did not throw.
            mail.InitiatedCreateLink(true);

            // The pane's host holds WPF, which Mono lacks: there the attempt throws out of Display.
            var paneError = Record.Exception(() => mail.Display());
            var inspector = _fixture.Outlook.ActiveInspector();

            Assert.True(_fixture.AddIn.InspectorWrappers.ContainsKey(inspector));
            Assert.False(mail.DidInitiateCreateLink());
            var wrapper = _fixture.AddIn.InspectorWrappers[inspector];
            Assert.Equal(paneError == null, wrapper.IsCreateLinkTaskPaneVisible());

            // Seen again (as the ribbon does for an inspector it meets first), it is neither wrapped
            // again nor does its pane open again.
            _fixture.AddIn.Inspectors_NewInspector(inspector);
            // The same instance must still be stored, so the second call neither replaced nor
            // duplicated the entry.
            Assert.Same(wrapper, _fixture.AddIn.InspectorWrappers[inspector]);

            // Discarding the mail closes its inspector, which must remove the inspector's wrapper.
            mail.Close(OlInspectorClose.olDiscard);
            Assert.False(_fixture.AddIn.InspectorWrappers.ContainsKey(inspector));
        }

        [Fact]
        public void TheSendRequestCarriesTheMailItsRecipientsCompanyAndFlags()
        {
            var mail = NewMail();
            mail.Subject = "Quarterly review";
            mail.HTMLBody = "<p>See the deck</p>";
            // Between them, the three recipients check the expected address forms. The To entry
            // keeps its display name but loses the part in parentheses, the bare CC address stays
            // bare, and the BCC entry keeps only its address.
            mail.Recipients.Add("Ann Lee (Sales) <ann.lee@acme.test>");
            mail.Recipients.Add("bo.chen@globex.test").Type = (int)OlMailRecipientType.olCC;
            mail.Recipients.Add("Cy Dunn <cy@acme.test>").Type = (int)OlMailRecipientType.olBCC;
            mail.AddPreviewLink("Lk1");
            mail.AddPreviewLink("Lk2");
            mail.SetCompany("Acme Corporation", "0016A00001AcmeCorp", "Account");
            mail.SetShouldTrack(true);

            var parameters = _fixture.AddIn.GetRecordEmailParameters(mail);
            // The parameters are key/value pairs in which keys ending in "[]" repeat. This helper
            // collects every value under one key in order, so an absent key gives an empty array.
            Func<string, string[]> all = key => parameters.Where(p => p.Key == key).Select(p => p.Value).ToArray();

            Assert.Equal(new[] { "Quarterly review" }, all("subject"));
            Assert.Equal(new[] { "<p>See the deck</p>" }, all("body"));
            Assert.Equal(new[] { "Lk1", "Lk2" }, all("preview_links[]"));
            Assert.Equal(new[] { "Ann Lee <ann.lee@acme.test>" }, all("email_to[]"));
            Assert.Equal(new[] { "bo.chen@globex.test" }, all("email_cc[]"));
            Assert.Equal(new[] { "cy@acme.test" }, all("email_bcc[]"));
            Assert.Equal(new[] { "Acme Corporation" }, all("company_name"));
            Assert.Equal(new[] { "0016A00001AcmeCorp" }, all("company_id"));
            Assert.Equal(new[] { "Account" }, all("company_info"));
            // Flags are sent as the text "true" or "false". log_to_crm appears as "false" although
            // it was never set on the mail, and template_options is absent for a mail with no
            // template.
            Assert.Equal(new[] { "true" }, all("track"));
            Assert.Equal(new[] { "false" }, all("log_to_crm"));
            Assert.Empty(all("template_options"));
            Assert.Equal(new[] { _fixture.AddIn.Settings.UserSettings.DeviceId.ToString() }, all("deviceID"));
        }

        [Fact]
        public void AMailNotForObdaDorIsSentAsItIsWithItsForcedTnefCleared()
        {
            _fixture.SignIn();
            // PreventTnef is saved and restored in finally because the user settings belong to the
            // shared fixture.
            var userSettings = _fixture.AddIn.Settings.UserSettings;
            var preventTnef = userSettings.PreventTnef;
            userSettings.PreventTnef = true;
            try
            {
                var mail = NewMail();
                mail.HTMLBody = "<p>Lunch?</p>";
                mail.Recipients.Add("ann.lee@acme.test");
                mail.SetCompany("Acme Corporation", "0016A00001AcmeCorp", "Account");
                // A company alone must not make the mail one for ObdaDor. With TNEF forced on and
                // PreventTnef set, sending must leave the body as written, record nothing on the
                // server, and set USE_TNEF back to false.
                mail.PropertyAccessor.SetProperty(Constants.OutlookProperties.USE_TNEF, true);
                // The server's email count is read before sending, so any record made by Send
                // would show up as an increase.
                var recorded = _fixture.Server.Emails.Count;
                mail.Display();

                mail.Send();

                Assert.True(mail.Sent);
                Assert.Equal("<p>Lunch?</p>", mail.HTMLBody);
                Assert.Equal(recorded, _fixture.Server.Emails.Count);
                Assert.Equal(false, mail.PropertyAccessor.GetProperty(Constants.OutlookProperties.USE_TNEF));
            }
            finally
            {
                userSettings.PreventTnef = preventTnef;
            }
        }

        /// <summary>
        /// AddMeetingModel holds the add-customer window (WPF), so Mono cannot create one: the
        /// entry is stored as the ribbon's add-meeting does, without a model.
        /// </summary>
        [Fact]
        public void MeetingInfoIsKeptUnderItsAppointmentsIdUntilItsInspectorCloses()
        {
            // This first meeting has an invitee but no ObdaDor info. After Send, its inspector
            // must be gone and the server's meeting count unchanged.
            var addIn = _fixture.AddIn;
            var plain = (AppointmentItem)_fixture.Outlook.CreateItem(OlItemType.olAppointmentItem);
            plain.MeetingStatus = OlMeetingStatus.olMeeting;
            plain.Recipients.Add("ann.lee@acme.test");
            plain.Display();
            var plainInspector = _fixture.Outlook.ActiveInspector();
            var meetings = _fixture.Server.Meetings.Count;

            // Without ObdaDor info a meeting is sent as it is.
            plain.Send();

            Assert.DoesNotContain(plainInspector, _fixture.Outlook.Inspectors);
            Assert.Equal(meetings, _fixture.Server.Meetings.Count);

            var appointment = (AppointmentItem)_fixture.Outlook.CreateItem(OlItemType.olAppointmentItem);
            appointment.Display();
            var inspector = _fixture.Outlook.ActiveInspector();
            bool addedNow;
            // The id from ObjGenerator is the key under which ObdaDorMeetingInfo stores the entry;
            // addedNow is not checked. Discarding the appointment must remove both this entry and
            // the inspector's wrapper.
            var id = addIn.ObjGenerator.GetId(appointment, out addedNow).ToString();
            addIn.ObdaDorMeetingInfo[id] = null;

            appointment.Close(OlInspectorClose.olDiscard);

            Assert.False(addIn.ObdaDorMeetingInfo.ContainsKey(id));
            Assert.False(addIn.InspectorWrappers.ContainsKey(inspector));
        }

        [Fact]
        public void CancellingTheMeetingInfoRemovesTheHandlerInvitee()
        {
            var appointment = (AppointmentItem)_fixture.Outlook.CreateItem(OlItemType.olAppointmentItem);
            appointment.Recipients.Add("ann.lee@acme.test");
            appointment.Recipients.Add("cs-" + new string('a', 20) + "-" + new string('b', 20) + "-handler@127.0.0.1");

            new AppointmentRibbonHelper().ClearMeetingItemInfo(appointment);

            Assert.Equal(new[] { "ann.lee@acme.test" }, appointment.Recipients.Select(r => r.Address));
        }
    }
}
