/*
 * Click handlers for the home ribbon. After a successful LoginIfNotConnected, each one opens the
 * send-link view, starts a live pitch or shows user settings through ObdaDorHomeRibbonHelper. The
 * settings path goes through DoUserSettings, which also marks settings as clicked so the settings
 * icon is redrawn.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using ObdaDor.OutlookAddin.Ribbon.RibbonHelpers;
using ObdaDor.OutlookAddin.Util;
using Exception = System.Exception;

namespace ObdaDor.OutlookAddin.Ribbon
{
    public partial class ObdaDorRibbon
    {
        #region Home Ribbon

        public void NewCreateLink_Click(IRibbonControl control)
        {
            if (!Globals.ThisAddIn.LoginIfNotConnected())
            {
                return;
            }
            ObdaDorHomeRibbonHelper.ShowSendLink();
        }
        public void StartLivePitch_Click(IRibbonControl control)
        {
            if (!Globals.ThisAddIn.LoginIfNotConnected())
            {
                return;
            }
            ObdaDorHomeRibbonHelper.StartLivePitch();
        }

        
        public void UserSettings_Click(IRibbonControl control)
        {
            if (!Globals.ThisAddIn.LoginIfNotConnected())
            {
                return;
            }
            DoUserSettings();
        }

        #endregion
    }
}
