using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using ObdaDor.OutlookAddin.Appointment;
using ObdaDor.OutlookAddin.Appointment.ApiHelpers;
using ObdaDor.OutlookAddin.Proxy;
using ObdaDor.OutlookAddin.Proxy.ConnectionStatus;
using ObdaDor.OutlookAddin.Ribbon;
using ObdaDor.OutlookAddin.Util;
using ObdaDor.OutlookAddin.ViewModels;

namespace ObdaDor.OutlookAddin
{
    /// <summary>
    /// The add-in's own part: start-up, connection state, panes, inspectors and sending. Every
    /// method that names a WPF type is kept apart and small, so the rest runs where WPF does not.
    /// </summary>
    public partial class ThisAddIn
    {
        private bool _connected;
        private List<KeyValuePair<string, string>> _baseRequestParameters;
        private Inspectors _inspectors;
        private ObdaDorToolbar _obdaDorToolbar;

        public event EventHandler ConnectedChanged;

        public IRibbonUI RibbonUi { get; set; }
        public Settings Settings { get; private set; }
        public ICredentialCache CredentialCache { get; private set; }
        public IObdaDorProxy ObdaDorProxy { get; private set; }
        public ConnectionMonitor ConnectionMonitor { get; private set; }
        public PlugInUpdateViewModel PlugInUpdateViewModel { get; private set; }
        public Microsoft.Office.Tools.CustomTaskPane NotificationCenterTaskPane { get; private set; }
        public Dictionary<Inspector, InspectorWrapper> InspectorWrappers { get; private set; } = new Dictionary<Inspector, InspectorWrapper>();

        /// <summary>
        /// Meeting info is keyed by the ObjGenerator id of its appointment, as a string.
        /// </summary>
        public ObjectIDGenerator ObjGenerator { get; private set; } = new ObjectIDGenerator();
        public Dictionary<string, AddMeetingModel> ObdaDorMeetingInfo { get; private set; } = new Dictionary<string, AddMeetingModel>();
        public StartMeeting StartMeeting { get; private set; } = new StartMeeting();

        /// <summary>
        /// Set from the connection monitor's polling thread; only a change raises ConnectedChanged.
        /// </summary>
        public bool Connected
        {
            get { return _connected; }
            set
            {
                if (_connected != value)
                {
                    _connected = value;
                    ConnectedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public InspectorWrapper ActiveInspectorWrapper
        {
            get
            {
                var inspector = Application.ActiveInspector();
                return inspector != null && InspectorWrappers.ContainsKey(inspector) ? InspectorWrappers[inspector] : null;
            }
        }

        public MailItem CurrentMailItem
        {
            get
            {
                var inspector = Application.ActiveInspector();
                return inspector == null ? null : inspector.CurrentItem as MailItem;
            }
        }

        public MailItem CurrentInlineMailItem
        {
            get
            {
                var explorer = Application.ActiveExplorer();
                return explorer == null ? null : explorer.ActiveInlineResponse as MailItem;
            }
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            StartAddIn();
            StartWpf();
            ResetToolbarRibbon(Connected);
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            ConnectionMonitor.Stop();
        }

        /// <summary>
        /// The start without WPF: settings, logging, credentials, proxies, the connection monitor,
        /// the update check, the tracker, the inspector and send hooks and the Outlook 2007 menu.
        /// </summary>
        public void StartAddIn()
        {
            var userSettings = Properties.Settings.Default;
            if (userSettings.DeviceId == Guid.Empty)
            {
                userSettings.DeviceId = Guid.NewGuid();
                userSettings.Save();
            }
            Settings = Settings.LoadSettings(userSettings);
            ConfigureLogger(Settings);

            _baseRequestParameters = BaseRequestParameters.GetBaseRequestParameters(Settings);
            CredentialCache = new CredentialCache(Settings.ObdaDorApiEndpoint,
                new AuthObdaDorProxy(Settings.ObdaDorApiEndpoint, _baseRequestParameters),
                new CredentialManager(Settings.UserSettings));
            ObdaDorProxy = new ObdaDorProxy(CredentialCache, _baseRequestParameters);

            ConnectionMonitor = new ConnectionMonitor(ObdaDorProxy);
            ConnectionMonitor.ConnectionChanged += ConnectionMonitor_ConnectionChanged;
            ConnectionMonitor.Start();

            // DispatcherTimer is WindowsBase, not WPF: the checks tick on this thread's dispatcher.
            PlugInUpdateViewModel = new PlugInUpdateViewModel();

            SnowPlowTracker.SetUserId(CredentialCache.GetUserVid());
            SnowPlowTracker.TrackUserEnvironment(Environment.OSVersion.VersionString, Application.Version,
                FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);

            // The collection is kept in a field so its event stays hooked.
            _inspectors = Application.Inspectors;
            _inspectors.NewInspector += Inspectors_NewInspector;
            Application.ItemSend += Application_ItemSend;

            if (Application.GetOutlookVersion() == OutlookVersion.Outlook2007)
            {
                _obdaDorToolbar = new ObdaDorToolbar();
                _obdaDorToolbar.SetupToolbar();
            }
            Logger.Info("ObdaDor add-in started");
        }

        /// <summary>
        /// Outlook runs no WPF application of its own; the code's Application.Current.Dispatcher
        /// calls need one on this thread.
        /// </summary>
        public void StartWpf()
        {
            if (System.Windows.Application.Current == null)
            {
                new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown };
            }
        }

        private static void ConfigureLogger(Settings settings)
        {
            bool isLogEnabled;
            bool logToConsoleOnly;
            Logger.MessageType logLevel;
            bool.TryParse(settings.IsLogEnabled, out isLogEnabled);
            bool.TryParse(settings.LogToConsoleOnly, out logToConsoleOnly);
            if (!Enum.TryParse(settings.LogLevel, true, out logLevel))
            {
                logLevel = Logger.MessageType.Error;
            }
            Logger.Configure(isLogEnabled, logToConsoleOnly, settings.LogPath, logLevel);
        }

        /// <summary>
        /// Raised on the monitor's polling thread.
        /// </summary>
        private void ConnectionMonitor_ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            Connected = e.Connected;
            ResetToolbarRibbon(e.Connected);
            if (NotificationCenterTaskPane != null)
            {
                ReloadNotifications();
            }
        }

        /// <summary>
        /// Outlook 2007 has the command-bar menu; later versions re-query the whole ribbon.
        /// </summary>
        public void ResetToolbarRibbon(bool connected)
        {
            if (Application.GetOutlookVersion() == OutlookVersion.Outlook2007)
            {
                if (_obdaDorToolbar != null)
                {
                    _obdaDorToolbar.Enable(connected);
                }
            }
            else if (RibbonUi != null)
            {
                RibbonUi.Invalidate();
            }
        }

        /// <summary>
        /// Shows the sign-in window when not connected; false means the user did not sign in.
        /// </summary>
        public bool LoginIfNotConnected()
        {
            if (!Connected)
            {
                ShowLoginUi();
            }
            return Connected;
        }

        /// <summary>
        /// Signed in means the window stored a new token: the service answered, so the add-in
        /// counts as connected at once (the monitor only reports changes of its own state).
        /// </summary>
        public bool ShowLoginUi()
        {
            var authToken = CredentialCache.GetAuthToken();
            ShowLoginWindow();
            var signedIn = IsSingleSignOnConnected() && CredentialCache.GetAuthToken() != authToken;
            if (signedIn)
            {
                Connected = true;
                ResetToolbarRibbon(true);
            }
            return signedIn;
        }

        private void ShowLoginWindow()
        {
            new Views.WebBrowserWindow().ShowDialog();
        }

        public bool IsSingleSignOnConnected()
        {
            return CredentialCache != null && !string.IsNullOrEmpty(CredentialCache.GetAuthToken());
        }

        public void ShowUserSettings()
        {
            new Views.UserSettings().ShowDialog();
        }

        public void ShowOnboardingDialog()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() => new Onboarding.OnboardingDialog().ShowDialog());
        }

        public bool IsUpdateAvailable()
        {
            return PlugInUpdateViewModel != null && PlugInUpdateViewModel.IsUpdateAvailable;
        }

        public bool AreThereUnreadNotifications()
        {
            return NotificationCenterTaskPane != null && AreThereUnreadNotificationsInPane();
        }

        private bool AreThereUnreadNotificationsInPane()
        {
            return GetNotificationControl().AreThereUnreadNotifications();
        }

        private void ReloadNotifications()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() => GetNotificationControl().ClearAndReloadNotifications());
        }

        private Views.NotificationCenterUserControl GetNotificationControl()
        {
            return ((ObdaDor.Outlookaddin.NotificationCenterUserControl)NotificationCenterTaskPane.Control).notificationCenterUserControl1;
        }

        /// <summary>
        /// The notification pane belongs to the main window, docked right; callers show it.
        /// </summary>
        public void CreateNotificationControl()
        {
            NotificationCenterTaskPane = CustomTaskPanes.Add(new ObdaDor.Outlookaddin.NotificationCenterUserControl(), "ObdaDor Notifications", Application.ActiveExplorer());
            NotificationCenterTaskPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            NotificationCenterTaskPane.Width = UiUtilities.ScaleByDpi(Constants.NotificationMinWidth);
            NotificationCenterTaskPane.VisibleChanged += NotificationCenterTaskPane_VisibleChanged;
        }

        private void NotificationCenterTaskPane_VisibleChanged(object sender, EventArgs e)
        {
            if (RibbonUi != null)
            {
                RibbonUi.InvalidateControl("notifications");
            }
        }

        /// <summary>
        /// Gives each inspector one wrapper; a mail flagged from the main window or an inline reply
        /// opens its pane once, and an appointment is checked for an ObdaDor meeting.
        /// </summary>
        public void Inspectors_NewInspector(Inspector inspector)
        {
            if (!InspectorWrappers.ContainsKey(inspector))
            {
                InspectorWrappers.Add(inspector, new InspectorWrapper(inspector));
            }
            var inspectorWrapper = InspectorWrappers[inspector];

            var mailItem = inspector.CurrentItem as MailItem;
            if (mailItem != null)
            {
                // Each flag is cleared before its pane opens, so the pane opens only once.
                if (mailItem.DidInitiateCreateLink())
                {
                    mailItem.InitiatedCreateLink(false);
                    inspectorWrapper.CreateCreateLinkTaskPane();
                }
                else if (mailItem.DidInitiateAddTemplate())
                {
                    mailItem.InitiatedAddTemplate(false);
                    inspectorWrapper.CreateAddTemplateTaskPane();
                }
                else if (mailItem.DidInitiateSelectCompany())
                {
                    mailItem.InitiatedSelectCompany(false);
                    inspectorWrapper.CreateSelectCompanyTaskPane();
                }
                return;
            }

            var appointmentItem = inspector.CurrentItem as AppointmentItem;
            if (appointmentItem != null)
            {
                StartMeeting.DetectObdaDorMeeting(appointmentItem);
            }
        }

        private void Application_ItemSend(object Item, ref bool Cancel)
        {
            var mailItem = Item as MailItem;
            if (mailItem != null)
            {
                SendMail(mailItem, ref Cancel);
                return;
            }

            // A meeting request carries the appointment its ObdaDor info is stored under.
            var appointmentItem = Item as AppointmentItem;
            var meetingItem = Item as MeetingItem;
            if (appointmentItem == null && meetingItem != null)
            {
                appointmentItem = meetingItem.GetAssociatedAppointment(false);
            }
            if (appointmentItem != null)
            {
                SendMeeting(appointmentItem, ref Cancel);
            }
        }

        /// <summary>
        /// A mail going through ObdaDor is sent with the body the service returns; an empty body
        /// cancels the send. Offline, the user chooses to send it as it is or not at all.
        /// </summary>
        private void SendMail(MailItem mailItem, ref bool Cancel)
        {
            mailItem.PreventTnefForcedByObdaDorUserProperties();
            if (!mailItem.ShouldSendToObdaDor())
            {
                return;
            }
            if (!Connected)
            {
                Cancel = !AskSendOffline();
                return;
            }

            var requestParameters = GetRecordEmailParameters(mailItem);
            var mailBody = RecordEmailSend(mailItem.HTMLBody, requestParameters);
            if (string.IsNullOrEmpty(mailBody))
            {
                Cancel = true;
                return;
            }
            mailItem.HTMLBody = mailBody;
        }

        /// <summary>
        /// The record_email_sent request: the base parameters, the mail's subject, body, links,
        /// template options and flags, then its company and recipients.
        /// </summary>
        public List<KeyValuePair<string, string>> GetRecordEmailParameters(MailItem mailItem)
        {
            var email = ObdaDorEmail.Build(mailItem);
            var requestParameters = new List<KeyValuePair<string, string>>(_baseRequestParameters);
            requestParameters.Add(new KeyValuePair<string, string>("subject", email.Subject ?? string.Empty));
            requestParameters.Add(new KeyValuePair<string, string>("body", email.Body ?? string.Empty));
            foreach (var pitchId in email.PitchIds)
            {
                requestParameters.Add(new KeyValuePair<string, string>("preview_links[]", pitchId));
            }
            if (email.TemplateAdvancedOptions != null)
            {
                requestParameters.Add(new KeyValuePair<string, string>("template_options", JsonConvert.SerializeObject(email.TemplateAdvancedOptions)));
            }
            requestParameters.Add(new KeyValuePair<string, string>("track", email.Track.ToString().ToLower()));
            requestParameters.Add(new KeyValuePair<string, string>("log_to_crm", email.LogToCrm.ToString().ToLower()));
            if (!string.IsNullOrEmpty(email.CompanyInfo))
            {
                requestParameters.Add(new KeyValuePair<string, string>("company_info", email.CompanyInfo));
            }
            ObdaDorProxyHelper.AddCustomerData(mailItem, ref requestParameters);
            return requestParameters;
        }

        /// <summary>
        /// SendMailProxy holds the spinner window (WPF), so it is named only here.
        /// </summary>
        private string RecordEmailSend(string htmlBody, List<KeyValuePair<string, string>> requestParameters)
        {
            return new SendMailProxy(CredentialCache, _baseRequestParameters).RecordEmailSend(htmlBody, requestParameters);
        }

        private static bool AskSendOffline()
        {
            return System.Windows.Forms.MessageBox.Show(Constants.OFFLINE_SEND + "\n\nDo you want to send the message without ObdaDor?", "ObdaDor",
                System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes;
        }

        /// <summary>
        /// Only an appointment with ObdaDor meeting info goes to the service.
        /// </summary>
        private void SendMeeting(AppointmentItem appointmentItem, ref bool Cancel)
        {
            bool addedNow;
            var id = ObjGenerator.GetId(appointmentItem, out addedNow).ToString();
            if (ObdaDorMeetingInfo.ContainsKey(id))
            {
                Cancel = !SendMeetingInvite(appointmentItem, ObdaDorMeetingInfo[id]);
            }
        }

        /// <summary>
        /// AddMeetingModel holds the add-customer window (WPF), so it is used only here. A meeting
        /// over six hours or a cancelled customer dialog stops the send (false).
        /// </summary>
        private bool SendMeetingInvite(AppointmentItem appointmentItem, AddMeetingModel meetingModel)
        {
            var appointmentTime = new AppointmentTime(appointmentItem);
            if (appointmentTime.IsExceededMeetingLimit)
            {
                return false;
            }
            var companyName = meetingModel.GetCompanyName();
            if (meetingModel.IsMeetingCanceled)
            {
                return false;
            }

            var inviteUsersInfo = new InviteUsersInfo
            {
                title = appointmentItem.Subject,
                description = appointmentItem.Body,
                timezoneId = appointmentTime.UserTimezoneId,
                startTime = appointmentTime.StartTime,
                endTime = appointmentTime.EndTime,
                companyName = companyName,
                companyID = meetingModel.GetCompanyId(),
                isInternal = meetingModel.IsMarkedAsInternal(),
                accessCode = meetingModel.InviteVid
            };
            foreach (Microsoft.Office.Interop.Outlook.Recipient recipient in appointmentItem.Recipients)
            {
                var exchangeUser = recipient.AddressEntry.GetExchangeUser();
                inviteUsersInfo.attendees.Add(new Attendees
                {
                    email = exchangeUser != null ? exchangeUser.PrimarySmtpAddress : recipient.Address,
                    fullName = recipient.Name
                });
            }
            ObdaDorProxy.SendMeetingInvite(inviteUsersInfo);
            return true;
        }

        #region VSTO generated code

        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new Ribbon.ObdaDorRibbon();
        }

        #endregion
    }
}
