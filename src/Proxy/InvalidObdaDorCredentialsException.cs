using System;
using ObdaDor.OutlookAddin.Util;

namespace ObdaDor.OutlookAddin.Proxy
{
	[Serializable]
	public class InvalidObdaDorCredentialsException : Exception
	{
		public InvalidObdaDorCredentialsException()
			: base("The current ObdaDor credentials are invalid.")
		{
			Logger.Error(this);
		}

		/// <summary>
		/// The detail text is appended after a space. An empty message still leaves a trailing
		/// space.
		/// </summary>
		public InvalidObdaDorCredentialsException(string message)
			: base(string.Format("{0} {1}", "The current ObdaDor credentials are invalid.", message))
		{
			Logger.Error(this);
		}
	}
}
