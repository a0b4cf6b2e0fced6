/*
 * Plain data classes for a meeting invite and its attendees, with public lowercase fields holding
 * strings; seqNo starts at "1", status at "ACTIVE" and attendees as an empty list to fill.
 */
using System.Collections.Generic;

namespace ObdaDor.OutlookAddin.Appointment.ApiHelpers
{
    public class InviteUsersInfo
    {
        public string seqNo = "1";
        public string companyName;
        public string companyID;
        public List<Attendees> attendees = new List<Attendees>();
        public string title;
        public string description;
        public string timezoneId;
        public string startTime;
        public string endTime;
        public string status = "ACTIVE";
        public string accessCode;
        public string isInternal;
    }

    public class Attendees
    {
        public string email;
        public string fullName;
    }
}
