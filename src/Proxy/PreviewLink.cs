/*
 * Immutable pair of a preview link and its id, both set once by the constructor, which takes the
 * id first.
 */
namespace ObdaDor.OutlookAddin.Proxy
{
    public class PreviewLink
    {
        public PreviewLink(string previewLinkId, string previewLink)
        {
            Link = previewLink;
            PreviewLinkId = previewLinkId;
        }

        public string Link { get; private set; }

        public string PreviewLinkId { get; private set; }
    }
}
