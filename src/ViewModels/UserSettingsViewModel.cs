/*
 * Backs the user settings window: it loads tracking, CRM logging, TNEF and advanced link options
 * from the settings object, lets the user sign in or out through single sign-on, and writes the
 * options back only when settings are accepted. Connection state is read live from the add-in, and
 * a ConnectedChanged handler keeps the window and advanced options in step with it. The update
 * flag and installer address are copied once, at construction, from the add-in's update view
 * model. IsReconnecting starts true when single sign-on credentials exist but the add-in is not
 * connected. It is cleared again once a connection is made or the user signs out.
 */
using System;
using System.Windows.Input;
using ObdaDor.Outlookaddin;
using ObdaDor.OutlookAddin.Controls;
using ObdaDor.OutlookAddin.Properties;
using ObdaDor.OutlookAddin.Proxy;
using ObdaDor.OutlookAddin.Util;

namespace ObdaDor.OutlookAddin.ViewModels
{
    public class UserSettingsViewModel : BaseViewModel
    {
        public UserSettingsViewModel(Action closeWindow, ICredentialCache credentialCache, Properties.Settings userSettings)
        {
            _email = "";
            IsSingleSignOnConnected = false;
            CloseAction = closeWindow;
            _credentialCache = credentialCache;
            _userSettings = userSettings;
            // Setting this to true also pulls the stored email from the add-in's credential cache
            // into UserEmail.
            IsSingleSignOnConnected = Globals.ThisAddIn.IsSingleSignOnConnected();
            // Must exist before LoadCurrentSettings, which calls SetToDefaults on it.
            AdvancedOptionsViewModel = new AdvancedSettingsControlViewModel
            {
                IsConnected = IsConnected
            };

            LoadCurrentSettings();

            // listen to connected property change from AddIn
            // in case user first time tries to login and closes the
            // login window. Update view model so user knows that she has to login.
            Globals.ThisAddIn.ConnectedChanged += delegate
            {
                // IsConnected has no backing field, so the change has to be announced here for
                // bindings to reread it.
                OnPropertyChanged("IsConnected");
                StopReconnection(IsConnected);
                AdvancedOptionsViewModel.IsConnected = IsConnected;
            };

            // A snapshot: an update found after this window opens does not appear until a new view
            // model is built.
            if (Globals.ThisAddIn.PlugInUpdateViewModel.IsUpdateAvailable)
            {
                IsUpdateAvailable = true;
                NewInstallerUri = Globals.ThisAddIn.PlugInUpdateViewModel.UriToDownload;
            }
            else IsUpdateAvailable = false;  

            // For Integrated Single Sign On user must log out from browser, we don't have a way to
            // log user off from browser through addin. Set the isReconnecting flag prompt user
            // that they have to log off from browser through Settings.
            if (!IsConnected && IsSingleSignOnConnected)
            {
                // Signals that the user must sign out of the browser through Settings.
                IsReconnecting = true;
            }
        }

        /// <summary>
        /// Clears the reconnect prompt only when a connection is made while single sign-on is in
        /// use; a disconnect leaves it as is.
        /// </summary>
        private void StopReconnection(bool isConnected)
        {
            if (isConnected && IsSingleSignOnConnected)
            {
                IsReconnecting = false;
            }
        }

        private readonly ICredentialCache _credentialCache;
        private readonly Properties.Settings _userSettings;
        private bool _isReconnecting;
        private bool _isUpdateAvailable;
        private string _newInstallerUri;
        private bool _opensAndClicksTracked;
        private bool _logEmailToCrm;
        private bool _isSingleSignOnConnected;
        private bool _preventTnef;

        public bool IsReconnecting
        {
            get { return _isReconnecting; }
            set
            {
                this.TryRaisePropertyChanged("IsReconnecting", ref _isReconnecting, value);
                _isReconnecting = value;
            }
        }

        public bool IsConnected
        {
            // Always reflects the add-in's current state, so it cannot be set from here.
            get { return Globals.ThisAddIn.Connected; }
        }

        public bool IsUpdateAvailable
        {
            get { return _isUpdateAvailable; }
            set
            {
                this.TryRaisePropertyChanged("IsUpdateAvailable", ref _isUpdateAvailable, value);
                _isUpdateAvailable = value;
            }
        }

        public string NewInstallerUri
        {
            get { return _newInstallerUri; }
            set
            {
                this.TryRaisePropertyChanged("NewInstallerUri", ref _newInstallerUri, value);
                _newInstallerUri = value;
            }
        }

        public bool OpensAndClicksTracked
        {
            get { return _opensAndClicksTracked; }
            set
            {
                _opensAndClicksTracked = value;
                this.TryRaisePropertyChanged("OpensAndClicksTracked", ref _opensAndClicksTracked, value);
            }
        }

        public bool LogEmailToCrm
        {
            get { return _logEmailToCrm; }
            set
            {
                _logEmailToCrm = value;
                this.TryRaisePropertyChanged("LogEmailToCrm", ref _logEmailToCrm, value);
            }
        }

        public bool IsSingleSignOnConnected
        {
            get { return _isSingleSignOnConnected; }
            set
            {
                this.TryRaisePropertyChanged("IsSingleSignOnConnected", ref _isSingleSignOnConnected, value);
                _isSingleSignOnConnected = value;
                // If the add-in's credential cache is null, the email keeps its previous value.
                if (_isSingleSignOnConnected && Globals.ThisAddIn.CredentialCache != null)
                {
                    var credential = Globals.ThisAddIn.CredentialCache.GetCredentials();
                    UserEmail = credential.Email;
                }
            }
        }

        public bool PreventTnef
        {
            get { return _preventTnef; }
            set
            {
                _preventTnef = value;
                this.TryRaisePropertyChanged("PreventTnef", ref _preventTnef, value);
            }
        }

        private RelayCommand _singleSignOnCommand;
        private RelayCommand _singleSignOnLogOutCommand;
        private RelayCommand _acceptSettingsCommand;
        private string _email;

        public ICommand SingleSignOnCommand
        {
            get { return _singleSignOnCommand ?? (_singleSignOnCommand = new RelayCommand(SingleSignOn)); }
        }

        public ICommand SingleSignOnLogOutCommand
        {
            get { return _singleSignOnLogOutCommand ?? (_singleSignOnLogOutCommand = new RelayCommand(SingleSignOnLogOut)); }
        }

        private void SingleSignOnLogOut()
        {
            // Removes the stored SSO credentials, clears the local sign-on state and email, then
            // marks the add-in disconnected and resets the ribbon to its signed-out state.
            _credentialCache.DeleteSso();
            IsSingleSignOnConnected = false;
            IsReconnecting = false;
            UserEmail = "";
            Globals.ThisAddIn.Connected = false;
            Globals.ThisAddIn.ResetToolbarRibbon(false);
        }

        private void SingleSignOn()
        {
            // The login window's result becomes the sign-on state, which also fills UserEmail when
            // it is true; the reconnect prompt is cleared either way.
            IsSingleSignOnConnected = Globals.ThisAddIn.ShowLoginUi();            

            if (IsSingleSignOnConnected)
            {
                IsReconnecting = false;
            }
            else
            {
                IsReconnecting = false;
            }
        }

        public ICommand AcceptSettingsCommand
        {
            get { return _acceptSettingsCommand ?? (_acceptSettingsCommand = new RelayCommand(AcceptSettings)); }
        }

        public string UserEmail
        {
            get { return _email; }
            set { this.TryRaisePropertyChanged("UserEmail", ref _email, value);
            _email = value;
            }
        }

        private void AcceptSettings()
        {
            SaveSettings();
            // Settings are written before the window closes, so closing never discards accepted
            // changes.
            CloseAction();
        }

        private void LoadCurrentSettings()
        {
            // Values come straight from the settings object, so reopening the window shows what
            // was last saved rather than unsaved edits.
            var options = AdvancedOptions.From(_userSettings);
            OpensAndClicksTracked = _userSettings.Track;
            LogEmailToCrm = _userSettings.LogToCrm;
            PreventTnef = _userSettings.PreventTnef;

            AdvancedOptionsViewModel.SetToDefaults(options);
        }

        private void InvalidateRibbonElements()
        {
            // Invalidate controls if this is not Outlook 2007
            if (ApplicationExtension.GetOutlookVersion(Globals.ThisAddIn.Application) != OutlookVersion.Outlook2007)
            {
                Globals.ThisAddIn.RibbonUi.InvalidateControl("track");
                Globals.ThisAddIn.RibbonUi.InvalidateControl("crm");
            }
        }

        private void SaveSettings()
        {
            // LeadForm is null unless forwarding is selected and an option is chosen; otherwise it
            // takes that option's Id.
            _userSettings.LeadForm = AdvancedOptionsViewModel.IsForwardingSelected ? (AdvancedOptionsViewModel.SelectedForwardingOption != null ? AdvancedOptionsViewModel.SelectedForwardingOption.Id : null) : null;
            _userSettings.PreventForwards = AdvancedOptionsViewModel.IsDontAllowForwardsSelected;
            _userSettings.SendViewAlerts = AdvancedOptionsViewModel.IsSendAlertsSelected;
            _userSettings.PushViewAlerts = AdvancedOptionsViewModel.IsPushAlertsSelected;
            _userSettings.Track = OpensAndClicksTracked;
            _userSettings.LogToCrm = LogEmailToCrm;
            _userSettings.PreventTnef = PreventTnef;
            _userSettings.Feedback = AdvancedOptionsViewModel.IsAllowFeedbackSelected;
            // -1 marks no expiration; otherwise the option's Id is converted to a number, e.g. Id
            // "30" gives 30 days.
            _userSettings.ExpireInDays = AdvancedOptionsViewModel.IsExpirationSelected ? Convert.ToInt32(AdvancedOptionsViewModel.SelectedExpirationOption.Id) : -1;
            // No download option is stored unless downloading is selected.
            _userSettings.DownloadOption = AdvancedOptionsViewModel.IsDownloadSelected? AdvancedOptionsViewModel.SelectedDownloadOption.Id : null;
			_userSettings.DownloadOriginalFormat = AdvancedOptionsViewModel.DownloadOriginalFormat;
            // Everything is persisted in one Save, then the ribbon is refreshed from the new
            // values.
            _userSettings.Save();
            InvalidateRibbonElements();
        }

        private RelayCommand _cancelCommand;

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(CancelSettings)); }
        }

        private void CancelSettings()
        {
            // Closes without saving, so the stored settings keep their previous values.
            CloseAction();
        }

        /// <summary>
        /// Supplied by the window's owner at construction and called by both accept and cancel.
        /// </summary>
        public Action CloseAction { get; set; }

        public AdvancedSettingsControlViewModel AdvancedOptionsViewModel { get; private set; }
    }
}
