/*
 * Manages the add-in's custom task panes for one Outlook inspector window. The constructor hooks
 * the inspector's Close event. Each Create method builds a pane docked at the top of this
 * inspector and shows it; the Is...Visible methods report on it, the Resize methods switch it
 * between a collapsed and an expanded height, and the Close methods tear it down. Each show or
 * hide invalidates three ribbon controls so their state is re-read. When the inspector closes,
 * stored meeting info for an appointment or meeting is dropped, all three panes are closed and the
 * wrapper leaves the add-in's InspectorWrappers map.
 */
using ObdaDor.OutlookAddin.Util;
using Microsoft.Office.Tools;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
namespace ObdaDor.OutlookAddin
{
    public class InspectorWrapper
    {
        /// <summary>
        /// Each pane field is null until its Create method runs and is set back to null by its
        /// Close method; the Is...Visible and Resize methods depend on that.
        /// </summary>
        private CustomTaskPane _addTemplateTaskPane;
        private CustomTaskPane _createLinkTaskPane;
        public CustomTaskPane SelectCompanyTaskPane;
        private Inspector inspector;

        public InspectorWrapper(Inspector inspector)
        {
            // The cast selects the Close event of the interop interface, because Inspector also
            // has a Close method with the same name.
            this.inspector = inspector;
            ((InspectorEvents_10_Event)this.inspector).Close += Inspector_Close;
        }

        /// <summary>
        /// Closing the inspector drops its meeting info, its panes and its wrapper.
        /// </summary>
        private void Inspector_Close()
        {
            if (inspector.CurrentItem is AppointmentItem || inspector.CurrentItem is MeetingItem)
            {
                new Ribbon.RibbonHelpers.AppointmentRibbonHelper().AppointmentItem_Close();
            }
            // A Close call does nothing for a pane that was never created, so all three can be
            // called without checks.
            CloseAddTemplateTaskPane();
            CloseCreateLinkTaskPane();
            CloseSelectCompanyTaskPane();
            ((InspectorEvents_10_Event)inspector).Close -= Inspector_Close;
            Globals.ThisAddIn.InspectorWrappers.Remove(inspector);
        }

        /// <summary>
        /// Each pane is docked at the top of this inspector at its scaled initial height.
        /// </summary>
        public void CreateAddTemplateTaskPane()
        {
            _addTemplateTaskPane = CreateTaskPane(new ObdaDor.Outlookaddin.AddTemplateUserControl(), "Add Template", Constants.AddTemplateInitialHeight);
        }

        public void CreateCreateLinkTaskPane()
        {
            _createLinkTaskPane = CreateTaskPane(new ObdaDor.Outlookaddin.CreateLinkUserControl(), "Create Link", Constants.CreateLinkInitialHeight);
        }

        public void CreateSelectCompanyTaskPane()
        {
            SelectCompanyTaskPane = CreateTaskPane(new ObdaDor.Outlookaddin.SelectCompanyUserControl(), "Select Company", Constants.SelectCompanyInitialHeight);
        }

        private CustomTaskPane CreateTaskPane(UserControl control, string title, int initialHeight)
        {
            // Passing the inspector ties the pane to this inspector window rather than to the main
            // explorer.
            var taskPane = Globals.ThisAddIn.CustomTaskPanes.Add(control, title, inspector);
            taskPane.DockPosition = Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionTop;
            taskPane.Height = UiUtilities.ScaleByDpi(initialHeight);
            // The handler is attached before Visible is set, so the first showing already
            // refreshes the ribbon.
            taskPane.VisibleChanged += taskPane_VisibleChanged;
            taskPane.Visible = true;
            return taskPane;
        }

        private void ResizeCustomTaskPane(CustomTaskPane taskPane, bool isExpanded, int collapsedHeight, int expandedHeight)
        {

            if (taskPane != null)
            {
                // Both heights arrive unscaled and are scaled here, as CreateTaskPane scales the
                // initial height. The public Resize methods pass the pane's initial height as the
                // expanded height.
                expandedHeight = UiUtilities.ScaleByDpi(expandedHeight);
                collapsedHeight = UiUtilities.ScaleByDpi(collapsedHeight);
                taskPane.Height = (isExpanded) ? expandedHeight : collapsedHeight;
            }
        }

        private void taskPane_VisibleChanged(object sender, System.EventArgs e) 
        {
            // Invalidating makes Office call these controls' callbacks again, so their state
            // follows the pane's new visibility.
            Globals.ThisAddIn.RibbonUi.InvalidateControl("addTemplate");
            Globals.ThisAddIn.RibbonUi.InvalidateControl("createLink");
            Globals.ThisAddIn.RibbonUi.InvalidateControl("selectCompany");
        }

        public void CloseAddTemplateTaskPane()
        {
            if (_addTemplateTaskPane != null)
            {
                ((IEmbeddedWpf)_addTemplateTaskPane.Control).HideWpf();
                // Hiding before removal raises VisibleChanged while the handler is still attached,
                // so the ribbon is refreshed once more. The handler is detached only afterwards.
                _addTemplateTaskPane.Visible = false;
                Globals.ThisAddIn.CustomTaskPanes.Remove(_addTemplateTaskPane);
                _addTemplateTaskPane.VisibleChanged -= taskPane_VisibleChanged;
                _addTemplateTaskPane.Dispose();
                _addTemplateTaskPane = null;
            }
        }

        public bool IsAddTemplateTaskPaneVisible()
        {
            // False when the pane was never created or has already been closed.
            return _addTemplateTaskPane == null ? false : _addTemplateTaskPane.Visible;
        }

        public void ResizeAddTemplateTaskPane(bool isExpanded)
        {            
            ResizeCustomTaskPane(_addTemplateTaskPane, isExpanded, Constants.AddTemplateCollapsedHeight, Constants.AddTemplateInitialHeight);
        }

        public void CloseCreateLinkTaskPane()
        {
            if (_createLinkTaskPane != null)
            {
                ((IEmbeddedWpf)_createLinkTaskPane.Control).HideWpf();
                _createLinkTaskPane.Visible = false;
                Globals.ThisAddIn.CustomTaskPanes.Remove(_createLinkTaskPane);
                _createLinkTaskPane.VisibleChanged -= taskPane_VisibleChanged;
                _createLinkTaskPane.Dispose();
                _createLinkTaskPane = null;
            }
        }

        public bool IsCreateLinkTaskPaneVisible()
        {
            return _createLinkTaskPane == null ? false : _createLinkTaskPane.Visible;
        }

        public void ResizeCreateLinkTaskPane(bool isExpanded)
        {           
            ResizeCustomTaskPane(_createLinkTaskPane, isExpanded, Constants.CreateLinkCollapsedHeight, Constants.CreateLinkInitialHeight);
        }

        public void CloseSelectCompanyTaskPane()
        {
            if (SelectCompanyTaskPane != null)
            {
                ((IEmbeddedWpf)SelectCompanyTaskPane.Control).HideWpf();
                SelectCompanyTaskPane.Visible = false;                
                Globals.ThisAddIn.CustomTaskPanes.Remove(SelectCompanyTaskPane);
                SelectCompanyTaskPane.VisibleChanged -= taskPane_VisibleChanged;
                SelectCompanyTaskPane.Dispose();
                SelectCompanyTaskPane = null;
            }
        }

        public bool IsSelectCompanyTaskPaneVisible()
        {
            return SelectCompanyTaskPane == null ? false : SelectCompanyTaskPane.Visible;
        }

        public void ResizeSelectCompanyTaskPane(bool isExpanded)
        {           
            ResizeCustomTaskPane(SelectCompanyTaskPane, isExpanded, Constants.SelectCompanyCollapsedHeight, Constants.SelectCompanyInitialHeight);
        }

        

    }
}
