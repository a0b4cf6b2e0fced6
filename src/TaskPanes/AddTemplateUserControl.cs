using System.Windows.Forms;
using System.Windows.Forms.Integration;
using ObdaDor.OutlookAddin.Util;

namespace ObdaDor.Outlookaddin
{
    /// <summary>
    /// WinForms task-pane host of the add-template pane of a compose window: an ElementHost filling the
    /// pane holds the WPF control.
    /// </summary>
    public class AddTemplateUserControl : UserControl, IEmbeddedWpf
    {
        private readonly ElementHost _elementHost;
        public ObdaDor.OutlookAddin.Views.AddTemplateUserControl addTemplateUserControl1;

        public AddTemplateUserControl()
        {
            addTemplateUserControl1 = new ObdaDor.OutlookAddin.Views.AddTemplateUserControl();
            _elementHost = new ElementHost { Dock = DockStyle.Fill, Child = addTemplateUserControl1 };
            Controls.Add(_elementHost);
        }

        public void HideWpf()
        {
            addTemplateUserControl1.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
