/*
 * Recognises appointments that have a handler address among their recipients and starts a live
 * meeting for them. DetectObdaDorMeeting only sets a flag and refreshes the ribbon. LaunchMeeting
 * collects the recipient addresses, sends them to the proxy and opens the returned meeting URL
 * with its default handler.
 */
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObdaDor.OutlookAddin.Appointment
{
    public class StartMeeting
    {
        public bool IsObdaDorMeeting { get; private set; }

        public void DetectObdaDorMeeting(AppointmentItem appointmentItem)
        {
            IsObdaDorMeeting = false;

            ExchangeUser recipientUser;
            string recipientEmail;

            foreach (Recipient recipient in appointmentItem.Recipients)
            {
                recipientUser = recipient.AddressEntry.GetExchangeUser();
                // Exchange entries are resolved to their primary SMTP address; other recipients
                // use the address as given.
                recipientEmail = recipientUser != null ? recipientUser.PrimarySmtpAddress : recipient.Address;

                if (AppointmentUtils.IsHandlerEmail(recipientEmail))
                {
                    IsObdaDorMeeting = true;
                    AppointmentUtils.InvalidateAddMeetingCtrl();
                    break;
                }
            }
        }

        public void LaunchMeeting(IRibbonControl control)
        { 
            var appointmentItem = AppointmentUtils.GetAppointmentItem(control);

            var recipientMails = this.GetRecipientMails(appointmentItem);

            // Null means a handler address carries a different user ID. An empty list is not null,
            // so it is still sent to the proxy.
            if (recipientMails == null)
            {
                MessageBox.Show("Meeting was requested by other ObdaDor user.", "Start Meeting");
                return;
            }

            var meetingInfoJson = Globals.ThisAddIn.ObdaDorProxy.StartMeeting(recipientMails);

            dynamic meetingInfo = JsonConvert.DeserializeObject(meetingInfoJson);

            if(meetingInfo != null)
            {
                JArray errors = meetingInfo.errors;

                // Only an empty errors array counts as success, and the URL is then read from
                // result.livePitchUrl.
                if (!errors.HasValues)
                {
                    string meetingUrl = meetingInfo.result.livePitchUrl;
                    Process.Start(meetingUrl);
                } 
                else
                {                   
                    AppointmentUtils.LogAddMeetingErrors(errors);
                }
            }
        }

        /// <summary>
        /// Returns every recipient's address, handler addresses included. It returns null as soon
        /// as a handler address carries a user ID that differs from CredentialCache.GetUserVid().
        /// </summary>
        private List<string> GetRecipientMails(AppointmentItem appointmentItem)
        {
            var mails = new List<string>();

            ExchangeUser recipientUser;
            string recipientEmail;

            foreach (Recipient recipient in appointmentItem.Recipients)
            {
                recipientUser = recipient.AddressEntry.GetExchangeUser();
                recipientEmail = recipientUser != null ? recipientUser.PrimarySmtpAddress : recipient.Address;

                if (AppointmentUtils.IsHandlerEmail(recipientEmail))
                {
                    var userId = AppointmentUtils.GetUserId(recipientEmail);

                    if (userId != Globals.ThisAddIn.CredentialCache.GetUserVid())
                    {
                        return null;
                    }
                }

                mails.Add(recipientEmail);
            }

            return mails;
        }
    }
}
