/*
 * Outlook versions by name, with Unknown as the last member.
 */
namespace ObdaDor.OutlookAddin
{
    public enum OutlookVersion
    {
        Outlook2007,
        Outlook2010,
        Outlook2013,
        Unknown
    }
}
