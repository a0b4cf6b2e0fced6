/*
 * Adds a mail's company and recipient data to a list of request parameters, skipping any key/value
 * pair already present. AddCustomerData is the entry point: it adds company_name and company_id
 * when they are non-empty, then the To, Cc and Bcc recipients. It reports whether the mail carried
 * any of that data.
 */
using ObdaDor.OutlookAddin.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;

namespace ObdaDor.OutlookAddin.Proxy
{
    public class ObdaDorProxyHelper
    {
        private static bool AddRecipients(MailItem email, ref List<KeyValuePair<string, string>> requestParameters)
        {
            var recipients = email.GetRecipients();
            // Counts every recipient returned, before any filtering by type.
            bool hasRecipients = recipients.Count() > 0;
            string toEntry;
            foreach (var recipient in recipients.Where(x => x.Type == RecipientType.To))
            {
                // Each To entry is "Name <address>", or "<address>" alone when the recipient has
                // no name. Resetting toEntry keeps a previous recipient's name from carrying over.
                toEntry = null;
                if (!string.IsNullOrEmpty(recipient.RecipientName))
                {
                    toEntry = recipient.RecipientName + " ";
                }
                toEntry = toEntry + "<" + recipient.EmailAddress + ">";
                // KeyValuePair equality compares both key and value, so only an exact repeat of
                // the same entry is skipped.
                if (!requestParameters.Contains(new KeyValuePair<string, string>("email_to[]", toEntry)))
                {
                    requestParameters.Add(new KeyValuePair<string, string>("email_to[]", toEntry));
                }
            }
            foreach (var recipient in recipients.Where(x => x.Type == RecipientType.Cc))
            {
                if (!requestParameters.Contains(new KeyValuePair<string, string>("email_cc[]", recipient.EmailAddress)))
                {
                    requestParameters.Add(new KeyValuePair<string, string>("email_cc[]", recipient.EmailAddress));
                }
            }
            foreach (var recipient in recipients.Where(x => x.Type == RecipientType.Bcc))
            {
                if (!requestParameters.Contains(new KeyValuePair<string, string>("email_bcc[]", recipient.EmailAddress)))
                {
                    requestParameters.Add(new KeyValuePair<string, string>("email_bcc[]", recipient.EmailAddress));
                }
            }

            return hasRecipients;

        }

        private static void AddCompanyInfo(string companyInfoType, string companyInfo, ref List<KeyValuePair<string, string>> requestParameters)
        {
            
            // Null or empty values are skipped, so a mail without company data adds no company
            // keys.
            if (!string.IsNullOrEmpty(companyInfo)  && !requestParameters.Contains(new KeyValuePair<string, string>(companyInfoType, companyInfo)))
            {
                requestParameters.Add(new KeyValuePair<string, string>(companyInfoType, companyInfo));
            }
        }

        public static bool AddCustomerData(MailItem email, ref List<KeyValuePair<string, string>> requestParameters)
        {
           
            // A null email adds nothing and returns false. Otherwise the result is true when a
            // company name, a company id or any recipient was found.
            if (email != null)
            {
                string companyName = email.GetCompanyName();
                string companyId = email.GetCompanyId();

                AddCompanyInfo("company_name", companyName, ref requestParameters);
                AddCompanyInfo("company_id", companyId, ref requestParameters);

                bool hasRecipients = AddRecipients(email, ref requestParameters);
                if (!string.IsNullOrEmpty(companyName) || !string.IsNullOrEmpty(companyId) || hasRecipients)
                    return true;
            }
            return false;
        }
    }
}
