/*
 * View model for an advanced sharing options panel, holding each option's on/off flag together
 * with its chosen value from a list. The download and expiration lists are filled from
 * AdvancedOptionValues when the view model is built. The forwarding list starts empty and is
 * loaded from the proxy in the background the first time forwarding is switched on, then copied
 * into the bound collection on the UI thread. SetToDefaults copies a saved AdvancedOptions into
 * these properties and picks list entries by matching Id.
 */
using ObdaDor.OutlookAddin.Proxy;
using ObdaDor.OutlookAddin.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace ObdaDor.OutlookAddin.Controls
{
    public class AdvancedSettingsControlViewModel : BaseViewModel
    {
        public AdvancedSettingsControlViewModel()
        {
            // The defaults set below are AdvancedOptionValues entries, so they should be instances
            // that are in these lists for a bound selector to show them as chosen.
            DownloadOptions = new ObservableCollection<NameValuePair>(AdvancedOptionValues.DownloadOptionValues);
            ExpirationOptions = new ObservableCollection<NameValuePair>(AdvancedOptionValues.ExpirationOptionValues);
            // Left empty on purpose: IsForwardingSelected treats an empty list as not yet loaded
            // and starts PopulateForwardingOptions.
            ForwardingOptions = new ObservableCollection<NameValuePair>();
            SelectedDownloadOption = AdvancedOptionValues.DefaultDownloadOption;
            SelectedExpirationOption = AdvancedOptionValues.DefaultExpirationOption;
        }

        public ObservableCollection<NameValuePair> ForwardingOptions { get; set; }
        public ObservableCollection<NameValuePair> DownloadOptions { get; set; }
        public ObservableCollection<NameValuePair> ExpirationOptions { get; set; }
        /// <summary>
        /// A plain auto-property, so unlike the options below it raises no change notification when
        /// set.
        /// </summary>
        public string InviteVID { get; set; }

        private bool _isSendAlertsSelected;
        public bool IsSendAlertsSelected
        {
            get { return _isSendAlertsSelected; }
            set { TryRaisePropertyChanged(nameof(IsSendAlertsSelected), ref _isSendAlertsSelected, value); }
        }

        private bool _isPushAlertsSelected;
        public bool IsPushAlertsSelected
        {
            get { return _isPushAlertsSelected; }
            set { TryRaisePropertyChanged(nameof(IsPushAlertsSelected), ref _isPushAlertsSelected, value); }
        }

        private bool _isForwardingSelected;
        public bool IsForwardingSelected
        {
            get { return _isForwardingSelected; }
            // Loading happens before the flag is stored and announced. Setting false leaves the
            // loaded list and selection as they are.
            set
            {
                if (value)
                {
                    // The Count check makes loading happen once: a later true finds the list
                    // filled and skips the proxy call. If an earlier load returned nothing or
                    // failed, the list is still empty and the next true tries again.
                    if (ForwardingOptions == null || ForwardingOptions.Count == 0)
                    {
                        PopulateForwardingOptions();
                    }
                }
              
                TryRaisePropertyChanged(nameof(IsForwardingSelected), ref _isForwardingSelected, value);
            }
        }

        private bool _isConnected;
        public bool IsConnected
        {
            get { return _isConnected; }
            set { TryRaisePropertyChanged(nameof(IsConnected),ref _isConnected, value); }
        }

        private NameValuePair _selectedForwardingOption;
        public NameValuePair SelectedForwardingOption
        {
            get { return _selectedForwardingOption; }
            set { TryRaisePropertyChanged(nameof(SelectedForwardingOption), ref _selectedForwardingOption, value); }
        }

        private bool _isDownloadSelected;
        public bool IsDownloadSelected
        {
            get { return _isDownloadSelected; }
            set { TryRaisePropertyChanged(nameof(IsDownloadSelected), ref _isDownloadSelected, value); }
        }

        private NameValuePair _selectedDownloadOption;
        public NameValuePair SelectedDownloadOption
        {
            get { return _selectedDownloadOption; }
            set { TryRaisePropertyChanged(nameof(SelectedDownloadOption), ref _selectedDownloadOption, value); }
        }

        private bool _downloadOriginalFormat;
        public bool DownloadOriginalFormat
        {
            get { return _downloadOriginalFormat; }
            set { TryRaisePropertyChanged(nameof(DownloadOriginalFormat), ref _downloadOriginalFormat, value); }
        }

        private bool _isExpirationSelected;
        public bool IsExpirationSelected
        {
            get { return _isExpirationSelected; }
            set { TryRaisePropertyChanged(nameof(IsExpirationSelected), ref _isExpirationSelected, value); }
        }

        private NameValuePair _selectedExpirationOption;
        public NameValuePair SelectedExpirationOption
        {
            get { return _selectedExpirationOption; }
            set { TryRaisePropertyChanged(nameof(SelectedExpirationOption), ref _selectedExpirationOption, value); }
        }

        private bool _isAllowFeedbackSelected;
        public bool IsAllowFeedbackSelected
        {
            get { return _isAllowFeedbackSelected; }
            set { TryRaisePropertyChanged(nameof(IsAllowFeedbackSelected), ref _isAllowFeedbackSelected, value); }
        }

        private bool _isDontAllowForwardsSelected;
        public bool IsDontAllowForwardsSelected
        {
            get { return _isDontAllowForwardsSelected; }
            set { TryRaisePropertyChanged(nameof(IsDontAllowForwardsSelected), ref _isDontAllowForwardsSelected, value); }
        }

        /// <summary>
        /// Id of the forwarding option to select once the list arrives. SetToDefaults sets it, and
        /// the load continuation reads it when it runs rather than when the load starts.
        /// </summary>
        private string _initialForwardingOptionId;
        private void PopulateForwardingOptions()
        {
            // With an expired token no call is made and the list stays empty, so the next
            // IsForwardingSelected = true will try again.
            if (Globals.ThisAddIn.CredentialCache.AuthTokenExpired)
            {
                return;
            }

            var proxy = Globals.ThisAddIn.ObdaDorProxy;

            Task<IEnumerable<NameValuePair>> forwardingOptionsTask = proxy.GetLeadFormOptionsAsync();
            forwardingOptionsTask.ContinueWith(forwardingOptions =>
                {
                    // When UIErrorHandler.HandledError reports an error for this task, the
                    // continuation stops before reading Result, leaving the collection untouched.
                    if (UIErrorHandler.HandledError(forwardingOptions, Constants.ERROR_QUERY_LEADFORM))
                    {
                        return;
                    }

                    IEnumerable<NameValuePair> forwardingOptionsResult = forwardingOptions.Result;

                    // The continuation may run off the UI thread, and the bound
                    // ObservableCollection and selection must be changed on it. Invoke blocks
                    // until the UI thread has applied the update.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ForwardingOptions.Clear();
                        foreach (var option in forwardingOptionsResult)
                        {
                            ForwardingOptions.Add(option);
                        }

                        // With no stored Id the first option is chosen, and null if the list is
                        // empty. With a stored Id that matches nothing, the selection becomes
                        // null.
                        SelectedForwardingOption = string.IsNullOrWhiteSpace(_initialForwardingOptionId)
                            ? forwardingOptionsResult.FirstOrDefault()
                            : forwardingOptionsResult.Where(x => x.Id == _initialForwardingOptionId).FirstOrDefault();
                    });
                }
            );
        }

        public void SetToDefaults(AdvancedOptions advancedOptions)
        {
            // A null argument changes nothing. An option that is missing leaves its flag and
            // selection unchanged rather than clearing them; only the nullable bools fall back to
            // false.
            if (advancedOptions != null)
            {
                IsDontAllowForwardsSelected = advancedOptions.DontAllowForwards ?? false;
                IsAllowFeedbackSelected = advancedOptions.LetViewersGiveFeedbackOnSlides ?? false;
                IsSendAlertsSelected = advancedOptions.SendViewAlerts ?? false;
                IsPushAlertsSelected = advancedOptions.PushViewAlerts ?? false;
                DownloadOriginalFormat = advancedOptions.DownloadOriginalFormat ?? false;
                if (advancedOptions.LinkShouldAutomaticallyExpire != null)
                {
                    IsExpirationSelected = true;
                    // Matching goes through ToString, so a stored value of 30 picks the option
                    // whose Id is "30". If no Id matches, the selection becomes null while the
                    // flag stays true.
                    SelectedExpirationOption =
                        ExpirationOptions.Where(
                            x => x.Id == advancedOptions.LinkShouldAutomaticallyExpire.Value.ToString())
                            .FirstOrDefault();
                }

                if (!string.IsNullOrWhiteSpace(advancedOptions.IncludeDownloadOption))
                {
                    IsDownloadSelected = true;
                    SelectedDownloadOption =
                        DownloadOptions.Where(x => x.Id == advancedOptions.IncludeDownloadOption).FirstOrDefault();
                }

                if (!string.IsNullOrWhiteSpace(advancedOptions.RequireContactInfoWhenForwarding))
                {
                    // Setting this true may start the background load first. The Id stored on the
                    // next line is then read when that load finishes, so the saved option gets
                    // selected even though the list is still empty here.
                    IsForwardingSelected = true;
                    _initialForwardingOptionId = advancedOptions.RequireContactInfoWhenForwarding;
                    // If the forwarding list is already loaded, this selects the entry now. If it
                    // is still empty, this gives null until the load continuation sets the
                    // selection.
                    SelectedForwardingOption =
                        ForwardingOptions.Where(x => x.Id == _initialForwardingOptionId)
                            .FirstOrDefault();
                }
            }
        }
    }
}
