using System.Web;

namespace ObdaDor.OutlookAddin.Util
{
    public static class MimeExtensionHelper
    {
        /// <summary>
        /// The MIME type for the file's extension; unknown ones give application/octet-stream.
        /// </summary>
        public static string GetMimeType(string fileName)
        {
            return MimeMapping.GetMimeMapping(fileName);
        }
    }
}
