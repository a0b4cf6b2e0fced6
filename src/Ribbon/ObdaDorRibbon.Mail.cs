/*
 * Handles the mail compose ribbon. Three toggle buttons each open or close one task pane on the
 * inspector's wrapper (template, create link or select company), and opening one closes the other
 * two first. Their inline counterparts flag the mail item in context with the matching Initiated
 * call and display it. The Track and CRM toggles keep a per-item choice that starts from the user
 * settings default. Every click handler requires LoginIfNotConnected; on failure, the toggle
 * handlers invalidate their control so Outlook re-reads the pressed state.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using ObdaDor.OutlookAddin.Ribbon.RibbonHelpers;
using ObdaDor.OutlookAddin.Util;

namespace ObdaDor.OutlookAddin.Ribbon
{
    public partial class ObdaDorRibbon
    {
        #region Mail Ribbon

        public void AddTemplate_Click(IRibbonControl control, bool pressed)
        {
            if (!Globals.ThisAddIn.LoginIfNotConnected())
            {
                // Outlook has already flipped the toggle. Invalidating makes it call
                // AddTemplate_IsPressed again, which reports the real pane state and unpresses the
                // button.
                Globals.ThisAddIn.RibbonUi.InvalidateControl("addTemplate");
                return;
            }
            var inspectorWrapper = GetInspectorWrapperInContext(control);
            // No wrapper is found for explorers or for unregistered inspectors, and the click is
            // then ignored.
            if (inspectorWrapper == null)
            {
                return;
            }
            if(pressed)
            {
                // Closing the other two panes first keeps at most one of the three panes open from
                // these buttons.
                inspectorWrapper.CloseCreateLinkTaskPane();
                inspectorWrapper.CloseSelectCompanyTaskPane();
                inspectorWrapper.CreateAddTemplateTaskPane();
            }
            else
            {
                inspectorWrapper.CloseAddTemplateTaskPane();
            }
        }

        public void InlineAddTemplate_Click(IRibbonControl control)
        {
            if (!Globals.ThisAddIn.LoginIfNotConnected())
            {
                return;
            }
            var mailItem = GetMailItemInContext(control);
            if (mailItem != null)
            {
                mailItem.InitiatedAddTemplate(true);
                // Display opens the item in its own window after the flag has been set on it.
                mailItem.Display();
            }
        }

        public bool AddTemplate_IsPressed(IRibbonControl control)
        {
            var inspectorWrapper = GetInspectorWrapperInContext(control);
            // The pressed state is read from the pane's visibility rather than stored; with no
            // wrapper, the button reads as unpressed.
            return inspectorWrapper != null && inspectorWrapper.IsAddTemplateTaskPaneVisible();
        }

        /// <summary>
        /// Same pattern as AddTemplate_Click, but the create-link pane is opened and the template
        /// and select-company panes are closed.
        /// </summary>
        public void CreateLink_Click(IRibbonControl control, bool pressed)
        {
            if (!Globals.ThisAddIn.LoginIfNotConnected())
            {
                Globals.ThisAddIn.RibbonUi.InvalidateControl("createLink");
                return;
            }
            var inspectorWrapper = GetInspectorWrapperInContext(control);
            if (inspectorWrapper == null)
            {
                return;
            }
            if(pressed)
            {
                inspectorWrapper.CloseAddTemplateTaskPane();
                inspectorWrapper.CloseSelectCompanyTaskPane();
                inspectorWrapper.CreateCreateLinkTaskPane();
            }
            else
            {
                inspectorWrapper.CloseCreateLinkTaskPane();
            }
        }

        public bool CreateLink_IsPressed(IRibbonControl control)
        {
            var inspectorWrapper = GetInspectorWrapperInContext(control);
            return inspectorWrapper != null && inspectorWrapper.IsCreateLinkTaskPaneVisible();
        }

        public void InlineCreateLink_Click(IRibbonControl control)
        {
            if (!Globals.ThisAddIn.LoginIfNotConnected())
            {
                return;
            }
            var mailItem = GetMailItemInContext(control);
            if (mailItem != null)
            {
                mailItem.InitiatedCreateLink(true);
                mailItem.Display();
            }
        }

        /// <summary>
        /// Same pattern again, opening the select-company pane after closing the other two.
        /// </summary>
        public void SelectCompany_Click(IRibbonControl control, bool pressed)
        {
            if (!Globals.ThisAddIn.LoginIfNotConnected())
            {
                Globals.ThisAddIn.RibbonUi.InvalidateControl("selectCompany");
                return;
            }
            var inspectorWrapper = GetInspectorWrapperInContext(control);
            if (inspectorWrapper == null)
            {
                return;
            }
            if (pressed)
            {
                inspectorWrapper.CloseAddTemplateTaskPane();
                inspectorWrapper.CloseCreateLinkTaskPane();
                inspectorWrapper.CreateSelectCompanyTaskPane();
            }
            else
            {
                inspectorWrapper.CloseSelectCompanyTaskPane();
            }
        }

        public bool SelectCompany_IsPressed(IRibbonControl control)
        {
            var inspectorWrapper = GetInspectorWrapperInContext(control);
            return inspectorWrapper != null && inspectorWrapper.IsSelectCompanyTaskPaneVisible();
        }

        public void InlineSelectCompany_Click(IRibbonControl control)
        {
            if (!Globals.ThisAddIn.LoginIfNotConnected())
            {
                return;
            }
            var mailItem = GetMailItemInContext(control);
            if (mailItem != null)
            {
                mailItem.InitiatedSelectCompany(true);
                mailItem.Display();
            }
        }

        /// <summary>
        /// A getter with a side effect: the resolved value is written back to the item.
        /// </summary>
        public bool Track_IsPressed(IRibbonControl control)
        {
            var mailItem = GetMailItemInContext(control);
            if (mailItem == null)
            {
                return false;
            }
            // An item with no stored choice takes UserSettings.Track. For example, with Track set
            // to true, a new mail shows as pressed and stores true.
            var shouldTrack = mailItem.GetShouldTrack() ?? Globals.ThisAddIn.Settings.UserSettings.Track;
            // Writing the value back fixes the choice on the item, so later calls read it instead
            // of the current default.
            mailItem.SetShouldTrack(shouldTrack);
            return shouldTrack;
        }

        public bool CRM_IsPressed(IRibbonControl control)
        {
            var mailItem = GetMailItemInContext(control);
            if (mailItem == null)
            {
                return false;
            }
            // CRM logging follows the same default-then-store rule, using UserSettings.LogToCrm.
            var shouldLogToCrm = mailItem.GetShouldLogToCrm() ?? Globals.ThisAddIn.Settings.UserSettings.LogToCrm;
            mailItem.SetShouldLogToCrm(shouldLogToCrm);
            return shouldLogToCrm;
        }

        public void Track_Click(IRibbonControl control, bool pressed)
        {
            if (!Globals.ThisAddIn.LoginIfNotConnected())
            {
                Globals.ThisAddIn.RibbonUi.InvalidateControl("track");
                return;
            }
            var mailItem = GetMailItemInContext(control);
            if (mailItem == null)
            {
                return;
            }
            // The toggle's new state becomes the item's stored choice and overrides the settings
            // default.
            mailItem.SetShouldTrack(pressed);

        }

        public void CRM_Click(IRibbonControl control, bool pressed)
        {
            if (!Globals.ThisAddIn.LoginIfNotConnected())
            {
                Globals.ThisAddIn.RibbonUi.InvalidateControl("crm");
                return;
            }
            var mailItem = GetMailItemInContext(control);
            if (mailItem == null)
            {
                return;
            }
            // Stores the CRM choice on the item in the same way as Track_Click.
            mailItem.SetShouldLogToCrm(pressed);
        }

        #endregion
    }
}
