/*
 * Supplies ribbon icons. GetImage maps a control id to an icon from the project resources and
 * converts it to a new Bitmap on every call. Several ids share one icon, such as the inspector and
 * inline forms of the same button. For settings and notifications the picture depends on add-in
 * state, so those controls change icon when the ribbon asks again after that state changes.
 */
using System.Drawing;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using ObdaDor.OutlookAddin.Properties;
using ObdaDor.OutlookAddin.Ribbon.RibbonHelpers;
using ObdaDor.OutlookAddin.Util;
using ObdaDor.OutlookAddin.Appointment;

namespace ObdaDor.OutlookAddin.Ribbon
{
    public partial class ObdaDorRibbon
    {
        public Bitmap GetImage(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "addTemplate":
                case "addTemplateInline":
                    return new Bitmap(Resources.insert_template.ToBitmap());
                case "createLink":
                case "newCreateLink":
                case "createLinkInline":
                    return new Bitmap(Resources.create_link.ToBitmap());
                case "selectCompany":
                case "selectCompanyInline":
                    return new Bitmap(Resources.addcompany.ToBitmap());
                case "ObdaDorMeetingInfo":
                case "AddMeetingTop":
                    
                    // Fetching this image also calls InvalidateAddMeetingCtrl, so loading the
                    // add-meeting icon has a side effect on that control.
                    Appointment.AppointmentUtils.InvalidateAddMeetingCtrl();
                    return new Bitmap(Resources.add_meeting.ToBitmap());
                case "AddCustomer":
                    return new Bitmap(Resources.add_company.ToBitmap());
                case "StartMeeting":
                    return new Bitmap(Resources.start_meeting.ToBitmap());
                case "CancelMeeting":
                    return new Bitmap(Resources.cancel_meeting.ToBitmap());
                case "trackInline":
                    return new Bitmap(Resources.tracking.ToBitmap());
                case "startLivePitch":
                    return new Bitmap(Resources.start_pitch.ToBitmap());
                case "scheduleLivePitch":
                    return new Bitmap(Resources.schedule_pitch.ToBitmap());
                case "userSettings":
                    // The settings_update icon shows only while an update is available and
                    // settings have not been opened since. DoUserSettings sets IsSettingsClicked
                    // and invalidates userSettings to switch back to the plain icon.
                    if ((Globals.ThisAddIn.IsUpdateAvailable()) && (!Globals.ThisAddIn.Settings.UserSettings.IsSettingsClicked))
                        return new Bitmap(Resources.settings_update.ToBitmap());
                    else
                    {
                        return new Bitmap(Resources.settings.ToBitmap());
                    }
                case "notifications":
                    // The notifications icon is used when there are no unread notifications, and
                    // notifications_read when there are.
                    if (!Globals.ThisAddIn.AreThereUnreadNotifications())
                        return new Bitmap(Resources.notifications.ToBitmap());
                    else
                        return new Bitmap(Resources.notifications_read.ToBitmap());
                case "obdaDorGroup":
                case "obdaDorInlineMailGroup":
                case "obdaDorMailGroup":
                case "obdaDorAppointmentGroup":
                    return new Bitmap(Resources.collapsed_cs.ToBitmap());
                // Ids not listed get null, so those controls get no image from this callback.
                default:
                    return null;
            }
        }

    }
}
