/*
 * A notification record read from the service, compared by Id alone: two instances with the same
 * Id are equal even when their other fields differ, and they hash alike.
 */
using System;

namespace ObdaDor.OutlookAddin.Entities.Proto
{
    /// <summary>
    /// One notification from the service. Two notifications are the same when their ids match.
    /// </summary>
    public class Notification
    {
        /// <summary>
        /// Members take the values 0 to 4 in declared order, so inserting or reordering members
        /// changes the number of each one after it.
        /// </summary>
        public enum Type
        {
            EMAIL_MESSAGE_VIEWED,
            PITCH_VIEWED,
            OFFLINE_EMAIL_VIEWED,
            OFFLINE_PITCH_VIEWED,
            DATA_MESSAGE_VIEWED
        }

        public string Id { get; set; }
        public Type NotificationType { get; set; }
        public DateTime CreatedOn { get; set; }
        public bool Viewed { get; set; }
        public string Name { get; set; }
        public string Subject { get; set; }
        public string CompanyName { get; set; }
        public string RecipientName { get; set; }
        public string RecipientEmail { get; set; }
        public string UserVid { get; set; }

        /// <summary>
        /// Two notifications whose Ids are both null are equal; a null argument or one that is not
        /// a Notification gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Notification;
            return other != null && Id == other.Id;
        }

        /// <summary>
        /// A null Id hashes to 0, so equal notifications always share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return Id == null ? 0 : Id.GetHashCode();
        }
    }
}
