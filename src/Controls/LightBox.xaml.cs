using System.Windows.Controls;

namespace ObdaDor.OutlookAddin.Controls
{
    /// <summary>
    /// The overlay shown over a pane while it is busy; its DataContext is a LightBoxViewModel.
    /// </summary>
    public partial class LightBox : UserControl
    {
        public LightBox()
        {
            InitializeComponent();
        }
    }
}
