/*
 * Holds the parts of an Outlook mail that the add-in sends to the service: subject, HTML body,
 * pitch ids, recipients, template options, tracking and CRM flags, and company fields. Build reads
 * each of them from a MailItem through extension methods. Body and the three company fields stay
 * settable afterwards; the rest are fixed at construction.
 */
using Microsoft.Office.Interop.Outlook;
using System.Collections.Generic;

namespace ObdaDor.OutlookAddin.Proxy
{
    public class ObdaDorEmail
    {
        /// <summary>
        /// Track and logToCrm default to true when a caller omits them, unlike in Build.
        /// </summary>
        public ObdaDorEmail(string subject, string body, IEnumerable<string> pitchIds, IEnumerable<Recipient> recipients, TemplateAdvancedOptions templateAdvancedOptions = null,bool track = true, bool logToCrm = true, string companyName = null, string companyId = null, string companyInfo = null)
        {
            this.Subject = subject;
            this.Body = body;            
            this.Recipients = recipients;
            this.PitchIds = pitchIds;
            this.TemplateAdvancedOptions = templateAdvancedOptions;
            this.Track = track;
            this.LogToCrm = logToCrm;
            this.CompanyName = companyName;
            this.CompanyId = companyId;
            this.CompanyInfo = companyInfo;
        }

        public IEnumerable<Recipient> Recipients { get; private set; }

        public IEnumerable<string> PitchIds { get; private set; }

        public string Subject { get; private set; }

        public string Body { get; set; }

        public TemplateAdvancedOptions TemplateAdvancedOptions { get; private set; }        

        public bool Track { get; private set; }

        public bool LogToCrm { get; private set; }

        public string CompanyName { get; set; }

        public string CompanyId { get; set; }

        public string CompanyInfo { get; set; }

        public static ObdaDorEmail Build(MailItem mailItem)
        {
            string subject = mailItem.Subject;
            // The HTML form of the body is taken, not the plain text.
            string body = mailItem.HTMLBody;            
            var pitchIds = mailItem.GetPreviewLinks();
            var recipients = mailItem.GetRecipients();
            var templateAdvancedOptions = mailItem.GetTemplateAdvancedOptions();
            // A mail with no stored tracking or CRM choice gets false here, even though the
            // constructor's defaults are true.
            bool track = mailItem.GetShouldTrack() ?? false;
            bool logToCrm = mailItem.GetShouldLogToCrm() ?? false;
            var companyName = mailItem.GetCompanyName();
            var companyId = mailItem.GetCompanyId();
            var companyInfo = mailItem.GetCompanyInfo();

            return new ObdaDorEmail(subject, body, pitchIds, recipients, templateAdvancedOptions, track, logToCrm, companyName, companyId, companyInfo);                
        }
    }
}
