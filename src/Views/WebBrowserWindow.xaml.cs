/*
 * Window hosting a web browser control and owned by the Outlook window; its view model drives the
 * webBrowser element and can close the window through a callback.
 */
using ObdaDor.OutlookAddin.Util;
using ObdaDor.OutlookAddin.ViewModels;
using System.Windows;

namespace ObdaDor.OutlookAddin.Views
{
    /// <summary>
    ///     Interaction logic for WebBrowserWindow.xaml
    /// </summary>
    public partial class WebBrowserWindow
    {
        public WebBrowserWindow()
        {
            UiUtilities.SetOutlookOwner(this);

            Loaded += WebBrowserWindow_Loaded;

            InitializeComponent();

            var viewModel = new WebBrowserViewModel(webBrowser, CloseWindow, Globals.ThisAddIn.CredentialCache);
            DataContext = viewModel;
        }

        private void WebBrowserWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler only detaches itself, so it runs once.
            Loaded -= WebBrowserWindow_Loaded;
        }

        private void CloseWindow()
        {
            Close();
        }
    }
}
