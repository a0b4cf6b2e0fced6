/*
 * Maps the running Outlook's version string to an OutlookVersion value by its major number, called
 * as an extension method on the Outlook Application object.
 */
using Microsoft.Office.Interop.Outlook;

namespace ObdaDor.OutlookAddin
{
    public static class ApplicationExtension
    {
        public static OutlookVersion GetOutlookVersion(this Microsoft.Office.Interop.Outlook.Application application)
        {
            // Only the text before the first dot counts, so a version starting "15." gives
            // Outlook2013; any other major number gives Unknown.
            var majorVersion = application.Version.Split('.')[0];
            if (majorVersion == "12")
            {
                return OutlookVersion.Outlook2007;
            }
            if (majorVersion == "14")
            {
                return OutlookVersion.Outlook2010;
            }
            if (majorVersion == "15")
            {
                return OutlookVersion.Outlook2013;
            }
            return OutlookVersion.Unknown;
        }
    }
}
