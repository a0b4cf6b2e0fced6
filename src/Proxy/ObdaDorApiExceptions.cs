/*
 * Two exceptions for API failures, each logged when built: one carries the server message as it
 * is, the other formats the missing field names into ErrorMessage.MISSING_FIELD_FORMAT.
 */
using System;
using ObdaDor.OutlookAddin.Util;

namespace ObdaDor.OutlookAddin.Proxy
{
	[Serializable]
	public class ObdaDorApiException : Exception
	{
		public ObdaDorApiException(string message)
			: base(message)
		{
			Logger.Error(this);
		}
	}

	[Serializable]
	public class ObdaDorApiMissingFieldException : Exception
	{
		/// <summary>
		/// For fields "name" and "email" the format receives "name,email"; the names are joined
		/// with a comma and no space.
		/// </summary>
		public ObdaDorApiMissingFieldException(params string[] missingFields)
			: base(string.Format(ErrorMessage.MISSING_FIELD_FORMAT, string.Join(",", missingFields)))
		{
			Logger.Error(this);
		}
	}
}
