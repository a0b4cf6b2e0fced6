/*
 * Settings window owned by the Outlook window. Its view model receives the credential cache, the
 * stored user settings and a callback that closes the window. The window also opens the installer
 * link in a browser and highlights the update panel while the mouse is over it.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ObdaDor.OutlookAddin.Util;
using ObdaDor.OutlookAddin.ViewModels;
using StackPanel = System.Windows.Controls.StackPanel;

namespace ObdaDor.OutlookAddin.Views
{
    /// <summary>
    ///     Interaction logic for UserSettings.xaml
    /// </summary>
    public partial class UserSettings
    {
        public UserSettings()
        {
            UiUtilities.SetOutlookOwner(this);

            Initialize();

            Loaded += UserSettings_Loaded;

            UpdateStackpanel.MouseEnter += stackpanel_MouseEnter;
            UpdateStackpanel.MouseLeave += stackpanel_MouseLeave;
        }

        private void UserSettings_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler only detaches itself, so it runs once and does nothing else.
            Loaded -= UserSettings_Loaded;
        }

        private void Initialize()
        {
            InitializeComponent();

            // CloseWindow is passed so the view model can close this window without holding a
            // reference to it.
            var viewModel = new UserSettingsViewModel(CloseWindow, Globals.ThisAddIn.CredentialCache, Globals.ThisAddIn.Settings.UserSettings);
            DataContext = viewModel;
        }

        private void CloseWindow()
        {
            Close();
        }

        private void InstallerUri_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                // Opens the URI with the system's default handler for it; the navigation is marked
                // handled only when this succeeds.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
            catch (Exception exception)
            {
                // If the default launch throws, the URI is opened in iexplore.exe and the first
                // exception is logged as a warning; an exception from this second launch is not
                // caught here.
                Process.Start(new ProcessStartInfo("iexplore.exe", e.Uri.AbsoluteUri));
                Logger.Warning(exception);
            }
        }

        private void stackpanel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var stackPanel = sender as StackPanel;
            // Both hover handlers ignore any sender that is not a StackPanel.
            if (stackPanel != null)
            {
                stackPanel.Background = Brushes.Transparent;
            }
        }

        private void stackpanel_MouseEnter(object sender, MouseEventArgs e)
        {
            var stackPanel = sender as StackPanel;
            if (stackPanel != null)
            {
                stackPanel.Background = Brushes.DodgerBlue;
            }
        }
    }
}
