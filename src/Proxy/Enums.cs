namespace ObdaDor.OutlookAddin.Proxy
{
    /// <summary>
    /// Keeps the numbers of Outlook's recipient types; GetRecipients converts by value.
    /// </summary>
    public enum RecipientType
    {
        Originator = 0,
        To = 1,
        Cc = 2,
        Bcc = 3
    }

    /// <summary>
    /// Template layouts by the service's names; the stored SelectedLayoutType is the number.
    /// </summary>
    public enum Layout
    {
        top,
        left,
        right,
        bottom,
        plain_text
    }

    /// <summary>
    /// Still must stay first and animated second: the Animate flag is converted by value.
    /// </summary>
    public enum ImageStyle
    {
        still,
        animated
    }

    public enum UploadProgress
    {
        Uploading,
        Complete,
        Error
    }
}
