/*
 * Static helpers shared by the appointment code: finding the appointment behind a ribbon click,
 * parsing handler addresses, reading per-meeting state kept on the add-in, logging server errors
 * and refreshing ribbon controls. The address parsers go through IsHandlerEmail first, so a
 * malformed or null address yields an empty string instead of an exception.
 */
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using ObdaDor.OutlookAddin.Util;
using System.Text.RegularExpressions;

namespace ObdaDor.OutlookAddin.Appointment
{
    public class AppointmentUtils
    {
        /// <summary>
        /// Uses the inspector of the clicked ribbon control. With no control, or a context that is
        /// not an inspector, it opens a new meeting window instead. It returns null when the
        /// inspector's item is not an appointment or when any step throws.
        /// </summary>
        public static AppointmentItem GetAppointmentItem(Microsoft.Office.Core.IRibbonControl control)
        {
            try
            {
                AppointmentItem appointmentItem;

                Inspector inspector = null;

                if (control != null)
                {
                    inspector = control.Context as Inspector;
                }

                if (inspector == null)
                {
                    appointmentItem =
                        (AppointmentItem)Globals.ThisAddIn.Application.CreateItem(OlItemType.olAppointmentItem);
                    //Set meeting status to be able to invoke save prompt dialog
                    appointmentItem.MeetingStatus = OlMeetingStatus.olMeeting;
                    appointmentItem.Display(false);
                }
                else
                    appointmentItem = inspector.CurrentItem as AppointmentItem;

                return appointmentItem;
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex);
            }

            return null;
        }

        public static bool IsHandlerEmail(string handlerEmail)
        {
            try
            {
                // The address must start with "cs-", then two 20-character alphanumeric blocks
                // separated by hyphens, then "-handler@". A null address throws inside
                // Regex.IsMatch and ends up as false.
                return Regex.IsMatch(handlerEmail, @"^cs-[a-zA-Z0-9]{20}-[a-zA-Z0-9]{20}-handler@");
            }
            catch(System.Exception ex)
            {
                Logger.Error("Unable to validate mail: " + handlerEmail + ", " + ex);
                return false;
            }
        }

        public static string GetInviteVid(string handlerEmail)
        {
            if (IsHandlerEmail(handlerEmail))
            {
                // This takes the first hyphen-bounded 20-character block, which is the first of
                // the two; for "cs-A…-B…-handler@…" it returns the A block.
                return Regex.Match(handlerEmail, @"-([a-zA-Z0-9]{20})-").Groups[1].Value;
            }

            return string.Empty;
            
        }

        public static string GetUserId(string handlerEmail)
        {
            if (IsHandlerEmail(handlerEmail))
            {
                // Anchoring on "-handler@" picks the second block, so the same example returns the
                // B block.
                return Regex.Match(handlerEmail, @"-([a-zA-Z0-9]{20})-(handler@)").Groups[1].Value;
            }

            return string.Empty;
        }

        public static bool IsCurrentCsMeetingUpdating(AppointmentItem appItem)
        {
            var isNew = false;
            // The out flag is ignored here, and only the key string is used for the lookup. A
            // missing entry counts as false.
            var appKey = Globals.ThisAddIn.ObjGenerator.GetId(appItem, out isNew).ToString();

            return Globals.ThisAddIn.ObdaDorMeetingInfo.ContainsKey(appKey)
                           && Globals.ThisAddIn.ObdaDorMeetingInfo[appKey].IsMeetingUpdating;
        }

        public static bool IsCurrentCsMeetingScheduled(AppointmentItem appItem)
        {
            var isNew = false;
            var appKey = Globals.ThisAddIn.ObjGenerator.GetId(appItem, out isNew).ToString();

            return Globals.ThisAddIn.ObdaDorMeetingInfo.ContainsKey(appKey)
                           && Globals.ThisAddIn.ObdaDorMeetingInfo[appKey].IsMeetingScheduled;
        }

        public static void LogAddMeetingErrors(JArray errors)
        {
            foreach (var error in errors)
            {
                Logger.Error("Can't add meeting info: " + error);
            }
        } 

        public static void InvalidateAddMeetingCtrl()
        {
            // Invalidating these controls makes Office call their callbacks again, so they are
            // redrawn with fresh state.
            Globals.ThisAddIn.RibbonUi.InvalidateControl("ObdaDorMeetingInfo");
            Globals.ThisAddIn.RibbonUi.InvalidateControl("AddCustomer");
            Globals.ThisAddIn.RibbonUi.InvalidateControl("StartMeeting");
            Globals.ThisAddIn.RibbonUi.InvalidateControl("CancelMeeting");
        }
    }
}
