/*
 * The add-in's ribbon extension object for Outlook. GetCustomUI picks the embedded ribbon XML for
 * each Outlook window type, and the public methods taking an IRibbonControl act as ribbon
 * callbacks, as do those in the other parts of this partial class. Ribbon_Load stores the ribbon
 * UI on the add-in so that handlers can invalidate controls later, and it creates the helper the
 * appointment handlers use. Shared lookups find the mail item or inspector wrapper behind a
 * control, and GetResourceText reads the ribbon XML from the assembly's manifest resources.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using ObdaDor.OutlookAddin.Ribbon.RibbonHelpers;
using ObdaDor.OutlookAddin.Util;
using RestSharp;
using System.Linq;
using ObdaDor.OutlookAddin.Properties;
using ObdaDor.OutlookAddin.Appointment;

namespace ObdaDor.OutlookAddin.Ribbon
{
    [ComVisible(true)]
    public partial class ObdaDorRibbon : IRibbonExtensibility
    {
        /// <summary>
        /// Set in Ribbon_Load and used by the appointment click handlers, so they rely on
        /// Ribbon_Load having run first.
        /// </summary>
        private AppointmentRibbonHelper _appointmentRibbonHelper;

        public string GetCustomUI(string ribbonId)
        {
            switch (ribbonId)
            {
                case "Microsoft.Outlook.Explorer":

                    return GetResourceText("ObdaDor.OutlookAddin.Ribbon._2013.HomeRibbon.xml");
                case "Microsoft.Outlook.Mail.Compose":
                    var outlookVersion = Globals.ThisAddIn.Application.GetOutlookVersion();
                    // Outlook 2007 compose windows get their own mail ribbon XML; every other
                    // version uses the 2013 file.
                    if (outlookVersion == OutlookVersion.Outlook2007)
                    {
                        return GetResourceText("ObdaDor.OutlookAddin.Ribbon._2007.MailRibbon.xml");
                    }
                    return GetResourceText("ObdaDor.OutlookAddin.Ribbon._2013.MailRibbon.xml");
                case "Microsoft.Outlook.Appointment":
                    return GetResourceText("ObdaDor.OutlookAddin.Ribbon._2013.AppointmentRibbon.xml");
            }

            // Any other ribbon id gets an empty string, meaning no custom ribbon for that window
            // type.
            return String.Empty;
        }

        public void Ribbon_Load(IRibbonUI ribbonUi)
        {
            // RibbonUi must be set before any InvalidateControl call made through
            // Globals.ThisAddIn.RibbonUi.
            Globals.ThisAddIn.RibbonUi = ribbonUi;
            _appointmentRibbonHelper = new AppointmentRibbonHelper();
        }

        public bool Ribbon_getEnabled(IRibbonControl control)
        {
            return true;
        }

        public bool Ribbon_getSettingsEnabled(IRibbonControl control)
        {
            return true;
        }

        public string Ribbon_getSupertip(IRibbonControl control)
        {
            // While offline, every control gets the offline supertip, whatever its id.
            if (!Globals.ThisAddIn.Connected)
            {
                return Constants.OFFLINE_SUPERTIP;
            }

            switch (control.Id)
            {
                case "createLink":
                case "createLinkInline":
                    return Constants.CREATE_LINK_SUPERTIP;
                case "addTemplate":
                case "addTemplateInline":
                    return Constants.USE_TEMPLATE_SUPERTIP;
                case "track":
                case "trackInline":
                    return Constants.TRACK_SUPERTIP;
                case "crm":
                    return Constants.CRM_SUPERTIP;
                case "newCreateLink":
                    return Constants.NEW_CREATE_LINK_SUPERTIP;
                case "startLivePitch":
                    return Constants.START_LIVE_PITCH_SUPERTIP;
                case "userSettings":
                    return Constants.SETTINGS_SUPERTIP;
                case "notifications":
                    return Constants.NOTIFICATIONS_SUPERTIP;
                case "selectCompany":
                case "selectCompanyInline":
                    return Constants.SELECT_COMPANY;
                default:
                    // Ids not listed get an empty supertip.
                    return "";
            }
        }

        public void Notifications_Click(IRibbonControl control, bool pressed)
        {
            if (!Globals.ThisAddIn.LoginIfNotConnected())
            {
                return;
            }
            // The pane is created on first use, and each click then flips its visibility.
            if (Globals.ThisAddIn.NotificationCenterTaskPane == null)
            {
                Globals.ThisAddIn.CreateNotificationControl();
            }
            Globals.ThisAddIn.NotificationCenterTaskPane.Visible = !Globals.ThisAddIn.NotificationCenterTaskPane.Visible;
        }

        public bool Notifications_IsPressed(IRibbonControl control)
        {
            // Pressed only when the pane exists and is visible, so before it is first created the
            // button reads as unpressed.
            return Globals.ThisAddIn.NotificationCenterTaskPane != null && Globals.ThisAddIn.NotificationCenterTaskPane.Visible;
        }

        private void DoUserSettings()
        {
            ObdaDorHomeRibbonHelper.ShowUserSettings();
            // Settings are shown first. Then, while an update is available and settings have not
            // yet been clicked, the flag is set and saved, and userSettings is invalidated so
            // GetImage returns the plain settings icon.
            if((Globals.ThisAddIn.PlugInUpdateViewModel.IsUpdateAvailable) && (!Globals.ThisAddIn.Settings.UserSettings.IsSettingsClicked))
            {
                // Reload re-reads the stored settings before the flag is set, and Save then
                // persists it.
                Globals.ThisAddIn.Settings.UserSettings.Reload();
                Globals.ThisAddIn.Settings.UserSettings.IsSettingsClicked = true;
                Globals.ThisAddIn.Settings.UserSettings.Save();
                Globals.ThisAddIn.RibbonUi.InvalidateControl("userSettings");
            }

        }

        private static MailItem GetMailItemInContext(IRibbonControl control)
        {
            // An inspector yields its current item and an explorer yields its active inline
            // response. A non-mail item or any other context gives null.
            var inspector = control.Context as Inspector;
            if (inspector != null)
            {
                return inspector.CurrentItem as MailItem;
            }
            var explorer = control.Context as Explorer;
            if (explorer != null)
            {
                return explorer.ActiveInlineResponse as MailItem;
            }
            return null;
        }

        private static InspectorWrapper GetInspectorWrapperInContext(IRibbonControl control)
        {
            var inspector = control.Context as Inspector;
            // When no wrappers are registered yet, the inspector is matched against
            // Application.Inspectors, registered through Inspectors_NewInspector, and its new
            // wrapper is returned.
            if (inspector != null && !Globals.ThisAddIn.InspectorWrappers.Any())
            {
                foreach (Inspector item in Globals.ThisAddIn.Application.Inspectors)
                {
                    if (inspector == item)
                    {
                        Globals.ThisAddIn.Inspectors_NewInspector(inspector);
                        return Globals.ThisAddIn.InspectorWrappers[inspector];
                    }
                }
            }
            // Otherwise only an inspector already in InspectorWrappers has a wrapper; explorers
            // and unknown inspectors give null.
            if (inspector != null && Globals.ThisAddIn.InspectorWrappers.ContainsKey(inspector))
            {
                return Globals.ThisAddIn.InspectorWrappers[inspector];
            }
            return null;
        }

        private static String GetResourceText(String resourceName)
        {
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            var resourceNames = asm.GetManifestResourceNames();
            for (var i = 0; i < resourceNames.Length; ++i)
            {
                // Names match case-insensitively, and the first match's stream is read as text in
                // full. No match returns null, which GetCustomUI passes straight back.
                if (String.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (var resourceReader = new System.IO.StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }
    }
}
