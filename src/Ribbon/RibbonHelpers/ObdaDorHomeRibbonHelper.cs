/*
 * Static actions behind the toolbar buttons. One opens a new mail item flagged for link creation,
 * one shows the user settings, and one opens the live pitch URL through the shell.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;
using ObdaDor.OutlookAddin.Util;

namespace ObdaDor.OutlookAddin.Ribbon.RibbonHelpers
{
    public static class ObdaDorHomeRibbonHelper
    {
        public static void ShowSendLink()
        {
            // Declared outside the try so the finally block can release it.
            MailItem mailItem = null;
            try
            {
                mailItem =
                    Globals.ThisAddIn.Application.CreateItem(OlItemType.olMailItem) as
                        MailItem;
                if (mailItem != null)
                {
                    // The item is flagged through InitiatedCreateLink before Display(false) shows
                    // it without waiting modally.
                    mailItem.InitiatedCreateLink(true);
                    mailItem.Display(false);
                }
            }
            finally
            {
                if (mailItem != null)
                {
                    // Releases this method's COM reference to the item whether or not Display
                    // threw.
                    Marshal.ReleaseComObject(mailItem);
                }
            }
        }

        public static void ShowUserSettings()
        {
            Globals.ThisAddIn.ShowUserSettings();
        }

        public static void StartLivePitch()
        {
            // Process.Start with a URL opens it through the shell's default handler; a null or
            // empty setting makes it throw.
            Process.Start(Globals.ThisAddIn.Settings.ObdaDorStartLivePitchUrl);
        }
    }
}
