/*
 * Builds the start and end strings of an Outlook appointment in the form "year-month-day HH:mm:ss
 * ±hhmm", along with a time zone ID and a flag for meetings over six hours. All the work runs
 * once, in the constructor. It checks the duration, reads each offset from its zone display name,
 * shifts both offsets for daylight saving, and moves the end time into the start zone when the two
 * offsets differ. Any exception is logged and leaves the properties only as far as they were set,
 * so StartTime and EndTime can stay null.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using Microsoft.Office.Interop.Outlook;
using ObdaDor.OutlookAddin.Util;


namespace ObdaDor.OutlookAddin.Appointment
{
    public class AppointmentTime
    {
        public string UserTimezoneId { get; private set; }
        public string StartTime { get; private set; }
        public string EndTime { get; private set; }
        public bool IsExceededMeetingLimit { get; private set; }

        public AppointmentTime(AppointmentItem appointmentItem)
        {
            SetAppointmentTime(appointmentItem);
        }

        private void SetAppointmentTime(AppointmentItem appointmentItem)
        {
            try
            {
                // This runs before any time parsing, so the six-hour warning still appears even if
                // a later step throws.
                IsExceededMeetingLimit = CheckMeetingDuration(appointmentItem.Duration);

                // Clearing the cache makes TimeZoneInfo.Local reflect the current system zone
                // rather than a value cached earlier in the process.
                TimeZoneInfo.ClearCachedData();
                UserTimezoneId = TimeZoneInfo.Local.StandardName;

                //the pattern describing the time zone offset
                var regex = new Regex(@"(\+|-)?\d+\:\d+");
                // Takes the "+hh:mm" part of the zone display name and drops the colon, e.g.
                // "(UTC+02:00) ..." gives "+0200"; a name with no offset, e.g. "(UTC) ...", is a
                // zero-offset zone and gives "+0000".
                var offset = regex.Match(appointmentItem.StartTimeZone.Name).Value.Replace(@":", "");
                var endOffset = regex.Match(appointmentItem.EndTimeZone.Name).Value.Replace(@":", "");
                if (offset.Length == 0) offset = "+0000";
                if (endOffset.Length == 0) endOffset = "+0000";

                offset = this.FormatToDaylightSavingTime(appointmentItem, offset);
                endOffset = this.FormatToDaylightSavingTime(appointmentItem, endOffset);

                var endTime = appointmentItem.EndInEndTimeZone;

                var offsetLocalNumber = int.Parse(offset);
                var endOffsetLocalNumber = int.Parse(endOffset);

                // Both branches set the start zone ID, so the local standard name set above
                // remains only if an exception stops the method before this point.
                if (offsetLocalNumber == endOffsetLocalNumber)
                {
                    UserTimezoneId = appointmentItem.StartTimeZone.ID;
                }

                // When the offsets differ, the end time is re-expressed in the start zone and
                // labelled with the start offset. For example, an end of 10:00 in a UTC+00:00 zone
                // becomes 12:00 for a UTC+02:00 start zone without daylight saving.
                if (offsetLocalNumber != endOffsetLocalNumber)
                {
                    UserTimezoneId = appointmentItem.StartTimeZone.ID;
                    endOffset = offset;
                    endTime = TimeZoneInfo.ConvertTime(appointmentItem.EndInEndTimeZone,
                        TimeZoneInfo.FindSystemTimeZoneById(appointmentItem.EndTimeZone.ID),
                        TimeZoneInfo.FindSystemTimeZoneById(UserTimezoneId));
                }

                var startTimeString = appointmentItem.StartInStartTimeZone.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                // The date comes from the start-zone time, like the clock time, and is not
                // zero-padded, e.g. "2024-3-5".
                var startDateString = appointmentItem.StartInStartTimeZone.Year + @"-" +
                                      appointmentItem.StartInStartTimeZone.Month + @"-" + appointmentItem.StartInStartTimeZone.Day;

                var endTimeString = endTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                var endDateString = endTime.Year + @"-" +
                                    endTime.Month + @"-" + endTime.Day;

                StartTime = startDateString + @" " + startTimeString + @" " + offset;
                EndTime = endDateString + @" " + endTimeString + @" " + endOffset;

            }
            catch (System.Exception ex)
            {
                Logger.Error(@"AppointmentTime: " + ex);
            }
        }

        /// <summary>
        /// Adds one hour to a ±hhmm offset when the start time falls in daylight saving time of the
        /// start zone; both offsets are judged by the start time, not the end. For example, "+0200"
        /// parses to 200, becomes 300 and is written "+0300", while "-0500" becomes "-0400". The
        /// two-section format keeps an explicit sign, and zero prints as "+0000".
        /// </summary>
        private string FormatToDaylightSavingTime(AppointmentItem appointmentItem, string timeZone)
        {
            var startTimeZone = TimeZoneInfo.FindSystemTimeZoneById(appointmentItem.StartTimeZone.ID);
            bool isDaylightSaving = startTimeZone.IsDaylightSavingTime(appointmentItem.StartInStartTimeZone);

            if (isDaylightSaving)
            {
                int offset = int.Parse(timeZone);
                offset = offset + 100;
                return offset.ToString("+0000;-0000");
            }

            return timeZone;
        }

        /// <summary>
        /// Duration is in minutes, so 360 is six hours: exactly 360 passes, while 361 shows a modal
        /// message box and returns true.
        /// </summary>
        private bool CheckMeetingDuration(int duration)
        {
            if (duration > 360)
            {
                MessageBox.Show("ObdaDor scheduled meetings are limited to 6 hours in duration.", "ObdaDor Meeting", MessageBoxButton.OK);
                return true;
            }

            return false;
        }
    }
}
