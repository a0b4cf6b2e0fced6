/*
 * Calls the service for the signed-in user. Each method builds a parameter list that starts with
 * the base request parameters and sends it through the authenticated request, which adds the
 * auth-token header and throws once the token has expired; it then reads the reply's result field.
 * The Task methods wrap this work in Task.Factory.StartNew, so a thrown error faults the returned
 * task, while AddMeeting, StartMeeting and SendMeetingInvite block their caller. Requests without
 * a body travel as a query string for GET and as a form body for POST.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObdaDor.OutlookAddin.Appointment.ApiHelpers;
using ObdaDor.OutlookAddin.Entities.Proto;
using ObdaDor.OutlookAddin.Util;

namespace ObdaDor.OutlookAddin.Proxy
{
    /// <summary>
    /// The service calls of the signed-in user. JSON replies carry "errors" and "result"; the
    /// error check has already thrown for a reply with an error code.
    /// </summary>
    public class ObdaDorProxy : AuthenticatedBaseObdaDorProxy, IObdaDorProxy
    {
        /// <summary>
        /// Sent as page_size with every notifications request.
        /// </summary>
        public const int NotificationsPageSize = 25;

        public ObdaDorProxy(ICredentialCache credentialCache, List<KeyValuePair<string, string>> baseRequestParameters)
            : base(credentialCache, baseRequestParameters)
        {
        }

        /// <summary>
        /// True when the service answers; any failure counts as not reachable.
        /// </summary>
        public Task<bool> PingAsync()
        {
            // Goes through MakeRequest rather than the authenticated path, so no auth-token header
            // is sent and no token-expiry check runs.
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    MakeRequest("/api/client/ping", Parameters(), HttpVerb.GET, "");
                    return true;
                }
                catch (System.Exception ex)
                {
                    // Any exception becomes false here, including one the error check raises from
                    // the reply.
                    Logger.Debug("Ping failed: " + ex.Message);
                    return false;
                }
            });
        }

        public Task<IEnumerable<Company>> GetCompaniesAsync(string searchText)
        {
            return Task.Factory.StartNew(() => Result(Get("/api/client/companies", "search", searchText)).ToObject<List<Company>>().AsEnumerable());
        }

        public Task<IEnumerable<Presentation>> GetPresentationsAsync(string searchText)
        {
            return Task.Factory.StartNew(() => Result(Get("/api/client/assets", "search", searchText)).ToObject<List<Presentation>>().AsEnumerable());
        }

        public Task<string> GetFileUploadHostAsync()
        {
            return Task.Factory.StartNew(() => (string)Result(Get("/api/client/upload_host")));
        }

        public Task<IEnumerable<NameValuePair>> GetLeadFormOptionsAsync()
        {
            // Each result entry supplies its "id" and "name"; ToList runs this conversion inside
            // the task, so enumerating the result later does no JSON work.
            return Task.Factory.StartNew(() => Result(Get("/api/client/lead_forms"))
                .Select(x => new NameValuePair((string)x["id"], (string)x["name"])).ToList().AsEnumerable());
        }

        public Task<CategorizedTemplates> GetEmailTemplatesAsync()
        {
            return Task.Factory.StartNew(() => CategorizedTemplates.Parse(Get("/api/client/email/templates")));
        }

        public Task<TemplatePreview> GetEmailTemplateDetailsAsync(string templateId, Layout layout)
        {
            // The enum's name is sent, so Layout.plain_text travels as layout=plain_text.
            return Task.Factory.StartNew(() => ToPreview(Get("/api/client/email/template", "templateVID", templateId, "layout", layout.ToString())));
        }

        public Task<TemplatePreview> GenerateQuickPreviewAsync(string templateId, Layout layout, bool animate)
        {
            // animate true sends image_style=animated, and false sends image_style=still.
            return Task.Factory.StartNew(() => ToPreview(Get("/api/client/email/template/preview", "templateVID", templateId,
                "layout", layout.ToString(), "image_style", (animate ? ImageStyle.animated : ImageStyle.still).ToString())));
        }

        public Task<TemplatePreview> GenerateFullTemplateMessageAsync(AdvancedOptions advancedOptions, string templateId, string subject, string html, string entryId, Layout layout, bool animate, string[] presentationIds)
        {
            return Task.Factory.StartNew(() =>
            {
                // This POST carries no body, so every parameter, the html included, goes out as a
                // form body rather than in the URL.
                var parameters = Parameters("templateVID", templateId, "subject", subject, "html", html, "entry_id", entryId,
                    "layout", layout.ToString(), "image_style", (animate ? ImageStyle.animated : ImageStyle.still).ToString());
                // Asset ids and options follow the base parameters and the template fields in the
                // list.
                AddAssetsAndOptions(parameters, advancedOptions, presentationIds);
                return ToPreview(MakeAuthenticatedRequest("/api/client/email/template/generate", parameters, HttpVerb.POST));
            });
        }

        public Task<PreviewLink> CreatePitchAsync(AdvancedOptions advancedOptions, string entryId, string companies, string[] presentationIds)
        {
            return Task.Factory.StartNew(() =>
            {
                var parameters = Parameters("entry_id", entryId, "companies", companies);
                AddAssetsAndOptions(parameters, advancedOptions, presentationIds);
                var result = Result(MakeAuthenticatedRequest("/api/client/link/create", parameters, HttpVerb.POST));
                // Both values are read from the result object; if a key is missing, its value is
                // null.
                return new PreviewLink((string)result["previewLinkId"], (string)result["link"]);
            });
        }

        public Task<int> GetUnreadNotificationsCountAsync()
        {
            return Task.Factory.StartNew(() => (int)Result(Get("/api/client/notifications/unread_count")));
        }

        /// <summary>
        /// Page 0 holds the newest 25 notifications.
        /// </summary>
        public Task<IEnumerable<Notification>> GetNotificationsAsync(int page)
        {
            // createdOn is UTC; the notification lines count its age from local time.
            var localDates = new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Local };
            // Parsing with the local setting turns each UTC createdOn into local time before
            // ToObject maps the entries. For example, page 2 sends page=2&page_size=25 after the
            // base parameters.
            return Task.Factory.StartNew(() => JsonConvert.DeserializeObject<JObject>(Get("/api/client/notifications", "page", page.ToString(),
                "page_size", NotificationsPageSize.ToString()), localDates)["result"].ToObject<List<Notification>>().AsEnumerable());
        }

        /// <summary>
        /// The raw reply: {"errors":[],"result":"download address, or empty without an update"}.
        /// </summary>
        public Task<string> CheckForPlugInUpdate()
        {
            return Task.Factory.StartNew(() => Get("/api/client/plugin/update"));
        }

        /// <summary>
        /// The raw reply, whose result holds the handler email and the meeting description.
        /// </summary>
        public string AddMeeting()
        {
            // Runs on the calling thread and blocks it until the reply arrives.
            return MakeAuthenticatedRequest("/api/client/meeting/add", Parameters(), HttpVerb.POST);
        }

        /// <summary>
        /// The raw reply, whose result holds the livePitchUrl.
        /// </summary>
        public string StartMeeting(List<string> recipientMails)
        {
            var parameters = Parameters();
            // Each recipient adds its own email[] pair, so two recipients send the key twice in
            // the form body.
            parameters.AddRange(recipientMails.Select(x => new KeyValuePair<string, string>("email[]", x)));
            return MakeAuthenticatedRequest("/api/client/meeting/start", parameters, HttpVerb.POST);
        }

        public string SendMeetingInvite(InviteUsersInfo inviteUsersInfo)
        {
            // A non-empty JSON body makes the base class send it as application/json and move the
            // parameters into the query string.
            return MakeAuthenticatedRequest("/api/client/meeting/invite", Parameters(), HttpVerb.POST, JsonConvert.SerializeObject(inviteUsersInfo));
        }

        /// <summary>
        /// The base parameters followed by the given name and value pairs.
        /// </summary>
        private List<KeyValuePair<string, string>> Parameters(params string[] namesAndValues)
        {
            // Copies the base list, so a call never adds to BaseRequestParameters itself.
            var parameters = new List<KeyValuePair<string, string>>(BaseRequestParameters);
            // Reads the arguments in pairs, and an odd trailing name is dropped, so ("search",
            // "x", "page") adds only search=x. A null value is later encoded as an empty one, e.g.
            // search=.
            for (var i = 0; i + 1 < namesAndValues.Length; i += 2)
            {
                parameters.Add(new KeyValuePair<string, string>(namesAndValues[i], namesAndValues[i + 1]));
            }
            return parameters;
        }

        private string Get(string resource, params string[] namesAndValues)
        {
            // No body is given, so the parameters go in the query string.
            return MakeAuthenticatedRequest(resource, Parameters(namesAndValues), HttpVerb.GET);
        }

        private static JToken Result(string response)
        {
            // Returns null when the reply has no result key.
            return JObject.Parse(response)["result"];
        }

        private static TemplatePreview ToPreview(string response)
        {
            var result = Result(response);
            // A reply without presentations gives a preview with a null list, not an empty one.
            var presentations = result["presentations"] == null ? null : result["presentations"].ToObject<List<Presentation>>();
            return new TemplatePreview((string)result["subject"], (string)result["html"], presentations, (string)result["inviteVID"]);
        }

        /// <summary>
        /// Adds the asset ids and the sharing options that are set.
        /// </summary>
        private static void AddAssetsAndOptions(List<KeyValuePair<string, string>> parameters, AdvancedOptions options, IEnumerable<string> presentationIds)
        {
            // Each asset id becomes its own deckVID[] pair; null ids add no pairs.
            parameters.AddRange((presentationIds ?? new string[0]).Select(x => new KeyValuePair<string, string>("deckVID[]", x)));
            // Without options, only the asset ids are added.
            if (options == null)
            {
                return;
            }
            var values = new Dictionary<string, object>
            {
                { "send_view_alerts", options.SendViewAlerts },
                { "push_view_alerts", options.PushViewAlerts },
                { "lead_form", options.RequireContactInfoWhenForwarding },
                { "download_option", options.IncludeDownloadOption },
                { "download_original_format", options.DownloadOriginalFormat },
                { "expire_in_days", options.LinkShouldAutomaticallyExpire },
                { "feedback", options.LetViewersGiveFeedbackOnSlides },
                { "prevent_forwards", options.DontAllowForwards },
                { "inviteVID", options.InviteVID }
            };
            // Skips only null values and values whose text is empty, so a false flag is still
            // sent.
            foreach (var value in values.Where(x => x.Value != null && x.Value.ToString() != ""))
            {
                // bool.ToString gives True or False, and lowercasing sends true or false.
                parameters.Add(new KeyValuePair<string, string>(value.Key, value.Value is bool ? value.Value.ToString().ToLower() : value.Value.ToString()));
            }
        }
    }
}
