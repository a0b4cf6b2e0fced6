using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using ObdaDor.OutlookAddin.Properties;
using Newtonsoft.Json.Linq;

namespace ObdaDor.OutlookAddin.ViewModels
{
    /// <summary>
    /// Checks for add-in updates 15 seconds after startup and then every 24 hours; the result is
    /// read by the settings window.
    /// </summary>
    public class PlugInUpdateViewModel : BaseViewModel
    {
        public bool IsUpdateAvailable;
        public string UriToDownload;
        private DispatcherTimer _firstTimeLaunchTimer;

        public PlugInUpdateViewModel()
        {
            // Both timers are DispatcherTimers, so ticks and the async check start on the thread
            // that built this view model.
            var checkAvailableUpdatesTimer = new DispatcherTimer(); 
            checkAvailableUpdatesTimer.Tick += CheckAvailableUpdates;
            // check for updates once a day or so
            checkAvailableUpdatesTimer.Interval = new TimeSpan(24, 0, 0);
            checkAvailableUpdatesTimer.Start();

            // check for updates on startup initialization
            FirstTimeCheck();
        }

        /// <summary>
        /// The 15-second timer keeps ticking until a check stops it, and it is stopped only while
        /// the add-in is connected, so it retries every 15 seconds until then.
        /// </summary>
        public void FirstTimeCheck()
        {
            _firstTimeLaunchTimer = new DispatcherTimer();
            _firstTimeLaunchTimer.Tick += CheckAvailableUpdates;
            _firstTimeLaunchTimer.Interval = new TimeSpan(0, 0, 15);
            _firstTimeLaunchTimer.Start();
        }

        /// <summary>
        /// async void because it is fired from a timer tick; every exception must be caught here or
        /// it would escape onto the dispatcher.
        /// </summary>
        private async void CheckForUpdate()
        {
            var obdaDorProxy = Globals.ThisAddIn.ObdaDorProxy;
            try
            {
                Task<string> apiResponseTask = obdaDorProxy.CheckForPlugInUpdate();
                if (apiResponseTask != null)
                {
                    string apiResponse = await apiResponseTask;

                    // convert plugin version info into json and out put this to log
                    dynamic jsonResponse = JObject.Parse(apiResponse);
                    // Any entry in "errors" means no update: the first one is logged and the
                    // method returns at once.
                    foreach (dynamic error in jsonResponse.errors)
                    {
                        Util.Logger.Info(error.ToString());
                        SetUpdateAvailable(false);
                        StopFirstTimeLaunchTimer();
                        return;
                    }
                    
                    // An empty "result" returns without changing IsUpdateAvailable, so an earlier
                    // true stays set.
                    if (string.IsNullOrEmpty(jsonResponse.result.ToString())) return;

                    UriToDownload = jsonResponse.result.ToString();
                    SetUpdateAvailable(true);
                }
                else
                {
                    SetUpdateAvailable(false);
                }
            }
            catch (Exception ex)
            {
                // so if an error occured and we don't know what the current version is then there's no update available?
                SetUpdateAvailable(false);
                Util.Logger.Debug(ex.ToString());
            }
            finally
            {
                // regardless of results stop timer       
                StopFirstTimeLaunchTimer();
            }
        }

        private void StopFirstTimeLaunchTimer()
        {
            // don't do this if it's not been created or if the addIn is not connected
            if (_firstTimeLaunchTimer != null && Globals.ThisAddIn.Connected)
            {
                _firstTimeLaunchTimer.Stop();
            }
        }
        
        /// <summary>
        /// A "no update" result reloads the settings, clears IsSettingsClicked and saves, only
        /// while connected; the ribbon's "userSettings" control is refreshed in every case.
        /// </summary>
        private void SetUpdateAvailable(bool isAvailable)
        {
            IsUpdateAvailable = isAvailable;

            // if there are no updates available reset flag
            if (!isAvailable && Globals.ThisAddIn.Connected)
            {
                Globals.ThisAddIn.Settings.UserSettings.Reload();
                Globals.ThisAddIn.Settings.UserSettings.IsSettingsClicked = false;
                Globals.ThisAddIn.Settings.UserSettings.Save();
            }

            if (Globals.ThisAddIn.RibbonUi != null) Globals.ThisAddIn.RibbonUi.InvalidateControl("userSettings");
        }

        private void CheckAvailableUpdates(object sender, EventArgs e)
        {
            CheckForUpdate();
        }
    }
}
