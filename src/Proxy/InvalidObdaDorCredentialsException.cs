/*
 * Exception for rejected credentials whose message always starts with
 * ErrorMessage.INVALID_CREDENTIALS, optionally followed by a space and extra text; each instance
 * is logged when built.
 */
using System;
using ObdaDor.OutlookAddin.Util;

namespace ObdaDor.OutlookAddin.Proxy
{
	[Serializable]
	public class InvalidObdaDorCredentialsException : Exception
	{
		public InvalidObdaDorCredentialsException()
			: base(ErrorMessage.INVALID_CREDENTIALS)
		{
			Logger.Error(this);
		}

		public InvalidObdaDorCredentialsException(string message)
			: base(string.Format("{0} {1}", ErrorMessage.INVALID_CREDENTIALS, message))
		{
			Logger.Error(this);
		}
	}
}
