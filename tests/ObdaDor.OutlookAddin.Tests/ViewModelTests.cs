/*
 * Runs the view models behind the panes and windows against the shared fixture, with no views. The
 * constructor signs in and loads a ribbon, so each test starts signed in with a loaded ribbon. The
 * tests cover inserting a tracked link into a mail's Word editor, removing a selected company,
 * saving user settings with the expiry turned off, saving the layout, and the text lines built for
 * each notification type.
 */
using System;
using System.Linq;
using System.Threading;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using ObdaDor.OutlookAddin.Entities.Proto;
using ObdaDor.OutlookAddin.Proxy;
using ObdaDor.OutlookAddin.Ribbon;
using ObdaDor.OutlookAddin.ViewModels;
using Xunit;

namespace ObdaDor.OutlookAddin.Tests
{
    /// <summary>
    /// The panes' and windows' view models, run without their WPF views.
    /// </summary>
    [Collection("AddIn")]
    public class ViewModelTests
    {
        private readonly AddInFixture _fixture;

        public ViewModelTests(AddInFixture fixture)
        {
            _fixture = fixture;
            // xUnit creates a new instance for each test, so this sign-in and ribbon load run
            // before every test in the class.
            _fixture.SignIn();
            new ObdaDorRibbon().Ribbon_Load(new RibbonUI());
        }

        [Fact]
        public void InsertLinkPutsATrackedLinkOnTheSelectedTextAndRecordsItOnTheMail()
        {
            // The asset is the first presentation the proxy returns for an empty search. The mail
            // is displayed so that its inspector's WordEditor provides the Word document.
            var asset = Globals.ThisAddIn.ObdaDorProxy.GetPresentationsAsync("").Result.First();
            var mail = (MailItem)_fixture.Outlook.CreateItem(OlItemType.olMailItem);
            mail.Body = "See the deck here";
            mail.Display();
            Document document = _fixture.Outlook.ActiveInspector().WordEditor;
            // Opening the pane with the cursor at the end of a line leaves the cursor there.
            document.Application.Selection.SetRange(17, 17);
            new CreateLinkUserControlViewModel();
            Assert.Equal(17, document.Application.Selection.Start);
            // The range 8 to 12 covers "deck", and the inserted link must then show that word as
            // its text.
            document.Application.Selection.SetRange(8, 12);

            var ribbonUi = new RibbonUI();
            // A fresh RibbonUI is loaded so that its InvalidatedControls lists only what this
            // insert invalidates.
            new ObdaDorRibbon().Ribbon_Load(ribbonUi);
            var viewModel = new CreateLinkUserControlViewModel();
            asset.IsSelected = true;
            viewModel.SelectPresentationViewModel.SelectedPresentations.Add(asset);
            viewModel.InsertLinkCommand.Execute(null);

            // Refreshing the CRM button is the last step before the pane closes.
            Assert.True(SpinWait.SpinUntil(() => ribbonUi.InvalidatedControls.Contains("crm"), TimeSpan.FromSeconds(10)));
            // Word's Hyperlinks collection is one-based, so index 1 is the first link. Its address
            // must contain the mail's single preview link after "/p/", and the deck as "deckVID="
            // with one id rather than in the "deckVID[]=" list form.
            var hyperlink = document.Hyperlinks[1];
            Assert.Contains("/p/" + mail.GetPreviewLinks().Single(), hyperlink.Address);
            Assert.Equal("deck", hyperlink.TextToDisplay);
            Assert.Contains("deckVID=" + asset.PresentationId, hyperlink.Address);
            Assert.DoesNotContain("deckVID[]=", hyperlink.Address);
            // Inserting the link also turns on CRM logging for the mail.
            Assert.True(mail.GetShouldLogToCrm());
            Assert.True(mail.ShouldSendToObdaDor());
            mail.Close(OlInspectorClose.olDiscard);
        }

        [Fact]
        public void RemovingTheCompanyClearsItFromTheMailAndTheSendRequest()
        {
            var mail = (MailItem)_fixture.Outlook.CreateItem(OlItemType.olMailItem);
            mail.Display();
            // The company is set and marked to be sent. Cancelling must clear both, so that the
            // record request carries neither company_name nor company_id.
            mail.SetCompany("Acme", "C-1", "Opportunity: Q3 Deal");
            mail.SendCompanyInfo("YES");

            try
            {
                // Only FileNotFoundException is caught, so any other exception fails the test.
                // Because the asserts run after the catch, the clearing must already have happened
                // before the pane closes.
                new SelectCompanyUserControlViewModel().CancelCommand.Execute(null);
            }
            catch (System.IO.FileNotFoundException)
            {
                // Closing the pane afterwards needs WPF, which Mono lacks.
            }

            Assert.False(mail.GetSendCompanyInfo());
            Assert.Equal("", mail.GetCompanyName());
            var request = Globals.ThisAddIn.GetRecordEmailParameters(mail);
            Assert.DoesNotContain(request, p => p.Key == "company_name" || p.Key == "company_id");
            mail.Close(OlInspectorClose.olDiscard);
        }

        [Fact]
        public void SettingsAreSavedAndAnExpiryThatIsOffLoadsAsOff()
        {
            var userSettings = Globals.ThisAddIn.Settings.UserSettings;
            // Starting from a 14-day expiry, the window must show the expiration as selected, with
            // the option id "14".
            userSettings.ExpireInDays = 14;
            userSettings.Track = true;
            userSettings.PushViewAlerts = true;
            var closed = false;

            // The first argument is the close action, which AcceptSettingsCommand must call,
            // setting closed.
            var viewModel = new UserSettingsViewModel(() => closed = true, Globals.ThisAddIn.CredentialCache, userSettings);
            Assert.True(viewModel.AdvancedOptionsViewModel.IsExpirationSelected);
            Assert.Equal("14", viewModel.AdvancedOptionsViewModel.SelectedExpirationOption.Id);
            viewModel.OpensAndClicksTracked = false;
            viewModel.AdvancedOptionsViewModel.IsExpirationSelected = false;
            viewModel.AdvancedOptionsViewModel.IsPushAlertsSelected = false;
            viewModel.AcceptSettingsCommand.Execute(null);

            Assert.True(closed);
            Assert.False(userSettings.Track);
            // With the expiry unticked, -1 is stored, and a reopened window reads -1 as not
            // selected. Accepting again without changes must keep -1 rather than turn it back into
            // a day count.
            Assert.Equal(-1, userSettings.ExpireInDays);
            var reopened = new UserSettingsViewModel(() => { }, Globals.ThisAddIn.CredentialCache, userSettings);
            Assert.False(reopened.AdvancedOptionsViewModel.IsExpirationSelected);
            Assert.False(reopened.AdvancedOptionsViewModel.IsPushAlertsSelected);
            reopened.AcceptSettingsCommand.Execute(null);
            Assert.Equal(-1, userSettings.ExpireInDays);
        }

        [Fact]
        public void ChangingTheLayoutSavesItAndKeepsTheOtherSettings()
        {
            // The view model writes to this same settings store. Track is flipped, and restored in
            // finally, to show that saving the layout does not overwrite other values.
            var userSettings = Properties.Settings.Default;
            var viewModel = new AddTemplateUserControlViewModel();
            // Setting left first means the later plain_text assignment is an actual change of
            // value.
            viewModel.Layout = Layout.left;
            var track = userSettings.Track;
            userSettings.Track = !track;
            try
            {
                viewModel.Layout = Layout.plain_text;

                Assert.Equal((int)Layout.plain_text, userSettings.SelectedLayoutType);
                Assert.Equal(!track, userSettings.Track);
            }
            finally
            {
                userSettings.Track = track;
            }
        }

        [Fact]
        public void NotificationLinesFollowTheNotificationType()
        {
            // Creation times are relative to now. 26 hours back must read "1 days ago" and 90
            // seconds back "1 minutes ago", so the age is shown in whole units rounded down.
            var opened = new NotificationViewModel(new Notification
            {
                NotificationType = Notification.Type.DATA_MESSAGE_VIEWED, CompanyName = "Acme", Subject = "Offer",
                RecipientEmail = "ann@acme.test", CreatedOn = DateTime.Now.AddHours(-26)
            });
            var viewed = new NotificationViewModel(new Notification
            {
                NotificationType = Notification.Type.PITCH_VIEWED, Name = "Q3 deck", RecipientEmail = "ann@acme.test",
                RecipientName = " ", CreatedOn = DateTime.Now.AddSeconds(-90)
            });

            // A message-opened notification gives four lines (a fixed text, the company, the
            // subject and the age) and hides its details. A pitch-viewed one with a blank
            // recipient name shows the email first, the deck name third, and shows its details.
            Assert.Equal(new[] { "Your message was opened", "Acme", "Offer", "1 days ago" }, new[] { opened.Line1, opened.Line2, opened.Line3, opened.Line4 });
            Assert.False(opened.DisplayDetails);
            Assert.Equal(new[] { "ann@acme.test", "Q3 deck", "1 minutes ago" }, new[] { viewed.Line1, viewed.Line3, viewed.Line4 });
            Assert.True(viewed.DisplayDetails);
        }
    }
}
