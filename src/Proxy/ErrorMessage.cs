/*
 * Error texts; MISSING_FIELD_FORMAT is a format string whose {0} takes the list of missing fields.
 */
namespace ObdaDor.OutlookAddin.Proxy
{
    public class ErrorMessage
    {
        public const string INVALID_CREDENTIALS = "The current ObdaDor credentials are invalid.";
        public const string MISSING_FIELD_FORMAT = "Missing the following required fields: {0}";
    }
}
