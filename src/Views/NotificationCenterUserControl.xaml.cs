/*
 * Code-behind and value converters for the notification list. The control owns one view model and
 * ties its work to visibility: showing the control scrolls to the top and fetches new
 * notifications, and hiding it clears the list. Scrolling down near the end requests the next
 * page. The converters map the read and viewed flags to font weight, color and icon.
 */
using ObdaDor.OutlookAddin.Entities.Proto;
using ObdaDor.OutlookAddin.ViewModels;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ObdaDor.OutlookAddin.Views
{
    public partial class NotificationCenterUserControl : UserControl
    {
        readonly NotificationCenterUserControlViewModel _viewModel = new NotificationCenterUserControlViewModel();

        public NotificationCenterUserControl()
        {
            InitializeComponent();
            DataContext = _viewModel;
            IsVisibleChanged += NotificationCenterUserControl_IsVisibleChanged;
        }

        public bool AreThereUnreadNotifications()
        {
            return _viewModel != null && _viewModel.AreThereUnreadNotifications();
        }

        public void ClearAndReloadNotifications()
        {
            if (_viewModel != null)
            {
                _viewModel.ClearAndReloadNotifications();
            }
        }

        /// <summary>
        /// Sets the view model's Visible flag before fetching or clearing, so the view model knows
        /// the current state during either call.
        /// </summary>
        private void NotificationCenterUserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _viewModel.Visible = IsVisible;
            if (IsVisible)
            {
                mainNotificationScroll.ScrollToTop();
                _viewModel.GetNewNotifications();
            }
            else
            {
                _viewModel.ClearNotificationList();
            }
        }

        /// <summary>
        /// Pages only while scrolling down from a non-zero offset. With ExtentHeight 1000,
        /// ViewportHeight 300 and VerticalOffset 690, the distance is 10, below 20, so the next
        /// page is requested. Each further scroll event inside that band calls it again.
        /// </summary>
        private void CheckCallNextPage(object sender, ScrollChangedEventArgs e)
        {
            var totalHeight = e.ExtentHeight;
            var scrollViewerHeight = e.ViewportHeight;
            var verticalOffsetPos = e.VerticalOffset;
            var isScrollingUp = e.VerticalChange < 0;
            const int THRESHOLD_NEXT_PAGE = 20;

            if (verticalOffsetPos == 0 || isScrollingUp)
                return;

            var distance = totalHeight - (scrollViewerHeight + verticalOffsetPos);

            if (distance < THRESHOLD_NEXT_PAGE)
            {
                _viewModel.GetNextPageNotifications();
            }
        }

        private void JumpToTopClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mainNotificationScroll.ScrollToTop();
        }
    }

    /// <summary>
    /// Viewed items use normal weight and unviewed ones bold. The cast throws if the bound value is
    /// not a bool.
    /// </summary>
    public class NotificationFontWeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isViewed = (bool)value;
            return isViewed ? FontWeights.Normal : FontWeights.Bold;
        }

        /// <summary>
        /// Maps back: Normal gives true (viewed), and any other weight gives false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return (FontWeight)value == FontWeights.Normal;
        }
    }

    /// <summary>
    /// Picks between the read and unread color constants. ConvertBack returns true only for the
    /// exact read constant.
    /// </summary>
    public class NotificationColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isRead = (bool)value;
            return isRead ? Constants.NOTIFICATION_COLOR_READ : Constants.NOTIFICATION_COLOR_UNREAD;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return (string)value == Constants.NOTIFICATION_COLOR_READ;
        }
    }

    /// <summary>
    /// Expects the notification type first and the read flag second. Fewer than two values yields
    /// no image.
    /// </summary>
    public class NotificationImageConverter : IMultiValueConverter
    {
        public ResourceDictionary ResourceDictionary { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Creates the style dictionary on first use when none was assigned, then reuses it for
            // later conversions.
            if (ResourceDictionary == null)
            {
                ResourceDictionary = new GlobalStylesDictionary();
            }

            if (values.Length < 2)
            {
                return null;
            }

            var notificationType = (Entities.Proto.Notification.Type)values[0];
            var isRead = (bool)values[1];

            // Only PITCH_VIEWED and OFFLINE_EMAIL_VIEWED get the open-email icon; every other type
            // gets the alert icon. Read items use the gray variant and unread items the blue one.
            if (new[] { Notification.Type.PITCH_VIEWED, Notification.Type.OFFLINE_EMAIL_VIEWED }.Contains(notificationType))
            {
                return isRead
                    ? (ImageSource)ResourceDictionary[Constants.NOTIFICATION_EMAIL_OPEN_ICON_GRAY]
                    : (ImageSource)ResourceDictionary[Constants.NOTIFICATION_EMAIL_OPEN_ICON_BLUE];
            }

            return isRead
                    ? (ImageSource)ResourceDictionary[Constants.NOTIFICATION_VIEW_ALERT_ICON_GRAY]
                    : (ImageSource)ResourceDictionary[Constants.NOTIFICATION_VIEW_ALERT_ICON_BLUE];
        }

        /// <summary>
        /// One-way binding: nothing is converted back.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            CultureInfo culture)
        {
            return null;
        }
    }
}
