/*
 * Holds the state for putting service meeting info into an Outlook appointment and the customer
 * chosen for it. AddMeetingInfo asks before overwriting a non-empty body or location, then fetches
 * a JSON reply from the proxy. When the reply's errors array is empty, it stores the description,
 * email and the invite id taken from the email, writes the body and turns the item into a meeting.
 * The customer comes from the AddCustomer dialog, run on the UI thread by ShowAddCustomer; its
 * results are copied back after it closes and read through GetCompanyName, GetCompanyId and
 * IsMarkedAsInternal.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using ObdaDor.OutlookAddin.Appointment.AddCustomer;
using ObdaDor.OutlookAddin.Util;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObdaDor.OutlookAddin.Appointment
{
    public class AddMeetingModel
    {
        /// <summary>
        /// Static, so threads calling ShowAddCustomer on any instance show the dialog one at a
        /// time.
        /// </summary>
        private static readonly object AddCustomerDialogLock = new object();
        public string Description { get; private set; }
        public string InviteVid { get; private set; }
        public string CompanyId { get; private set; }
        public string ObdaDorEmail { get; private set; }
        public bool IsMeetingScheduled { get; set; }
        public bool IsMeetingCanceled { get; private set; }
        public bool IsMeetingUpdating { get; set; }

        private string _companyName;
        private AddCustomer.AddCustomer _addCustomer;
        private bool _isMarkedAsInternal;


        /// <summary>
        /// Returns false when the user declines the overwrite, the reply lists errors, or anything
        /// throws; a null item still gets Description and InviteVid set and returns true.
        /// </summary>
        public bool AddMeetingInfo(AppointmentItem appointmentItem)
        {
            if (ShouldContinueOverwriteMessage(appointmentItem) == false)
            {
                return false;
            }
            try
            {
                var meetingInfoJson = Globals.ThisAddIn.ObdaDorProxy.AddMeeting();
                // The reply is read dynamically as an object with an errors array and a result
                // holding email and description.
                dynamic meetingInfo = JsonConvert.DeserializeObject(meetingInfoJson);


                JArray errors = meetingInfo.errors;
                if (!errors.HasValues)
                {
                    string email = meetingInfo.result.email;
                    SetInviteVid(email);

                    Description = meetingInfo.result.description;

                    if (appointmentItem != null)
                    {
                        ObdaDorEmail = email;
                        appointmentItem.Body = Description;
                        InviteAttendees(appointmentItem);
                    }
                }
                else
                {
                    // Error responses are logged, and no meeting info was added.
                    AppointmentUtils.LogAddMeetingErrors(errors);
                    return false;
                }
            }
            catch (System.Exception e)
            {
                Logger.Error("Can't add meeting info: " + e);
                return false;
            }
            // Runs after success, clearing the customer choice for the next meeting.
            ResetMeetingInfo();
            return true;
        }

        private void ResetMeetingInfo()
        {
            CompanyId = null;
            // Also marks the meeting as scheduled, since this only runs after info was added.
            IsMeetingScheduled = true;
            _companyName = null;
            _isMarkedAsInternal = false;
        }

        public string GetCompanyName()
        {
            if (string.IsNullOrEmpty(_companyName))
            {
                // Blocks until the dialog closes, with the save button labelled for sending. The
                // internal mark then wins over any name, and a name still empty gives the
                // placeholder.
                ShowAddCustomer(true);
            }
            if (_isMarkedAsInternal) return "Internal";
            return !string.IsNullOrEmpty(_companyName) ? _companyName : "(Company Not Entered)";
        }

        public string GetCompanyId()
        {
            // An internal meeting reports no id, even if one was stored from the dialog.
            return _isMarkedAsInternal ? null : CompanyId;
        }

        public string IsMarkedAsInternal()
        {
            // Gives lowercase "true" or "false".
            return _isMarkedAsInternal.ToString().ToLower();
        }

        public void ShowAddCustomer(bool isItemSending = false)
        {
            // Cleared first so a failed run leaves no dialog from an earlier call.
            _addCustomer = null;
            try
            {
                lock (AddCustomerDialogLock)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        _addCustomer = new AddCustomer.AddCustomer();
                        _addCustomer.SetSavedData(_companyName, CompanyId, _isMarkedAsInternal);
                        if (isItemSending)
                        {
                            _addCustomer.SaveBtn.Content = "Save & Send";
                        }
                        _addCustomer.ShowDialog();
                        // Read inside the same Invoke, so the results are copied before
                        // ShowAddCustomer returns; if anything throws first, the earlier values
                        // stay.
                        InitializeMeetingInfo(_addCustomer);
                    });
                }
            }
            catch (System.Exception e)
            {
                Logger.Error(e);
            }
        }

        private void InitializeMeetingInfo(AddCustomer.AddCustomer addCustomer)
        {
            // All four values are copied even after Cancel, which keeps the values the dialog was
            // given, so an earlier choice survives.
            IsMeetingCanceled = addCustomer.Canceled;
            _isMarkedAsInternal = addCustomer.IsInternal;
            _companyName = addCustomer.CompanyName;
            CompanyId = addCustomer.CompanyId;
        }

        private bool ShouldContinueOverwriteMessage(AppointmentItem appointmentItem)
        {
            if (appointmentItem != null)
            {
                // A non-blank location also counts as content to overwrite; any answer but Yes
                // stops the add.
                if (!string.IsNullOrWhiteSpace(appointmentItem.Body) || !(string.IsNullOrWhiteSpace(appointmentItem.Location)))
                {
                    var yesNo = MessageBox.Show(Constants.OVERWRITE_APPOINTMENT, "Warning", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    return yesNo == MessageBoxResult.Yes;
                }
            }
            return true;
        }

        private void InviteAttendees(AppointmentItem appointmentItem)
        {
            if (appointmentItem != null && appointmentItem.MeetingStatus != OlMeetingStatus.olMeeting)
            {
                appointmentItem.MeetingStatus = OlMeetingStatus.olMeeting;
            }
        }

        /// <summary>
        /// Takes the second dash-separated part, so "x-42-y" gives "42"; with no dash the index
        /// fails, the error is logged and InviteVid keeps its old value.
        /// </summary>
        private void SetInviteVid(string email)
        {
            try
            {
                var substrings = email.Split('-');
                InviteVid = substrings[1];
            }
            catch (System.Exception e)
            {
                Logger.Error("Unable to get inviteVID from mail: " + email + ", " + e);
            }
        }
    }
}
