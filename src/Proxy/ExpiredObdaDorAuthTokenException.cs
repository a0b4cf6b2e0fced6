/*
 * Exception for an expired auth token; each construction is logged.
 */
using System;
using ObdaDor.OutlookAddin.Util;

namespace ObdaDor.OutlookAddin.Proxy
{
	[Serializable]
	public class ExpiredObdaDorAuthTokenException : Exception
	{
		public ExpiredObdaDorAuthTokenException()
		{
			Logger.Error(this);
		}
	}
}
