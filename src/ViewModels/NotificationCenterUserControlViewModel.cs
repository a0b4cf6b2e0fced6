/*
 * Keeps the notification center's list in step with the server. A 30-second timer polls the unread
 * count, invalidates a ribbon control when the count changes and, while Visible, fetches page 0. A
 * one-minute timer refreshes each item's age text. Older pages load on demand through a
 * BackgroundWorker that tracks the last page index and whether the last page was full. Proxy
 * results are marshalled to the WPF dispatcher before AddNotifications runs, and this class reads
 * or changes the list under one lock.
 */
using ObdaDor.Outlookaddin;
using ObdaDor.OutlookAddin.Entities.Proto;
using ObdaDor.OutlookAddin.Proxy;
using ObdaDor.OutlookAddin.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace ObdaDor.OutlookAddin.ViewModels
{
    public class NotificationCenterUserControlViewModel : BaseViewModel
    {
        private readonly BackgroundWorker _getNextPageBackgroundWorker = new BackgroundWorker();

        /// <summary>
        /// Zero-based index of the last page loaded. Page 0 comes from GetNewNotifications, so the
        /// first next-page load asks for page 1.
        /// </summary>
        private int _lastPage = 0;
        private int _lastUnreadNotificationCount = 0;
        /// <summary>
        /// Becomes false once a page returns fewer items than the page size, which stops
        /// GetNextPageNotifications from starting the worker. ClearNotificationList resets it.
        /// </summary>
        private bool _moreRecords = true;
        private RelayCommand<object> _markAllCommand;

        private NotificationViewModel _selectedNotification;
        protected ObservableCollection<NotificationViewModel> _notificationsList = new ObservableCollection<NotificationViewModel>();

        public NotificationCenterUserControlViewModel()
        {
            var checkNewNotificationsTimer = new DispatcherTimer();
            checkNewNotificationsTimer.Tick += CheckUnreadNotifications;
            checkNewNotificationsTimer.Interval = new TimeSpan(0, 0, 30);
            checkNewNotificationsTimer.Start();

            var updateTimeStampsTimer = new DispatcherTimer();
            updateTimeStampsTimer.Tick += RefreshTimeStamp;
            updateTimeStampsTimer.Interval = new TimeSpan(0, 1, 0);
            updateTimeStampsTimer.Start();

            _getNextPageBackgroundWorker.WorkerSupportsCancellation = true;
            _getNextPageBackgroundWorker.DoWork += _getNextPageBackgroundWorker_DoWork;
            _getNextPageBackgroundWorker.RunWorkerCompleted += _getNextPageBackgroundWorker_RunWorkerCompleted;
        }

        public bool Visible { get; set; }

        /// <summary>
        /// Static, so every instance of this view model and its subclasses shares one lock.
        /// </summary>
        private static readonly object _notificationLock = new object();

        public ObservableCollection<NotificationViewModel> NotificationsList { get { return _notificationsList; } }

        public NotificationViewModel SelectedNotification
        {
            get { return _selectedNotification; }
            set
            {
                // Selecting an item marks it viewed; a null selection changes nothing else.
                if (TryRaisePropertyChanged("SelectedNotification", ref _selectedNotification, value) && _selectedNotification != null)
                {
                    _selectedNotification.Viewed = true;
                }
            }
        }

        public ICommand MarkAllCommand { get { return _markAllCommand ?? (_markAllCommand = new RelayCommand<object>(p => MarkAll(p))); } }

        private void RefreshTimeStamp(object sender, EventArgs e)
        {
            lock (_notificationLock)
            {
                foreach (var notification in NotificationsList)
                {
                    notification.RefreshLine4();
                }
            }
        }

        /**
         * This is automatically called every 30 seconds for 
         * notifications as nesesary. The ribbon will update with this information also as nessesary.
         */
        private void CheckUnreadNotifications(object sender, EventArgs e)
        {
            if (!Globals.ThisAddIn.Connected)
            {
                return;
            }

            var proxy = Globals.ThisAddIn.ObdaDorProxy;

            try
            {
                var getUnreadCount = proxy.GetUnreadNotificationsCountAsync();

                // The catch blocks only see exceptions thrown while the request starts. A failed
                // task is handled inside the continuation, which ends early when SwallowError
                // returns true.
                getUnreadCount.ContinueWith(unreadNotificationPreResult =>
                {
                    if (UIErrorHandler.SwallowError(unreadNotificationPreResult))
                    {
                        return;
                    }

                    var lastCount = _lastUnreadNotificationCount;
                    _lastUnreadNotificationCount = unreadNotificationPreResult.Result;

                    // The ribbon is invalidated only when the count changes: 3 followed by 3 does
                    // nothing, while 3 followed by 4 refreshes the "notifications" control.
                    if (lastCount != _lastUnreadNotificationCount && Globals.ThisAddIn.RibbonUi != null)
                    {
                        Globals.ThisAddIn.RibbonUi.InvalidateControl("notifications");
                    }

                    if (_lastUnreadNotificationCount > 0 && Visible)
                    {
                        GetNewNotifications();
                    }
                });
            }
            catch (System.Net.WebException webex)
            {
                Logger.Error("Unable to get notifications, due api call fail: " + webex + " " + webex.Response?.ResponseUri);
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to get notifations: " + ex);
            }
        }

        public void ClearAndReloadNotifications()
        {
            ClearNotificationList();
            GetNewNotifications();
        }

        public void GetNewNotifications()
        {
            var proxy = Globals.ThisAddIn.ObdaDorProxy;

            try
            {
                // Requests page 0, the newest page, every time. AddNotifications skips items
                // already in the list, so repeated polls add only new ones.
                var getNotifications = proxy.GetNotificationsAsync(0);

                getNotifications.ContinueWith(notificationsPreResult =>
                {
                    if (UIErrorHandler.SwallowError(notificationsPreResult))
                    {
                        return;
                    }

                    var notificationsResult = notificationsPreResult.Result;
                    Application.Current.Dispatcher.Invoke(() => AddNotifications(notificationsResult));
                });
            }
            catch (System.Net.WebException webex)
            {
                Logger.Error("Unable to get notifications, due api call fail: " + webex + " " + webex.Response?.ResponseUri);
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to get notifations: " + ex);
            }
        }

        public void GetNextPageNotifications()
        {
            if (!_getNextPageBackgroundWorker.IsBusy && _moreRecords)
            {
                _getNextPageBackgroundWorker.RunWorkerAsync();
            }
        }

        private void _getNextPageBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var proxy = Globals.ThisAddIn.ObdaDorProxy;

            try
            {
                // The page index moves forward before the call and back when it fails, so the
                // next load asks for that page again.
                var getNotifications = proxy.GetNotificationsAsync(++_lastPage);
                // Waits on Result on the worker's background thread. The page reaches
                // RunWorkerCompleted through e.Result, which stays null when the call fails.
                e.Result = getNotifications.Result;
            }
            catch (Exception ex)
            {
                _lastPage--;
                Logger.Error("_getNextPageBackgroundWorker_DoWork failed: " + ex);
            }
        }

        private void _getNextPageBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // If the operation was canceled by your user code, perform the housekeeping and immediately return.
            if (e.Cancelled || e.Result == null)
            {
                return;
            }

            var notifications = (IEnumerable<Notification>)e.Result;
            // A full page keeps paging open. With a page size of 20, a page of 20 items leaves
            // _moreRecords true, and a page of 7 sets it to false.
            _moreRecords = notifications.Count() == ObdaDorProxy.NotificationsPageSize;

            Application.Current.Dispatcher.Invoke(() => AddNotifications(notifications, true));
        }

        private void AddNotifications(IEnumerable<Notification> notifications, bool append = false)
        {
            lock (_notificationLock)
            {
                // Items from page 0 are sorted oldest first and each is inserted at index 0, so
                // the newest ends on top: CreatedOn 1, 2, 3 gives [3, 2, 1]. Older pages are
                // sorted newest first and added at the end, which continues the same order
                // downward.
                var orderedNotifications = append ? notifications.OrderByDescending(x => x.CreatedOn) : notifications.OrderBy(x => x.CreatedOn);
                foreach (var notification in orderedNotifications)
                {
                    // Duplicates are found with Notification.Equals against each item's
                    // NotificationData, and a match is skipped, not updated.
                    if (!NotificationsList.Any(x => x.NotificationData.Equals(notification)))
                    {
                        var notificationViewModel = new NotificationViewModel(notification);
                        if (append)
                        {
                            NotificationsList.Add(notificationViewModel);
                        }
                        else
                        {
                            NotificationsList.Insert(0, notificationViewModel);
                        }
                    }
                }
            }
        }

        public bool AreThereUnreadNotifications()
        {
            // Reflects the count from the last successful poll, so it stays false until a poll
            // succeeds.
            return _lastUnreadNotificationCount > 0;
        }

        private void MarkAll(object o)
        {
            lock (_notificationLock)
            {
                foreach (var notification in NotificationsList)
                {
                    notification.Viewed = true;
                }
            }
        }

        public void ClearNotificationList()
        {
            // Resetting the page index and _moreRecords lets the next GetNextPageNotifications
            // start again from page 1. CancelAsync only requests cancellation of a running worker.
            _lastPage = 0;
            _moreRecords = true;
            _getNextPageBackgroundWorker.CancelAsync();

            lock (_notificationLock)
            {
                NotificationsList.Clear();
            }
        }
    }
}
