// Stand-in for the ObdaDor web API (the service behind the add-in): a small HttpListener server
// keeping its data in memory, seeded from data.json. Hosted in-process by the tests
// (new ApiServer("http://127.0.0.1:5080/").Start()) or run alone (mono ObdaDorServer.exe [port|prefix]).
//
// THE CONTRACT ({base} = scheme://host:port of the request; "*" = repeatable)
// Every request carries the add-in's base parameters (client_type, deviceID, client_version,
// client_name, api_version, os_version, device_type): query string for GET, x-www-form-urlencoded
// form for POST, query string when the POST body is JSON. Query and form are read alike.
// [auth] endpoints need the header auth-token: missing or expired (ExpireAuthTokens) ->
// EXPIRED_TOKEN, unknown -> INVALID_USER (HTTP 401). Errors: XML <error><code/><msg/><domain/>*</error>
// on XML endpoints, {"errors":[{"code","msg"}]} on JSON ones; INVALID_FIELD (HTTP 400, one <domain>
// per missing field) is always XML, the only form the add-in reads fields from.
// JSON endpoints answer {"errors":[],"result":...}.
//   GET  /auth/login/mobile             HTML sign-in form (email, password)
//   POST /auth/login/mobile             email, password -> HTML page whose body holds {"auth_token",
//        "refresh_token","user_vid","api_url":"{base}","email"}; wrong -> the form with a message
//   POST /api/client/login              email, password -> XML <response><auth-token/><api_url/></response>
//   POST /api/client/token/refresh      auth_token, refresh-token -> {"errors":[],"auth_token":".."};
//        an unknown refresh token -> {"errors":[]}
//   GET  /api/client/ping               result "pong" (no token)
//   GET  /api/client/companies?search=  [auth] result [{id,name,info,lead_name,lead_email}], name or info contains
//   GET  /api/client/assets?search=     [auth] result [{presentationId,title,thumbnail}], title contains
//   GET  /api/client/upload_host        [auth] result: host name (the add-in adds the API's scheme)
//   GET  /api/client/lead_forms         [auth] result [{id,name}]
//   GET  /api/client/email/templates    [auth] CategorizedTemplates JSON
//   GET  /api/client/email/template?templateVID=&layout=   [auth] result {subject, html (the layout's
//        body with {{assets}} and {{sender}}; plain_text as the editor's <html><body><font>, lines
//        as <br/>), presentations (the template's assets), inviteVID (a new one)}
//   GET  /api/client/email/template/preview?templateVID=&layout=&image_style=still|animated  [auth]
//        as above, rendered with the template's assets as .png/.gif thumbnails (titles for plain_text)
//   POST /api/client/email/template/generate  [auth] templateVID, subject, html, entry_id, layout,
//        image_style, deckVID[]*, options* -> as above (the inviteVID sent, else a new one); a link
//        is created for the assets, {{assets}} becomes links to it ("title: url" lines for
//        plain_text), {{sender}} the user's name
//   POST /api/client/link/create        [auth] entry_id, companies, deckVID[]*, options* ->
//        result {previewLinkId, link:"{base}/p/{id}?deckVID[]=A&deckVID[]=B"}
//        options: send_view_alerts, push_view_alerts, lead_form, download_option,
//        download_original_format, expire_in_days, feedback, prevent_forwards, inviteVID
//   GET  /api/client/notifications?page=&page_size=25  [auth] result: the user's, newest first, page 0
//        newest: [{id,notificationType,createdOn,viewed,name,subject,companyName,recipientName,recipientEmail,userVid}]
//   GET  /api/client/notifications/unread_count  [auth] result: number not viewed
//   GET  /api/client/plugin/update      [auth] result "{base}{updateUrl}" if client_version < LatestPluginVersion,
//        else {"errors":["No newer version."],"result":""}
//   POST /api/client/meeting/add        [auth] result {email:"cs-{inviteVID}-{userVID}-handler@{host}", description}
//   POST /api/client/meeting/start      [auth] email[]* (invitees, the handler among them) -> result
//        {livePitchUrl:"{base}/live/{inviteVID}"}; {"errors":["..."]} unless the caller's meeting
//   POST /api/client/meeting/invite     [auth] JSON body InviteUsersInfo (accessCode = inviteVID) ->
//        result {inviteVID, attendees}; stored with the meeting
//   POST /api/client/email/record_email_sent  [auth] body (required), subject, email_to[]*, email_cc[]*,
//        email_bcc[]*, company_name, company_id, company_info, preview_links[]*, template_options, track,
//        log_to_crm -> XML <response><email><id/><message/></email></response>: the body with each link
//        of this server ({base}/p/{id}...) replaced by a tracked link {base}/t/{trackId}
//   POST /upload/api/upload_deck?uploadID=   [auth] multipart part "file" -> XML <response><status/><error/></response>
//   GET  /upload/xml/file_upload_status?uploadID=  [auth] XML <response><status/><error/>[<deckVID/><deck_name/>]
//        </response>: Uploading for half a second, then Complete and the asset searchable; empty file: error
// HTML pages: /p/{linkId} the link's assets; /t/{trackId} the same, recording the view as a notification
// of the sender; /notifications/details?userVID= (marks that user's notifications viewed);
// /notifications/company?company=; /live[/{inviteVID}]; {updateUrl} (/download/...), the installer's page;
// /thumbs/{name}.png|.gif, a blank placeholder image (thumbnail.png). These need no token.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObdaDorServer
{
    public class ApiServer : IDisposable
    {
        private class Session
        {
            public string UserVid;
            public string RefreshToken;
            public bool Expired;
        }

        private class Upload
        {
            public JObject Asset;
            public DateTime ReadyAt;
            public string Error;
        }

        private static readonly string[] Layouts = { "top", "left", "right", "bottom", "plain_text" };
        private static readonly Random Rnd = new Random();

        private readonly object _sync = new object();
        private readonly HttpListener _listener = new HttpListener();
        private readonly JObject _data;
        private readonly byte[] _thumbnail;
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        private readonly Dictionary<string, Upload> _uploads = new Dictionary<string, Upload>();
        private readonly Dictionary<string, JObject> _links = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> _tracked = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> _meetings = new Dictionary<string, JObject>();
        private readonly List<JObject> _emails = new List<JObject>();
        private Thread _thread;

        public ApiServer(string prefix, string dataFile = null)
        {
            Prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
            _listener.Prefixes.Add(Prefix);
            // CodeBase, not Location: a test runner may run a shadow copy of this assembly.
            dataFile = dataFile ?? Path.Combine(Path.GetDirectoryName(new Uri(typeof(ApiServer).Assembly.CodeBase).LocalPath), "data.json");
            _data = JObject.Parse(File.ReadAllText(dataFile));
            _thumbnail = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(dataFile), "thumbnail.png"));
            LatestPluginVersion = (string)_data["settings"]["latestPluginVersion"];
        }

        public string Prefix { get; private set; }

        /// <summary>The version the update check compares client_version with.</summary>
        public string LatestPluginVersion { get; set; }

        /// <summary>The mails recorded through record_email_sent.</summary>
        public IList<JObject> Emails { get { lock (_sync) return _emails.ToList(); } }

        /// <summary>The meetings added, with their invites.</summary>
        public IList<JObject> Meetings { get { lock (_sync) return _meetings.Values.ToList(); } }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "ObdaDorServer" };
            _thread.Start();
        }

        /// <summary>Every issued auth token answers EXPIRED_TOKEN until refreshed.</summary>
        public void ExpireAuthTokens()
        {
            lock (_sync)
            {
                foreach (var session in _sessions.Values) session.Expired = true;
            }
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch (ObjectDisposedException) { }
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var reply = new Reply();
            try
            {
                var request = new Request(context.Request);
                lock (_sync)
                {
                    reply = Route(request);
                }
            }
            catch (Exception ex)
            {
                reply = Reply.Json(500, new JObject(P("errors", new JArray(Error("SERVER_ERROR", ex.Message)))));
            }
            try
            {
                var bytes = reply.Bytes ?? Encoding.UTF8.GetBytes(reply.Body ?? "");
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.ContentType + (reply.Bytes == null ? "; charset=utf-8" : "");
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception) { }
        }

        private Reply Route(Request r)
        {
            var path = r.Path;
            if (path == "/auth/login/mobile") return r.Method == "POST" ? SignIn(r) : SignInForm(r, null);
            if (path == "/api/client/login") return Login(r);
            if (path == "/api/client/token/refresh") return Refresh(r);
            if (path == "/api/client/ping") return Result("pong");
            if (path.StartsWith("/p/") || path.StartsWith("/t/")) return LinkPage(r, path[1] == 't', path.Substring(3));
            if (path == "/notifications/details") return NotificationsPage(r, (string)r["userVID"], null);
            if (path == "/notifications/company") return NotificationsPage(r, null, (r["company"] ?? "").Trim());
            if (path == "/live" || path.StartsWith("/live/")) return Html("Live pitch", "<h1>Live pitch " + Enc(path.Substring(5).TrimStart('/')) + "</h1>");
            if (path == (string)_data["settings"]["updateUrl"]) return Html("Download", "<p>ObdaDor add-in " + Enc(LatestPluginVersion) + ": " + Enc(path.Substring(path.LastIndexOf('/') + 1)) + "</p>");
            if (path.StartsWith("/thumbs/")) return new Reply { ContentType = "image/png", Bytes = _thumbnail };

            var xml = path.StartsWith("/upload/") || path == "/api/client/email/record_email_sent";
            Session session;
            var authError = Authenticate(r, xml, out session);
            if (authError != null) return authError;
            var user = _data["users"].First(u => (string)u["vid"] == session.UserVid);

            switch (path)
            {
                case "/api/client/companies":
                    return Result(new JArray(_data["companies"].Where(c => Matches(r["search"], (string)c["name"], (string)c["info"])).Take(20)));
                case "/api/client/assets":
                    return Result(new JArray(_data["assets"].Where(a => Matches(r["search"], (string)a["title"]))
                        .OrderBy(a => (string)a["title"]).Select(a => AssetJson(r, a))));
                case "/api/client/upload_host":
                    return Result(r.Url.Host);
                case "/api/client/lead_forms":
                    return Result(_data["leadForms"]);
                case "/api/client/email/templates":
                    return Templates(user);
                case "/api/client/email/template":
                case "/api/client/email/template/preview":
                case "/api/client/email/template/generate":
                    return Template(r, user, path.Substring(path.LastIndexOf('/') + 1));
                case "/api/client/link/create":
                    if (r.All("deckVID[]").Length == 0) return MissingFields("deckVID[]");
                    return Result(JObject.FromObject(CreateLink(r, user)));
                case "/api/client/notifications":
                    var page = int.Parse(r["page"] ?? "0");
                    var size = Math.Min(25, int.Parse(r["page_size"] ?? "25"));
                    return Result(new JArray(UserNotifications(session.UserVid).Skip(page * size).Take(size)));
                case "/api/client/notifications/unread_count":
                    return Result(UserNotifications(session.UserVid).Count(n => !(bool)n["viewed"]));
                case "/api/client/plugin/update":
                    return IsOlder(r["client_version"], LatestPluginVersion) ? Result(r.Base + (string)_data["settings"]["updateUrl"])
                        : Reply.Json(200, new JObject(P("errors", new JArray("No newer version.")), P("result", "")));
                case "/api/client/meeting/add":
                    return AddMeeting(r, user);
                case "/api/client/meeting/start":
                    return StartMeeting(r, session);
                case "/api/client/meeting/invite":
                    return MeetingInvite(r);
                case "/api/client/email/record_email_sent":
                    return RecordEmail(r, user);
                case "/upload/api/upload_deck":
                    return UploadDeck(r, session);
                case "/upload/xml/file_upload_status":
                    return UploadStatus(r);
            }
            return Reply.Json(404, new JObject(P("errors", new JArray(Error("NOT_FOUND", "No such resource: " + path)))));
        }

        // ---- sign-in and tokens ----

        private Reply SignInForm(Request r, string message)
        {
            return Html("Sign in to ObdaDor", (message == null ? "" : "<p class=\"error\">" + Enc(message) + "</p>") +
                "<form method=\"post\" action=\"/auth/login/mobile?" + Enc(r.Url.Query.TrimStart('?')) + "\">" +
                "<label>Email <input name=\"email\" type=\"email\"/></label><label>Password <input name=\"password\" type=\"password\"/></label>" +
                "<button type=\"submit\">Sign in</button></form>");
        }

        private Reply SignIn(Request r)
        {
            var user = FindUser(r["email"], r["password"]);
            if (user == null) return SignInForm(r, "Invalid email or password.");
            var refreshToken = Vid(32);
            var token = NewSession((string)user["vid"], refreshToken);
            var json = new JObject(P("auth_token", token), P("refresh_token", refreshToken),
                P("user_vid", (string)user["vid"]), P("api_url", r.Base), P("email", (string)user["email"]));
            return Html("Signed in", "<p>You are signed in.</p><pre>" + json.ToString(Formatting.None) + "</pre>");
        }

        private Reply Login(Request r)
        {
            var missing = new[] { "email", "password" }.Where(f => string.IsNullOrEmpty(r[f])).ToArray();
            if (missing.Length > 0) return MissingFields(missing);
            var user = FindUser(r["email"], r["password"]);
            if (user == null) return XmlError(401, "INVALID_USER", "Invalid email or password.");
            var token = NewSession((string)user["vid"], Vid(32));
            return Xml(new XElement("response", new XElement("auth-token", token), new XElement("api_url", r.Base)));
        }

        private Reply Refresh(Request r)
        {
            var refreshToken = r["refresh-token"];
            var session = _sessions.Values.FirstOrDefault(s => !string.IsNullOrEmpty(refreshToken) && s.RefreshToken == refreshToken);
            if (session == null) return Reply.Json(200, new JObject(P("errors", new JArray())));
            return Reply.Json(200, new JObject(P("errors", new JArray()), P("auth_token", NewSession(session.UserVid, refreshToken))));
        }

        private Reply Authenticate(Request r, bool xml, out Session session)
        {
            var token = r.Headers["auth-token"];
            session = null;
            if (!string.IsNullOrEmpty(token) && !_sessions.TryGetValue(token, out session))
                return ErrorReply(xml, 401, "INVALID_USER", "Unknown auth token.");
            if (session == null || session.Expired)
                return ErrorReply(xml, 401, "EXPIRED_TOKEN", "The auth token has expired.");
            return null;
        }

        private JToken FindUser(string email, string password)
        {
            return _data["users"].FirstOrDefault(u => string.Equals((string)u["email"], (email ?? "").Trim(), StringComparison.OrdinalIgnoreCase)
                && (string)u["password"] == password);
        }

        private string NewSession(string userVid, string refreshToken)
        {
            var token = Vid(32);
            _sessions[token] = new Session { UserVid = userVid, RefreshToken = refreshToken };
            return token;
        }

        // ---- templates and links ----

        private Reply Templates(JToken user)
        {
            var categories = new JArray(_data["templateCategories"].Select(c => new JObject(
                P("categoryName", c["categoryName"]), P("i18nCategoryNameKey", c["i18nCategoryNameKey"]),
                P("categoryTemplates", new JArray(c["categoryTemplates"].Select(t => new JObject(
                    P("templateName", t["templateName"]), P("templateVID", t["templateVID"]),
                    P("templateOwnerName", t["templateOwnerName"]), P("templateOwnerVID", t["templateOwnerVID"]))))))));
            return Result(new JObject(P("email", user["email"]), P("apiUserVID", user["vid"]),
                P("templateCategories", categories)));
        }

        private Reply Template(Request r, JToken user, string kind)
        {
            var template = _data["templateCategories"].SelectMany(c => c["categoryTemplates"]).FirstOrDefault(t => (string)t["templateVID"] == r["templateVID"]);
            var layout = r["layout"] ?? "top";
            if (template == null) return MissingFields("templateVID");
            if (!Layouts.Contains(layout)) return MissingFields("layout");
            var body = (string)template["bodies"][layout];
            if (layout == "plain_text") body = "<html><body><font>" + Enc(body).Replace("\n", "<br/>") + "</font></body></html>";
            var ids = kind == "generate" ? r.All("deckVID[]") : template["assets"].Select(a => (string)a).ToArray();
            var assets = ids.Select(FindAsset).Where(a => a != null).ToList();
            string html = body, subject = (string)template["subject"];
            if (kind == "preview")
            {
                var extension = r["image_style"] == "animated" ? ".gif" : ".png";
                html = Render(body, user, assets.Select(a => layout == "plain_text" ? Enc((string)a["title"])
                    : "<img src=\"" + r.Base + "/thumbs/" + a["thumbnail"] + extension + "\" alt=\"" + Enc((string)a["title"]) + "\"/>"));
            }
            else if (kind == "generate")
            {
                subject = string.IsNullOrEmpty(r["subject"]) ? subject : r["subject"];
                var link = assets.Count > 0 ? CreateLink(r, user) : null;
                html = Render(string.IsNullOrEmpty(r["html"]) ? body : r["html"], user, assets.Select(a => layout == "plain_text"
                    ? Enc(a["title"] + ": " + link.link) : "<a href=\"" + Enc(link.link) + "\">" + Enc((string)a["title"]) + "</a>"));
            }
            return Result(new JObject(P("subject", subject), P("html", html),
                P("presentations", new JArray(assets.Select(a => AssetJson(r, a)))),
                P("inviteVID", r["inviteVID"] ?? Vid(20))));
        }

        private static string Render(string body, JToken user, IEnumerable<string> assets)
        {
            return body.Replace("{{assets}}", string.Join("<br/>", assets)).Replace("{{sender}}", Enc((string)user["name"]));
        }

        private class Link
        {
            public string previewLinkId;
            public string link;
        }

        private Link CreateLink(Request r, JToken user)
        {
            var id = Vid(20);
            var ids = r.All("deckVID[]");
            var link = r.Base + "/p/" + id + "?" + string.Join("&", ids.Select(d => "deckVID[]=" + HttpUtility.UrlEncode(d)));
            var options = new JObject();
            foreach (var name in new[] { "send_view_alerts", "push_view_alerts", "lead_form", "download_option", "download_original_format",
                "expire_in_days", "feedback", "prevent_forwards", "inviteVID", "entry_id", "companies" })
            {
                if (r[name] != null) options[name] = r[name];
            }
            _links[id] = new JObject(P("id", id), P("userVid", user["vid"]), P("assets", new JArray(ids)),
                P("options", options), P("created", DateTime.UtcNow));
            return new Link { previewLinkId = id, link = link };
        }

        private Reply LinkPage(Request r, bool tracked, string id)
        {
            JObject link = null, visit = null;
            if (tracked && _tracked.TryGetValue(id, out visit)) _links.TryGetValue((string)visit["linkId"], out link);
            else if (!tracked) _links.TryGetValue(id, out link);
            if (link == null) return Html("Not found", "<p>This link does not exist.</p>");
            if (visit != null)
            {
                var mail = _emails.First(m => (string)m["id"] == (string)visit["emailId"]);
                var to = (mail["to"].FirstOrDefault() ?? "").ToString();
                var match = Regex.Match(to, "^(.*?)\\s*<(.+)>$");
                ((JArray)_data["notifications"]).Add(new JObject(P("id", "N" + Vid(12)),
                    P("notificationType", "PITCH_VIEWED"), P("createdOn", DateTime.UtcNow), P("viewed", false),
                    P("name", string.Join(", ", link["assets"].Select(a => (string)(FindAsset((string)a) ?? new JObject())["title"]))),
                    P("subject", mail["subject"]), P("companyName", mail["company_name"]),
                    P("recipientName", match.Success ? match.Groups[1].Value : ""), P("recipientEmail", match.Success ? match.Groups[2].Value : to),
                    P("userVid", link["userVid"])));
            }
            return Html("ObdaDor", "<ul>" + string.Concat(link["assets"].Select(a => FindAsset((string)a)).Where(a => a != null)
                .Select(a => "<li>" + Enc((string)a["title"]) + "</li>")) + "</ul>");
        }

        // ---- notifications ----

        private IEnumerable<JToken> UserNotifications(string userVid)
        {
            return _data["notifications"].Where(n => (string)n["userVid"] == userVid).OrderByDescending(n => (DateTime)n["createdOn"]);
        }

        private Reply NotificationsPage(Request r, string userVid, string company)
        {
            var notes = _data["notifications"].Where(n => userVid != null ? (string)n["userVid"] == userVid
                : string.Equals((string)n["companyName"], company, StringComparison.OrdinalIgnoreCase)).ToList();
            if (userVid != null) foreach (var n in notes) n["viewed"] = true;
            return Html("Notifications", "<ul>" + string.Concat(notes.Select(n => "<li>" + Enc((string)n["companyName"]) + ": " + Enc((string)n["subject"]) + "</li>")) + "</ul>");
        }

        // ---- meetings ----

        private Reply AddMeeting(Request r, JToken user)
        {
            var inviteVid = Vid(20);
            var meeting = new JObject(P("inviteVID", inviteVid), P("userVid", user["vid"]), P("started", false),
                P("invites", new JArray()));
            _meetings[inviteVid] = meeting;
            var description = "Join the ObdaDor meeting: " + r.Base + "/live/" + inviteVid + "\r\nHosted by " + user["name"] + ".";
            return Result(new JObject(P("email", "cs-" + inviteVid + "-" + user["vid"] + "-handler@" + r.Url.Host),
                P("description", description)));
        }

        private Reply StartMeeting(Request r, Session session)
        {
            var emails = r.All("email[]");
            var handler = emails.Select(e => Regex.Match(e, "^cs-([a-zA-Z0-9]{20})-([a-zA-Z0-9]{20})-handler@")).FirstOrDefault(m => m.Success);
            JObject meeting;
            if (handler == null || handler.Groups[2].Value != session.UserVid || !_meetings.TryGetValue(handler.Groups[1].Value, out meeting)
                || (string)meeting["userVid"] != session.UserVid)
                return Reply.Json(200, new JObject(P("errors", new JArray("No meeting of this user among the invitees.")), P("result", null)));
            meeting["started"] = true;
            meeting["attendees"] = new JArray(emails.Where(e => e != handler.Value && !e.StartsWith(handler.Value)));
            return Result(new JObject(P("livePitchUrl", r.Base + "/live/" + meeting["inviteVID"])));
        }

        private Reply MeetingInvite(Request r)
        {
            JObject invite;
            try { invite = JObject.Parse(r.Body); }
            catch (JsonException) { return Reply.Json(200, new JObject(P("errors", new JArray("The body is not an InviteUsersInfo.")))); }
            var code = (string)invite["accessCode"];
            JObject meeting;
            if (code == null || !_meetings.TryGetValue(code, out meeting))
            {
                code = code ?? Vid(20);
                meeting = _meetings[code] = new JObject(P("inviteVID", code), P("invites", new JArray()));
            }
            ((JArray)meeting["invites"]).Add(invite);
            return Result(new JObject(P("inviteVID", code), P("attendees", (invite["attendees"] as JArray ?? new JArray()).Count)));
        }

        // ---- sent mail ----

        private Reply RecordEmail(Request r, JToken user)
        {
            if (string.IsNullOrEmpty(r["body"])) return MissingFields("body");
            var id = Vid(20);
            var mail = JObject.FromObject(new { id, userVid = user["vid"], subject = r["subject"] ?? "", to = r.All("email_to[]"), cc = r.All("email_cc[]"),
                bcc = r.All("email_bcc[]"), company_name = r["company_name"], company_id = r["company_id"], company_info = r["company_info"],
                preview_links = r.All("preview_links[]"), template_options = r["template_options"], track = r["track"], log_to_crm = r["log_to_crm"] });
            var linkPattern = new Regex(Regex.Escape(r.Base) + "/p/([A-Za-z0-9]{20})[^\"'<>\\s]*");
            var body = linkPattern.Replace(r["body"], m =>
            {
                if (!_links.ContainsKey(m.Groups[1].Value)) return m.Value;
                var trackId = Vid(20);
                _tracked[trackId] = new JObject(P("emailId", id), P("linkId", m.Groups[1].Value));
                return r.Base + "/t/" + trackId;
            });
            mail["message"] = body;
            _emails.Add(mail);
            return Xml(new XElement("response", new XElement("email", new XElement("id", id), new XElement("message", body))));
        }

        // ---- uploads ----

        private Reply UploadDeck(Request r, Session session)
        {
            var uploadId = r["uploadID"];
            string fileName;
            var content = r.MultipartFile("file", out fileName);
            if (string.IsNullOrEmpty(uploadId) || content == null) return MissingFields(uploadId == null ? "uploadID" : "file");
            var title = Path.GetFileNameWithoutExtension(fileName);
            var asset = JObject.FromObject(new { presentationId = Vid(20), title, thumbnail = title.ToLowerInvariant().Replace(' ', '-'), owner = session.UserVid, size = content.Length });
            _uploads[uploadId] = new Upload { Asset = asset, ReadyAt = DateTime.UtcNow.AddMilliseconds(500), Error = content.Length == 0 ? "The file is empty." : null };
            return Xml(new XElement("response", new XElement("status", "Uploading"), new XElement("error", "false")));
        }

        private Reply UploadStatus(Request r)
        {
            Upload upload;
            if (!_uploads.TryGetValue(r["uploadID"] ?? "", out upload))
                return Xml(new XElement("response", new XElement("status", "Unknown upload"), new XElement("error", "true")));
            if (upload.Error != null)
                return Xml(new XElement("response", new XElement("status", upload.Error), new XElement("error", "true")));
            if (DateTime.UtcNow < upload.ReadyAt)
                return Xml(new XElement("response", new XElement("status", "Uploading"), new XElement("error", "false")));
            if (FindAsset((string)upload.Asset["presentationId"]) == null) ((JArray)_data["assets"]).Add(upload.Asset);
            return Xml(new XElement("response", new XElement("status", "Complete"), new XElement("error", "false"),
                new XElement("deckVID", (string)upload.Asset["presentationId"]), new XElement("deck_name", (string)upload.Asset["title"])));
        }

        // ---- helpers ----

        private JToken FindAsset(string id)
        {
            return _data["assets"].FirstOrDefault(a => (string)a["presentationId"] == id);
        }

        private static JObject AssetJson(Request r, JToken asset)
        {
            return new JObject(P("presentationId", asset["presentationId"]), P("title", asset["title"]),
                P("thumbnail", r.Base + "/thumbs/" + asset["thumbnail"] + ".png"));
        }

        private static bool Matches(string search, params string[] values)
        {
            return string.IsNullOrWhiteSpace(search) || values.Any(v => v != null && v.IndexOf(search.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static bool IsOlder(string clientVersion, string latest)
        {
            Version client, newest;
            if (!Version.TryParse(latest ?? "", out newest)) return false;
            return !Version.TryParse(clientVersion ?? "", out client) || client < newest;
        }

        private static string Vid(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            lock (Rnd) return new string(Enumerable.Range(0, length).Select(_ => chars[Rnd.Next(chars.Length)]).ToArray());
        }

        private static string Enc(string text)
        {
            return HttpUtility.HtmlEncode(text ?? "");
        }

        private static JProperty P(string name, object value)
        {
            return new JProperty(name, value);
        }

        private static JObject Error(string code, string msg)
        {
            return new JObject(P("code", code), P("msg", msg));
        }

        private static Reply Result(object result)
        {
            return Reply.Json(200, new JObject(P("errors", new JArray()), P("result", result)));
        }

        private static Reply ErrorReply(bool xml, int status, string code, string msg)
        {
            return xml ? XmlError(status, code, msg) : Reply.Json(status, new JObject(P("errors", new JArray(Error(code, msg)))));
        }

        private static Reply XmlError(int status, string code, string msg, params string[] domains)
        {
            return new Reply { Status = status, ContentType = "application/xml",
                Body = new XElement("error", new XElement("code", code), new XElement("msg", msg), domains.Select(d => new XElement("domain", d))).ToString() };
        }

        private static Reply MissingFields(params string[] fields)
        {
            return XmlError(400, "INVALID_FIELD", "Missing the following required fields: " + string.Join(",", fields), fields);
        }

        private static Reply Xml(XElement element)
        {
            return new Reply { Status = 200, ContentType = "application/xml", Body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + element };
        }

        private static Reply Html(string title, string body)
        {
            return new Reply { Status = 200, ContentType = "text/html",
                Body = "<!DOCTYPE html><html><head><title>" + Enc(title) + "</title></head><body>" + body + "</body></html>" };
        }

        private class Reply
        {
            public int Status = 200;
            public string ContentType = "application/json";
            public string Body = "";
            public byte[] Bytes;

            public static Reply Json(int status, JObject body)
            {
                return new Reply { Status = status, Body = body.ToString(Formatting.None) };
            }
        }

        /// <summary>The request with its query and form parameters merged.</summary>
        private class Request
        {
            private readonly NameValueCollection _parameters;
            private readonly byte[] _raw;
            private readonly string _contentType;

            public Request(HttpListenerRequest request)
            {
                Method = request.HttpMethod;
                Url = request.Url;
                Path = request.Url.AbsolutePath.TrimEnd('/');
                Headers = request.Headers;
                Base = request.Url.GetLeftPart(UriPartial.Authority);
                _contentType = request.ContentType ?? "";
                using (var stream = new MemoryStream())
                {
                    request.InputStream.CopyTo(stream);
                    _raw = stream.ToArray();
                }
                Body = Encoding.UTF8.GetString(_raw);
                _parameters = HttpUtility.ParseQueryString(request.Url.Query);
                if (_contentType.StartsWith("application/x-www-form-urlencoded")) _parameters.Add(HttpUtility.ParseQueryString(Body));
            }

            public string Method { get; private set; }
            public Uri Url { get; private set; }
            public string Path { get; private set; }
            public string Base { get; private set; }
            public string Body { get; private set; }
            public NameValueCollection Headers { get; private set; }

            public string this[string name]
            {
                get { var values = _parameters.GetValues(name); return values == null ? null : values[0]; }
            }

            public string[] All(string name)
            {
                return _parameters.GetValues(name) ?? new string[0];
            }

            /// <summary>The content of a multipart part, read byte for byte through Latin-1.</summary>
            public byte[] MultipartFile(string name, out string fileName)
            {
                fileName = null;
                var boundary = Regex.Match(_contentType, "boundary=\"?([^\";]+)\"?").Groups[1].Value;
                if (boundary == "") return null;
                var latin1 = Encoding.GetEncoding(28591);
                var text = latin1.GetString(_raw);
                foreach (var part in text.Split(new[] { "--" + boundary }, StringSplitOptions.None))
                {
                    var headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    if (headerEnd < 0) continue;
                    var headers = part.Substring(0, headerEnd);
                    if (!Regex.IsMatch(headers, "name=\"?" + Regex.Escape(name) + "\"?(;|\\s|$)")) continue;
                    fileName = Regex.Match(headers, "filename=\"?([^\"\r\n]*)\"?").Groups[1].Value;
                    var content = part.Substring(headerEnd + 4);
                    if (content.EndsWith("\r\n")) content = content.Substring(0, content.Length - 2);
                    return latin1.GetBytes(content);
                }
                return null;
            }
        }
    }
}
