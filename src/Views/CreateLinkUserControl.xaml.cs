/*
 * Task pane content for creating a link: it binds a new CreateLinkUserControlViewModel and
 * forwards accordion item clicks to UiEventUtil with the active inspector wrapper's resize
 * callback.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using ObdaDor.OutlookAddin.Util;
using ObdaDor.OutlookAddin.ViewModels;
using Telerik.Windows;

namespace ObdaDor.OutlookAddin.Views
{
    /// <summary>
    ///     Interaction logic for CreateLinkUserControl.xaml
    /// </summary>
    public partial class CreateLinkUserControl : UserControl
    {
        public CreateLinkUserControl()
        {
            InitializeComponent();

            DataContext = new CreateLinkUserControlViewModel();
        }

        private void OnAccordionItemClicked(object sender, RadRoutedEventArgs e)
        {
            // Both checks must pass; with no open inspector, or no wrapper for it, the click is
            // ignored and nothing is resized.
            if (Globals.ThisAddIn.Application.ActiveInspector() != null)
            {
                if (Globals.ThisAddIn.ActiveInspectorWrapper != null)
                {
                    UiEventUtil.OnAccordionItemClicked(sender, e, Globals.ThisAddIn.ActiveInspectorWrapper.ResizeCreateLinkTaskPane);
                }
            }
        }
    }
}
