using ObdaDor.OutlookAddin.Appointment;
using ObdaDor.OutlookAddin.Util;
using Microsoft.Office.Interop.Outlook;
using System;

namespace ObdaDor.OutlookAddin.Ribbon.RibbonHelpers
{
    public class AppointmentRibbonHelper
    {
        /// <summary>
        /// Asks the service for the meeting info, writes it into the appointment (the ribbon's
        /// or a new one) and keeps the model under the appointment's generated id. The handler
        /// address is invited so the meeting is known as an ObdaDor meeting.
        /// </summary>
        public void AddObdaDorMeeting(Microsoft.Office.Core.IRibbonControl control)
        {
            AppointmentItem appointmentItem = AppointmentUtils.GetAppointmentItem(control);
            if (appointmentItem == null)
            {
                return;
            }
            var meetingModel = new AddMeetingModel();
            if (!meetingModel.AddMeetingInfo(appointmentItem))
            {
                return;
            }
            if (!string.IsNullOrEmpty(meetingModel.ObdaDorEmail))
            {
                appointmentItem.Recipients.Add(meetingModel.ObdaDorEmail);
            }
            bool addedNow;
            long id = Globals.ThisAddIn.ObjGenerator.GetId(appointmentItem, out addedNow);
            Globals.ThisAddIn.ObdaDorMeetingInfo[id.ToString()] = meetingModel;
            AppointmentUtils.InvalidateAddMeetingCtrl();
        }

        /// <summary>
        /// Empties the body and location, removes the handler invitee, drops the stored meeting
        /// info and refreshes the add-meeting control; an error is logged, not thrown.
        /// </summary>
        public void ClearMeetingItemInfo(Microsoft.Office.Interop.Outlook.AppointmentItem appointmentItem)
        {
            try
            {
                appointmentItem.Body = string.Empty;
                appointmentItem.Location = string.Empty;
                // The handler invitee is what makes the meeting an ObdaDor meeting.
                for (var i = appointmentItem.Recipients.Count; i >= 1; i--)
                {
                    if (AppointmentUtils.IsHandlerEmail(appointmentItem.Recipients[i].Address))
                    {
                        appointmentItem.Recipients[i].Delete();
                    }
                }
                RemoveAppointmentItem(appointmentItem);
                AppointmentUtils.InvalidateAddMeetingCtrl();
            }
            catch (System.Exception ex)
            {
                Logger.Error("Can't clear created meeting info: " + ex);
            }
        }

        /// <summary>
        /// For a meeting request, the stored info is keyed by its associated appointment, so that
        /// appointment is fetched without creating one.
        /// </summary>
        public void AppointmentItem_Close()
        {
            Inspector insp = Globals.ThisAddIn.Application.ActiveInspector();
            if (insp.CurrentItem is AppointmentItem)
            {
                AppointmentItem appointmentItem = insp.CurrentItem as AppointmentItem;
                RemoveAppointmentItem(appointmentItem);
            }
            else if (insp.CurrentItem is MeetingItem)
            {
                MeetingItem meetingItem = insp.CurrentItem as MeetingItem;
                RemoveAppointmentItem(meetingItem.GetAssociatedAppointment(false));
            }
        }        

        private void RemoveAppointmentItem(AppointmentItem appointmentItem)
        {
            bool addedNow;
            // Entries in ObdaDorMeetingInfo are keyed by the generated id as a string.
            long id = Globals.ThisAddIn.ObjGenerator.GetId(appointmentItem, out addedNow);
            if (Globals.ThisAddIn.ObdaDorMeetingInfo.ContainsKey(id.ToString()))
            {
                Globals.ThisAddIn.ObdaDorMeetingInfo.Remove(id.ToString());
            }
        }
    }
}
