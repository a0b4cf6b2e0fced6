using System.Windows.Forms;
using System.Windows.Forms.Integration;
using ObdaDor.OutlookAddin.Util;

namespace ObdaDor.Outlookaddin
{
    /// <summary>
    /// WinForms task-pane host of the create-link pane of a compose window: an ElementHost filling the
    /// pane holds the WPF control.
    /// </summary>
    public class CreateLinkUserControl : UserControl, IEmbeddedWpf
    {
        private readonly ElementHost _elementHost;
        public ObdaDor.OutlookAddin.Views.CreateLinkUserControl createLinkUserControl1;

        public CreateLinkUserControl()
        {
            createLinkUserControl1 = new ObdaDor.OutlookAddin.Views.CreateLinkUserControl();
            _elementHost = new ElementHost { Dock = DockStyle.Fill, Child = createLinkUserControl1 };
            Controls.Add(_elementHost);
        }

        public void HideWpf()
        {
            createLinkUserControl1.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
