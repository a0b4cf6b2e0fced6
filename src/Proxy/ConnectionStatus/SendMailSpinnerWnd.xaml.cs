using System.Windows;
using ObdaDor.OutlookAddin.Util;

namespace ObdaDor.OutlookAddin.Proxy.ConnectionStatus
{
    /// <summary>
    /// Modal wait window shown while a sent mail is recorded; SendMailProxy closes it.
    /// </summary>
    public partial class SendMailSpinnerWnd : Window
    {
        public SendMailSpinnerWnd()
        {
            UiUtilities.SetOutlookOwner(this);
            InitializeComponent();
        }
    }
}
