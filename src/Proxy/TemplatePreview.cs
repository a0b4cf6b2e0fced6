/*
 * Read-only holder for a rendered template: subject, HTML, presentations and an invite id, all set
 * once by either constructor.
 */
using System;
using System.Collections.Generic;

namespace ObdaDor.OutlookAddin.Proxy
{
	public class TemplatePreview
	{
		public TemplatePreview(string subject, string html, string inviteVID)
			: this(subject, html, null, inviteVID)
		{
		}

		public TemplatePreview(string subject, string html, IList<Presentation> presentations, string inviteVID)
		{
			Subject = subject;
			Html = html;
			// A null list becomes an empty array, so Presentations is never null and callers can
			// enumerate it directly.
			Presentations = presentations ?? new Presentation[0];
			InviteVID = inviteVID;
		}

		public string Subject { get; private set; }

		public string Html { get; private set; }
		public string InviteVID { get; private set; }
		public IList<Presentation> Presentations { get; private set; }
	}
}
