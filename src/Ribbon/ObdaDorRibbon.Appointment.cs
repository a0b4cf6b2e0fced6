/*
 * Handles the appointment ribbon: clicks for adding meeting info, adding a customer, starting a
 * meeting and cancelling one, plus callbacks that decide which of these controls are visible. Each
 * click handler first calls LoginIfNotConnected and stops when it returns false. The work is
 * passed to the appointment ribbon helper created in Ribbon_Load, to the meeting models kept in
 * the add-in's ObdaDorMeetingInfo map, or to the add-in's StartMeeting object. The
 * IsObdaDorMeeting flag on StartMeeting also drives the visibility rules.
 */
using System;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using ObdaDor.OutlookAddin.Ribbon.RibbonHelpers;
using ObdaDor.OutlookAddin.Util;
using System.Windows;
using ObdaDor.OutlookAddin.Appointment;

namespace ObdaDor.OutlookAddin.Ribbon
{
    public partial class ObdaDorRibbon
    {
       
        public void ObdaDorMeetingInfo_Click(IRibbonControl control)
        {
            if (!Globals.ThisAddIn.LoginIfNotConnected())
            {
                return;
            }
            Logger.Info("ObdaDorMeetingInfo_Click");
            _appointmentRibbonHelper.AddObdaDorMeeting(control);
        }

        public void AddCustomer_Click(IRibbonControl control)
        {
            if (!Globals.ThisAddIn.LoginIfNotConnected())
            {
                return;
            }

            var currentAppointmentItem = Appointment.AppointmentUtils.GetAppointmentItem(control);
            // Only a meeting that is already scheduled can get a customer. The model is looked up
            // with the item's id as a string key, and an id with no stored model does nothing.
            if (Appointment.AppointmentUtils.IsCurrentCsMeetingScheduled(currentAppointmentItem))
            {
                var appointmentItem = Appointment.AppointmentUtils.GetAppointmentItem(control);
                bool newMeeting;
                var id = Globals.ThisAddIn.ObjGenerator.GetId(appointmentItem, out newMeeting);
                if (Globals.ThisAddIn.ObdaDorMeetingInfo.ContainsKey(id.ToString()))
                {
                    AddMeetingModel meetingModel = Globals.ThisAddIn.ObdaDorMeetingInfo[id.ToString()];
                    meetingModel.ShowAddCustomer(false);
                }
            }

        }


        public void StartMeeting_Click(IRibbonControl control)
        {
            if (!Globals.ThisAddIn.LoginIfNotConnected())
            {
                return;
            }
            Globals.ThisAddIn.StartMeeting.LaunchMeeting(control);
        }

        public void CancelMeeting_Click(IRibbonControl control)
        {
            if (!Globals.ThisAddIn.LoginIfNotConnected())
            {
                return;
            }
            var inspector = control.Context as Inspector;
            if (inspector == null)
            {
                return;
            }

            var appointmentItem = inspector.CurrentItem as AppointmentItem;
            if (appointmentItem == null)
            {
                return;
            }

            // The prompt appears only when the body or the location holds text; an appointment
            // with both empty is left as it is, and no dialog is shown.
            if (!string.IsNullOrEmpty(appointmentItem.Body) || !string.IsNullOrEmpty(appointmentItem.Location))
            {
                var result = MessageBox.Show(
                    Constants.OVERWRITE_CLERSLIDE_MEETING_BODY,
                    "Warning", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.Yes)
                {
                    _appointmentRibbonHelper.ClearMeetingItemInfo(appointmentItem);
                }
            }
        }

        /// <summary>
        /// Visibility traced per id. AddCustomer shows only when the meeting is scheduled and not
        /// being updated. ObdaDorMeetingInfo shows only when the meeting is neither scheduled nor
        /// an ObdaDor meeting. CancelMeeting shows when scheduled, unless IsObdaDorMeeting is set.
        /// Any other id shows when scheduled or when IsObdaDorMeeting is set.
        /// </summary>
        public Boolean NewMeetingControlsVisibility(IRibbonControl control)
        {
            var currentAppointmentItem = Appointment.AppointmentUtils.GetAppointmentItem(control);
            bool isMeetingUpdate = Appointment.AppointmentUtils.IsCurrentCsMeetingUpdating(currentAppointmentItem);
            var isMeetingScheduled = Appointment.AppointmentUtils.IsCurrentCsMeetingScheduled(currentAppointmentItem);

            if (control.Id == "AddCustomer")
            {
                if (isMeetingUpdate)
                {
                    return false;
                }
            }

            // Example: CancelMeeting with IsObdaDorMeeting true returns false here, even if the
            // meeting is scheduled.
            if(((control.Id == "ObdaDorMeetingInfo") && (isMeetingScheduled != false)) || ((control.Id == "CancelMeeting") && Globals.ThisAddIn.StartMeeting.IsObdaDorMeeting))
            {
                return false;
            }

            if ((control.Id == "ObdaDorMeetingInfo") && (isMeetingScheduled == false) && (!Globals.ThisAddIn.StartMeeting.IsObdaDorMeeting))
            {
                return true;
            }

            // AddCustomer reaches this point only when not updating, and the AddCustomer exclusion
            // leaves it visible only if the meeting is scheduled.
            if ((control.Id != "ObdaDorMeetingInfo") && ((isMeetingScheduled != false) || (Globals.ThisAddIn.StartMeeting.IsObdaDorMeeting && control.Id != "AddCustomer")))
            {
                return true;
            }

            return false;
        }

        public Boolean StartMeetingControlsVisibility(IRibbonControl control)
        {
            // Start-meeting controls follow IsObdaDorMeeting alone, whatever appointment is in
            // context.
            return Globals.ThisAddIn.StartMeeting.IsObdaDorMeeting;
        }
    }
}
