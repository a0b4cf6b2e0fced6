/*
 * Tracks whether the add-in can reach its service by polling on a background task, and raises
 * ConnectionChanged only when that state flips. Start first checks the cached user vid: if it is
 * missing, it deletes the SSO data; otherwise it may queue the onboarding dialog to appear once
 * connected. A poll counts as connected only if the proxy ping succeeds within four seconds and
 * the cached auth token is present and unexpired. Stop cancels the running loop, which exits after
 * its current sleep.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using ObdaDor.OutlookAddin.Onboarding;
using ObdaDor.OutlookAddin.Proxy;
using ObdaDor.OutlookAddin.Util;

namespace ObdaDor.OutlookAddin
{
    public class ConnectionMonitor
    {
        /// <summary>
        /// Polls less often while disconnected (15 s) than while connected (8 s). GetPollTime picks
        /// between them from the state the poll just set.
        /// </summary>
        private const int PollTimeMsDisconnected = 15000;
        private const int PollTimeMsConnected = 8000;
        private readonly IObdaDorProxy _proxy;
        private bool _connected;
        private bool _started;
        private CancellationTokenSource _stop = new CancellationTokenSource();

        public ConnectionMonitor(IObdaDorProxy proxy)
        {
            _proxy = proxy;
        }

        /// <summary>
        /// This setter is the only place that raises ConnectionChanged, and it does so only on a
        /// real transition, so repeated polls with the same result stay silent. It runs on the
        /// polling task, so handlers are not called on the thread that called Start.
        /// </summary>
        private bool Connected
        {
            get
            {
                return _connected;
            }
            set
            {
                if (_connected != value)
                {
                    _connected = value;
                    OnConnectionChanged(new ConnectionChangedEventArgs(_connected));
                }
            }
        }
         
        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

        public void Start()
        {
            if (!_started)
            {
                _started = true;
                // Each loop has its own stop signal, so a loop still sleeping after a Stop cannot
                // outlive it or undo a later one.
                _stop = new CancellationTokenSource();
                var stop = _stop.Token;

                LogOutIfNoVid();

                Task.Factory.StartNew(() => PollForConnectionChanges(stop));
            }
        }
        
        /// <summary>
        /// Cancelling does not interrupt Thread.Sleep, so the old loop can keep running for up to
        /// one poll interval before it sees the token.
        /// </summary>
        public void Stop()
        {
            Logger.Info("Stops plug-in connection");
            _stop.Cancel();
            _started = false;
        }

        private void PollForConnectionChanges(CancellationToken stop)
        {
            Logger.Debug("Poll For Connection Changes");
            //Give a delay for the application to start up. Otherwise calls can fail.
            Thread.Sleep(1000);
            while (!stop.IsCancellationRequested)
            {
                if (Ping())
                {
                    string token = Globals.ThisAddIn.CredentialCache.GetAuthToken();
                    // A successful ping alone is not enough: a blank or expired token also counts
                    // as disconnected.
                    if (String.IsNullOrWhiteSpace(token) || Globals.ThisAddIn.CredentialCache.AuthTokenExpired)
                    {
                        Connected = false;
                        Logger.Warning("Auth token null or empty. Set Connected to false.");
                    }
                    else
                    {
                        if (!Connected)
                        {
                            Logger.Debug("Successful first ping or restored connection. Set Connected to true.");
                        }
                        Connected = true;
                    }
                   
                    }
                    else //ping failed.
                    {
                        Connected = false;
                    Logger.Warning("Ping failed. Set Connected to false");
                    }
                    //rest for the poll time.
                    Thread.Sleep(GetPollTime());
            }
        }
        
        private int GetPollTime()
        {
            if (!Connected)
                return PollTimeMsDisconnected;

            return PollTimeMsConnected;
        }

        private void LogOutIfNoVid()
        {
            if (string.IsNullOrEmpty(Globals.ThisAddIn.CredentialCache.GetUserVid()))
            {
                Globals.ThisAddIn.CredentialCache.DeleteSso();
                Logger.Info("No Vid, user should re-login to get userVid");
            }
            else  
            {
                if (OnboardingHelper.ShouldShowOnboardingDlg(Globals.ThisAddIn.CredentialCache.Email))
                {
                    var showOnboardingDlgTask = new Task(ShowWhatsNewDialog);
                    Logger.Info("Starts new plug-in connection");
                    showOnboardingDlgTask.Start();
                }
            }
        }

        /// <summary>
        /// Runs on its own task because SpinUntil blocks, with no timeout, until a poll reports a
        /// connection. The dialog is then shown and HideOnboardingDlg is called with the same
        /// email.
        /// </summary>
        private void ShowWhatsNewDialog()
        {
            Logger.Info("Try ShowWhatsNewDialog");
            SpinWait.SpinUntil(IsConnected);
            Globals.ThisAddIn.ShowOnboardingDialog();      
            OnboardingHelper.HideOnboardingDlg(Globals.ThisAddIn.CredentialCache.Email);
        }

        private bool Ping()
        {
            try
            {
                using var source = new CancellationTokenSource();
                var cancelToken = source.Token;
                Logger.Debug("Try to ping");
                // The token reaches only Task.Run, so cancelling it on timeout does not abort a
                // PingAsync that is already running. The call is simply abandoned and false is
                // returned.
                Task<bool> task = Task.Run(() => _proxy.PingAsync(), cancelToken);
                if (task.Wait(TimeSpan.FromSeconds(4)))
                {
                    return task.Result;
                }
                source.Cancel();
                return false;
            }
            catch (Exception ex)
            {
                // A faulted ping surfaces from Wait as an exception. It is logged with the top
                // frame's method and line, and the method then falls through to return false.
                var st = new StackTrace(ex, true);
                var frame = st.GetFrame(0);
                Logger.Debug("Exception in: " + frame.GetMethod() + " " + frame.GetFileLineNumber());
                Logger.Error(ex.Source);
                Logger.Error(ex);
            }
            Logger.Debug("Ping lost.");
            return false;
        }
        
        protected virtual void OnConnectionChanged(ConnectionChangedEventArgs e)
        {
            Logger.Debug("Connection Changed, status is: " + e.Connected);
            // Copying the delegate first means a subscriber removed on another thread between the
            // null check and the call cannot cause a null dereference.
            var handler = ConnectionChanged;
            if (handler != null)
                handler(this, e);
        }

        private bool IsConnected()
        {
            return Connected;
        }
    }

    public class ConnectionChangedEventArgs : EventArgs
    {
        public ConnectionChangedEventArgs(bool connected)
        {
            Connected = connected;
        }

        /// <summary>
        /// Set only in the constructor, so each instance is a fixed snapshot of the state at the
        /// moment it changed.
        /// </summary>
        public bool Connected { get; private set; }
    }
}
