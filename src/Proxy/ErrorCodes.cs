/*
 * String error codes; REQUIRED_FIELD holds the text INVALID_FIELD.
 */
namespace ObdaDor.OutlookAddin.Proxy
{
    public class ErrorCodes
    {
        public const string INVALID_USER = "INVALID_USER";
        public const string EXPIRED_TOKEN = "EXPIRED_TOKEN";
        public const string REQUIRED_FIELD = "INVALID_FIELD";
    }
}
