/*
 * Drives the add-in's classic command-bar menu. SetupToolbar hands off to AddObdaDorToolbar.
 * Enable switches three of the buttons on or off and swaps their tooltips, and the click handlers
 * forward to ObdaDorHomeRibbonHelper or toggle the notification pane. Enable relies on the button
 * fields having been assigned; if one is null, the exception is caught and logged as a warning.
 */
using System;
using System.Windows;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Microsoft.Office.Tools.Ribbon;
using ObdaDor.OutlookAddin.Ribbon.RibbonHelpers;
using ObdaDor.OutlookAddin.Util;

namespace ObdaDor.OutlookAddin.Ribbon
{
    public partial class ObdaDorToolbar
    {
        private CommandBarPopup _obdaDorMenu;

        private CommandBarButton _notificationsButton;
        private CommandBarButton _sendLinkButton;
        /// <summary>
        /// Enable never touches _settingsButton, so its state does not change with the flag passed
        /// there.
        /// </summary>
        private CommandBarButton _settingsButton;
        private CommandBarButton _startLivePitchButton;

        public void SetupToolbar()
        {
            AddObdaDorToolbar();
        }

        public void Enable(bool enable)
        {
            // Runs on the WPF application dispatcher; Invoke blocks the caller until the update
            // finishes, and Application.Current has to exist.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    _startLivePitchButton.Enabled = enable;
                    _sendLinkButton.Enabled = enable;
                    _notificationsButton.Enabled = enable;
                    // Outlook 2007 gets its own tooltip constant. Enabled buttons get an empty
                    // tooltip, disabled ones get the offline text.
                    var tip = Globals.ThisAddIn.Application.GetOutlookVersion() ==
                              OutlookVersion.Outlook2007 ? Constants.OFFLINE_SUPERTIP_OFFICE2007 : Constants.OFFLINE_SUPERTIP;
                    _startLivePitchButton.TooltipText = enable ? "" : tip;
                    _sendLinkButton.TooltipText = enable ? "" : tip;
                    _notificationsButton.TooltipText = enable ? "" : tip;
                }
                catch (System.Exception ex)
                {
                    // Failures are logged, not rethrown, so buttons updated before the failing
                    // line keep their new state.
                    Logger.Warning(ex);
                }
            });
        }

        private void createLinkButton_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            ObdaDorHomeRibbonHelper.ShowSendLink();
        }

        private void settingsButton_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            ObdaDorHomeRibbonHelper.ShowUserSettings();
        }

        private void startLivePitchButton_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            ObdaDorHomeRibbonHelper.StartLivePitch();
        }

        private void notificationsButton_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            // The pane is created on the first click; after that, each click flips its visibility.
            if (Globals.ThisAddIn.NotificationCenterTaskPane == null)
            {
                Globals.ThisAddIn.CreateNotificationControl();
            }

            if (!Globals.ThisAddIn.NotificationCenterTaskPane.Visible)
            {
                Globals.ThisAddIn.NotificationCenterTaskPane.Visible = true;
            }
            else
            {
                Globals.ThisAddIn.NotificationCenterTaskPane.Visible = false;
            }
        }
    }
}
