/*
 * Holds one mail recipient: address, display name and type, all set by the constructor; only the
 * type can change afterwards.
 */
namespace ObdaDor.OutlookAddin.Proxy
{
	public class Recipient
	{
		public Recipient(RecipientType type, string emailAddress, string recipientName)
		{
			EmailAddress = emailAddress;
			RecipientName = recipientName;
			Type = type;
		}

		public string EmailAddress { get; private set; }

		public string RecipientName { get; private set; }

		public RecipientType Type { get; set; }
	}
}
