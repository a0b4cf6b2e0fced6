/*
 * Code-behind for the add-template panel: it creates its own view model as the DataContext and
 * resizes inner elements whenever the control's height changes. Accordion clicks are forwarded to
 * a shared helper together with the active inspector wrapper's task-pane resize callback.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using ObdaDor.OutlookAddin.Controls;
using ObdaDor.OutlookAddin.Util;
using ObdaDor.OutlookAddin.ViewModels;
using Telerik.Windows;

namespace ObdaDor.OutlookAddin.Views
{
    public partial class AddTemplateUserControl : UserControl
    {

        public AddTemplateUserControl()
        {
            InitializeComponent();
            DataContext = new AddTemplateUserControlViewModel();
            SizeChanged += AddTemplateUserControl_SizeChanged;
        }

        /// <summary>
        /// Does nothing unless Outlook has an active inspector and the add-in holds a wrapper for
        /// it, since the resize callback belongs to that wrapper.
        /// </summary>
        private void OnAccordionItemClicked(object sender, RadRoutedEventArgs e)
        {
            if (Globals.ThisAddIn.Application.ActiveInspector() != null && Globals.ThisAddIn.ActiveInspectorWrapper != null)
            {
                UiEventUtil.OnAccordionItemClicked(sender, e, Globals.ThisAddIn.ActiveInspectorWrapper.ResizeAddTemplateTaskPane);
            }    
        }

        /// <summary>
        /// Only height changes matter; width changes are ignored. A new height of 400 gives a
        /// dropdown limit of 300, and a panel 60 high gives a browser height of -15, which is
        /// clamped to 0.
        /// </summary>
        private void AddTemplateUserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                double templateMaxDropDownHeight = e.NewSize.Height - 100;
                ((AddTemplateUserControlViewModel) DataContext).TemplateMaxDropDownHeight = templateMaxDropDownHeight >= 0 ? templateMaxDropDownHeight : 0;

                double addTemplateBarItemActualHeight = AddTemplatePanel.ActualHeight - 75;
                PreviewWebBrowser.Height = addTemplateBarItemActualHeight >= 0 ? addTemplateBarItemActualHeight : 0;    
            }
        }
    }
}
