using System.Windows.Forms;
using System.Windows.Forms.Integration;
using ObdaDor.OutlookAddin.Util;

namespace ObdaDor.Outlookaddin
{
    /// <summary>
    /// WinForms task-pane host of the notification pane of the main window: an ElementHost filling the
    /// pane holds the WPF control.
    /// </summary>
    public class NotificationCenterUserControl : UserControl, IEmbeddedWpf
    {
        private readonly ElementHost _elementHost;
        public ObdaDor.OutlookAddin.Views.NotificationCenterUserControl notificationCenterUserControl1;

        public NotificationCenterUserControl()
        {
            notificationCenterUserControl1 = new ObdaDor.OutlookAddin.Views.NotificationCenterUserControl();
            _elementHost = new ElementHost { Dock = DockStyle.Fill, Child = notificationCenterUserControl1 };
            Controls.Add(_elementHost);
        }

        public void HideWpf()
        {
            notificationCenterUserControl1.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
