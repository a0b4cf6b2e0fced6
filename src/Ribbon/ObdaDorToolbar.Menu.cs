/*
 * Builds the add-in's popup menu on the menu bar of the Outlook main window and wires its four
 * buttons to the toolbar's click handlers. AddObdaDorToolbar creates _obdaDorMenu first, because
 * AddMenuButton adds each button into that popup and must run only after it exists. Each button is
 * kept in a field, since a CommandBarButton whose COM wrapper is collected stops raising Click.
 */
using System;
using Microsoft.Office.Core;

namespace ObdaDor.OutlookAddin.Ribbon
{
    public partial class ObdaDorToolbar
    {
        /// <summary>
        /// Outlook 2007 has no ribbon on its main window: the add-in's popup menu goes on the menu
        /// bar. A menu left from an earlier session is found by its tag and replaced.
        /// </summary>
        private void AddObdaDorToolbar()
        {
            CommandBar menuBar = Globals.ThisAddIn.Application.ActiveExplorer().CommandBars.ActiveMenuBar;

            // Matches a popup by its tag alone, searching nested menus too (recursive), but only
            // among visible controls.
            var oldMenu = menuBar.FindControl(MsoControlType.msoControlPopup, Type.Missing, Constants.OUTLOOK2007_COMMANDBAR_MENU_TAG, true, true);
            if (oldMenu != null)
            {
                oldMenu.Delete(true);
            }

            // Before = Count + 1 appends the popup at the end: a bar with 7 controls gets it at
            // position 8. Temporary = true lets Office drop it when Outlook closes.
            _obdaDorMenu = (CommandBarPopup)menuBar.Controls.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, menuBar.Controls.Count + 1, true);
            _obdaDorMenu.Caption = Constants.OUTLOOK2007_COMMANDBAR_CAPTION;
            _obdaDorMenu.Tag = Constants.OUTLOOK2007_COMMANDBAR_MENU_TAG;

            _sendLinkButton = AddMenuButton(Constants.OUTLOOK2007_COMMANDBAR_CREATE_LINK, createLinkButton_Click);
            _startLivePitchButton = AddMenuButton(Constants.OUTLOOK2007_COMMANDBAR_START_LIVE_PITCH, startLivePitchButton_Click);
            _notificationsButton = AddMenuButton(Constants.OUTLOOK2007_COMMANDBAR_NOTIFICATION_CENTER, notificationsButton_Click);
            _settingsButton = AddMenuButton(Constants.OUTLOOK2007_COMMANDBAR_SETTINGS, settingsButton_Click);

            _obdaDorMenu.Visible = true;
        }

        private CommandBarButton AddMenuButton(string caption, _CommandBarButtonEvents_ClickEventHandler click)
        {
            // With no Before position, each button is appended, so the menu lists them in the
            // order of the calls above.
            var button = (CommandBarButton)_obdaDorMenu.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
            button.Caption = caption;
            // Caption-only style: the button shows its text and no icon.
            button.Style = MsoButtonStyle.msoButtonCaption;
            button.Click += click;
            button.Visible = true;
            return button;
        }
    }
}
