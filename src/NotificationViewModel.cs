/*
 * Wraps one Notification for display as four text lines plus three commands. The constructor picks
 * Line1–Line3 and DisplayDetails by notification type. BuildLine4 turns the age of CreatedOn into
 * relative text, and the notification center refreshes it through RefreshLine4. Viewed mirrors the
 * Notification's own flag, and each command sets it to true before it runs: two commands open web
 * pages built from settings and an encoded query value, and one runs a subject search in Outlook.
 */
using ObdaDor.Outlookaddin;
using ObdaDor.OutlookAddin.Entities.Proto;
using ObdaDor.OutlookAddin.ViewModels;
using System;
using System.Diagnostics;
using System.Web;
using System.Windows.Input;

namespace ObdaDor.OutlookAddin
{
    public class NotificationViewModel : BaseViewModel
    {
        /// <summary>
        /// Each command field starts null and is filled the first time its property is read, so
        /// later reads return the same RelayCommand instance.
        /// </summary>
        private RelayCommand<object> _displayObdaDorDetailsCommand;
        private string _line4;
        private RelayCommand<object> _openObdaDorCompanyCommand;
        private RelayCommand<object> _searchInOutlookCommand;
        private bool _viewed;

        public NotificationViewModel(Notification notification)
        {
            NotificationData = notification;
            Viewed = notification.Viewed;

            // Opened data messages show a fixed label instead of a recipient and hide the details
            // link. The other two branches differ only in whether Line3 shows the mail subject or
            // the notification name.
            if (notification.NotificationType == Notification.Type.DATA_MESSAGE_VIEWED)
            {
                Line1 = Constants.NOTIFICATION_EMAIL_OPEN;
                Line2 = notification.CompanyName;
                Line3 = notification.Subject;
                DisplayDetails = false;
            }
            else if (notification.NotificationType == Notification.Type.OFFLINE_EMAIL_VIEWED)
            {
                Line1 = string.IsNullOrWhiteSpace(notification.RecipientName) ? notification.RecipientEmail : notification.RecipientName;
                Line2 = notification.CompanyName;
                Line3 = notification.Subject;
                DisplayDetails = true;
            }
            else
            {
                Line1 = string.IsNullOrWhiteSpace(notification.RecipientName) ? notification.RecipientEmail : notification.RecipientName;
                Line2 = notification.CompanyName;
                Line3 = notification.Name;
                DisplayDetails = true;
            }

            BuildLine4();
        }

        public Notification NotificationData { get; private set; }

        public string Line1 { get; set; }

        public string Line2 { get; set; }

        public string Line3 { get; set; }

        public Notification.Type NotificationType { get { return NotificationData.NotificationType; } }

        public string Line4
        {
            get { return _line4; }
            // Of the display lines only Line4 raises PropertyChanged, which lets RefreshLine4
            // update the shown age in place.
            set { TryRaisePropertyChanged("Line4", ref _line4, value); }
        }

        public bool Viewed
        {
            get { return _viewed; }
            set
            {
                // The flag is written back to the Notification only when TryRaisePropertyChanged
                // reports a change, so setting the same value again leaves the Notification
                // untouched.
                if (TryRaisePropertyChanged("Viewed", ref _viewed, value))
                {
                    NotificationData.Viewed = value;
                }
            }
        }

        public bool DisplayDetails { get; set; }

        public ICommand DisplayObdaDorDetailsCommand { get { return _displayObdaDorDetailsCommand ?? (_displayObdaDorDetailsCommand = new RelayCommand<object>(x => DisplayObdaDorDetails(x))); } }

        public ICommand OpenObdaDorCompanyCommand { get { return _openObdaDorCompanyCommand ?? (_openObdaDorCompanyCommand = new RelayCommand<object>(x => OpenObdaDorCompany(x))); } }

        public ICommand SearchInOutlookCommand { get { return _searchInOutlookCommand ?? (_searchInOutlookCommand = new RelayCommand<object>(x => SearchInOutlook(x))); } }

        public void DisplayObdaDorDetails(object o)
        {
            Viewed = true;
            // The value is URL-encoded before it becomes the userVID query parameter, and
            // Process.Start passes the finished URL to the system to open.
            var userVid = HttpUtility.UrlEncode(NotificationData.UserVid);
            var url = Globals.ThisAddIn.Settings.ObdaDorNotificationDetailsUrl + "?userVID=" + userVid;
            Process.Start(new ProcessStartInfo(url));
        }

        private void OpenObdaDorCompany(object o)
        {
            Viewed = true;
            // The same encoded company name goes into the query twice: once in the id value after
            // the "company:" prefix and once as the company parameter.
            var companyName = HttpUtility.UrlEncode(NotificationData.CompanyName);
            var url = Globals.ThisAddIn.Settings.ObdaDorNotificationCompanyUrl
                      + "?table=pitch&id=company:" + companyName + "%20&company=" + companyName;
            Process.Start(new ProcessStartInfo(url));
        }

        private void SearchInOutlook(object o)
        {
            Viewed = true;
            // Viewed is set before this check, so a search on any other notification type still
            // marks it viewed and then does nothing.
            if (NotificationType != Notification.Type.DATA_MESSAGE_VIEWED)
            {
                return;
            }

            var subject = NotificationData.Subject;
            var advancedSearch = "subject:\"" + subject + "\"";

            try
            {
                var explorer = Globals.ThisAddIn.Application.ActiveExplorer();
                var nameSpace = Globals.ThisAddIn.Application.GetNamespace("MAPI");
                var sentMailFolder = nameSpace.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderSentMail);

                // The explorer switches to Sent Mail, then searches for the quoted subject across
                // all folders. Any COM failure goes to UIErrorHandler instead of propagating.
                explorer.CurrentFolder = sentMailFolder;
                explorer.Search(advancedSearch, Microsoft.Office.Interop.Outlook.OlSearchScope.olSearchScopeAllFolders);
            }
            catch (Exception e)
            {
                UIErrorHandler.HandledError(e);
            }
        }

        public void RefreshLine4()
        {
            BuildLine4();
        }

        private void BuildLine4()
        {
            var timeText = string.Empty;
            var lastUpdateText = " ago";

            // The age uses TimeSpan components, not totals. 1 day 5 hours gives "1 days ago", 3
            // hours 50 minutes gives "3 hours ago" and 45 seconds gives "a few seconds ago". A
            // CreatedOn in the future gives negative components, which all end in "a few seconds
            // ago".
            var lastUpdateTimeSpan = DateTime.Now - NotificationData.CreatedOn;
            var days = lastUpdateTimeSpan.Days;
            if (days < 1)
            {
                var hours = lastUpdateTimeSpan.Hours;
                if (hours < 1)
                {
                    var minutes = lastUpdateTimeSpan.Minutes;
                    if (minutes < 1)
                    {
                        timeText = "a few seconds";
                    }
                    else
                    {
                        timeText = minutes + " minutes";
                    }
                }
                else
                {
                    timeText = hours + " hours";
                }
            }
            else
            {
                timeText = days + " days";
            }

            Line4 = timeText + lastUpdateText;
        }
    }
}
