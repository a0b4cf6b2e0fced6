using System.Windows.Forms;
using System.Windows.Forms.Integration;
using ObdaDor.OutlookAddin.Util;

namespace ObdaDor.Outlookaddin
{
    /// <summary>
    /// WinForms task-pane host of the select-company pane of a compose window: an ElementHost filling
    /// the pane holds the WPF control, which SelectCompanyUserControlViewModel reads the selection
    /// from.
    /// </summary>
    public class SelectCompanyUserControl : UserControl, IEmbeddedWpf
    {
        private readonly ElementHost _elementHost;
        public ObdaDor.OutlookAddin.Views.SelectCompanyUserControl selectCompanyUserControl1;

        public SelectCompanyUserControl()
        {
            selectCompanyUserControl1 = new ObdaDor.OutlookAddin.Views.SelectCompanyUserControl();
            _elementHost = new ElementHost { Dock = DockStyle.Fill, Child = selectCompanyUserControl1 };
            Controls.Add(_elementHost);
        }

        public void HideWpf()
        {
            selectCompanyUserControl1.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
