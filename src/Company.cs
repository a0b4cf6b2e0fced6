/*
 * Holds one company record and derives its displayed name and info from the raw fields. When the
 * stored info contains "Opportunity:", that text moves into the name and Info reads empty.
 */
namespace ObdaDor.OutlookAddin {
    public class Company {
        public string Id {
            get{ return company_id; }
            set{
                if (company_id != value)
                    company_id = value;
            }
        }
        /// <summary>
        /// Reading Name can differ from what was written. With name "Acme" and info "Opportunity:
        /// Renewal", the getter yields "Acme (Opp: Renewal)".
        /// </summary>
        public string Name {
            get{ return GetCompanyName();}
            set{
                if (company_name != value)
                    company_name = value;
            }
        }
        /// <summary>
        /// Returns an empty string whenever the name getter has taken over the opportunity text, so
        /// that text is shown only once. The Contains check is case-sensitive.
        /// </summary>
        public string Info {
            get{ return GetCompanyInfo(); }
            set{
                if (company_info != value)
                    company_info = value;
            }
        }
        public string Lead_Name {
            get{ return lead_name; }
            set{
                if (lead_name != value)
                    lead_name = value;
            }
        }
        public string Lead_Email {
            get{ return lead_email; }
            set{
                if (lead_email != value)
                    lead_email = value;
            }
        }
        private string GetCompanyName() {
            if (!string.IsNullOrEmpty(company_info) && company_info.Contains("Opportunity:")) {
				string infoExtract = company_info.Replace("Opportunity:", "Opp:");
                return this.company_name + " (" + infoExtract + ")";
            }
            return company_name;
        }

        private string GetCompanyInfo() {
            if (!string.IsNullOrEmpty(company_info) && company_info.Contains("Opportunity:"))
                return string.Empty;
            return company_info;
        }

        /// <summary>
        /// Fields start as empty strings, so the getters return "" rather than null until null is
        /// assigned.
        /// </summary>
        private string company_id = string.Empty;
        private string company_info = string.Empty;
        private string company_name = string.Empty;
        private string lead_email = string.Empty;
        private string lead_name = string.Empty;
    }
}
