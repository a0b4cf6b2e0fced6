using System.Windows;
using ObdaDor.OutlookAddin.Util;

namespace ObdaDor.OutlookAddin.Proxy.ConnectionStatus
{
    /// <summary>
    /// Asks whether a mail the service could not record is sent anyway. Closing the window any
    /// other way leaves SendAnyway false.
    /// </summary>
    public partial class TroubleConnectionWnd : Window
    {
        public TroubleConnectionWnd()
        {
            UiUtilities.SetOutlookOwner(this);
            InitializeComponent();
        }

        public bool SendAnyway { get; private set; }

        private void SendAnywayButton_Click(object sender, RoutedEventArgs e)
        {
            SendAnyway = true;
            Close();
        }

        private void DontSendButton_Click(object sender, RoutedEventArgs e)
        {
            SendAnyway = false;
            Close();
        }
    }
}
