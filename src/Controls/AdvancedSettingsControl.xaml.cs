using System.Windows.Controls;

namespace ObdaDor.OutlookAddin.Controls
{
    /// <summary>
    /// The sharing options; its DataContext is an AdvancedSettingsControlViewModel.
    /// </summary>
    public partial class AdvancedSettingsControl : UserControl
    {
        public AdvancedSettingsControl()
        {
            InitializeComponent();
        }
    }
}
