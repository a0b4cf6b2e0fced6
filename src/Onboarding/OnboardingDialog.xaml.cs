using System.Windows;
using ObdaDor.OutlookAddin.Util;

namespace ObdaDor.OutlookAddin.Onboarding
{
    /// <summary>
    /// The "what's new" window shown once per signed-in email.
    /// </summary>
    public partial class OnboardingDialog : Window
    {
        public OnboardingDialog()
        {
            UiUtilities.SetOutlookOwner(this);
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
