// Stand-in for Snowplow's .NET tracker (namespace Snowplow.Tracker): the tracker builds the
// structured-event payloads Snowplow's collector takes, and the emitter keeps them in memory in
// place of sending them (each flushed event is reported as a success).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Snowplow.Tracker
{
    public enum HttpProtocol { HTTP, HTTPS }

    public enum HttpMethod { GET, POST }

    public enum Platform { Web, Mob, Pc, Srv, App, Tv, Cnsl, Iot }

    public interface IEmitter
    {
        void Input(Dictionary<string, string> payload);

        void Flush(bool sync = false);
    }

    /// <summary>Who and where events come from: platform, user id.</summary>
    public partial class Subject
    {
        internal readonly Dictionary<string, string> Pairs = new Dictionary<string, string> { { "p", "pc" } };

        public Subject SetPlatform(Platform value)
        {
            Pairs["p"] = value.ToString().ToLowerInvariant();
            return this;
        }

        public Subject SetUserId(string id)
        {
            Pairs["uid"] = id;
            return this;
        }
    }

    public partial class Tracker
    {
        private const string ContextsSchema = "iglu:com.snowplowanalytics.snowplow/contexts/jsonschema/1-0-1";
        private readonly IEmitter _emitter;
        private readonly string _trackerNamespace;
        private readonly string _appId;
        private readonly bool _encodeBase64;
        private readonly Subject _subject;

        public Tracker(IEmitter emitter, Subject subject = null, string trackerNamespace = null, string appId = null, bool encodeBase64 = true)
        {
            _emitter = emitter;
            _subject = subject ?? new Subject();
            _trackerNamespace = trackerNamespace;
            _appId = appId;
            _encodeBase64 = encodeBase64;
        }

        /// <summary>Emits a structured event (e=se) with the subject's and the tracker's fields and the contexts.</summary>
        public void TrackStructEvent(string category, string action, string label = null, string property = null, double? value = null, List<Dictionary<string, object>> contexts = null, long? tstamp = null)
        {
            var payload = new Dictionary<string, string>
            {
                { "e", "se" }, { "se_ca", category }, { "se_ac", action }, { "se_la", label }, { "se_pr", property },
                { "se_va", value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : null },
                { "eid", Guid.NewGuid().ToString() }, { "tv", "cs-stand-in" }, { "tna", _trackerNamespace }, { "aid", _appId },
                { "dtm", (tstamp ?? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()).ToString(CultureInfo.InvariantCulture) }
            };
            foreach (var pair in _subject.Pairs)
            {
                payload[pair.Key] = pair.Value;
            }
            if (contexts != null && contexts.Count > 0)
            {
                var json = Json(new Dictionary<string, object> { { "schema", ContextsSchema }, { "data", contexts } });
                if (_encodeBase64)
                {
                    payload["cx"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                }
                else
                {
                    payload["co"] = json;
                }
            }
            _emitter.Input(payload.Where(p => p.Value != null).ToDictionary(p => p.Key, p => p.Value));
        }

        public void Flush()
        {
            _emitter.Flush(true);
        }

        internal static string Json(object value)
        {
            var sb = new StringBuilder();
            WriteJson(sb, value);
            return sb.ToString();
        }

        private static void WriteJson(StringBuilder sb, object value)
        {
            if (value == null)
            {
                sb.Append("null");
            }
            else if (value is string || value is char || value is Guid || value is DateTime)
            {
                var text = value is DateTime ? ((DateTime)value).ToString("o") : value.ToString();
                sb.Append('"');
                foreach (var c in text)
                {
                    if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                    else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                    else sb.Append(c);
                }
                sb.Append('"');
            }
            else if (value is bool)
            {
                sb.Append((bool)value ? "true" : "false");
            }
            else if (value is IDictionary)
            {
                var first = true;
                sb.Append('{');
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    sb.Append(first ? "" : ",");
                    WriteJson(sb, entry.Key.ToString());
                    sb.Append(':');
                    WriteJson(sb, entry.Value);
                    first = false;
                }
                sb.Append('}');
            }
            else if (value is IEnumerable)
            {
                var first = true;
                sb.Append('[');
                foreach (var item in (IEnumerable)value)
                {
                    sb.Append(first ? "" : ",");
                    WriteJson(sb, item);
                    first = false;
                }
                sb.Append(']');
            }
            else if (value is IConvertible)
            {
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                WriteJson(sb, value.ToString());
            }
        }
    }

    /// <summary>
    /// Buffers payloads and, once bufferSize are waiting (or on Flush), moves them to Sent and
    /// reports them through onSuccess. Nothing goes over the network, so onFailure is never called.
    /// </summary>
    public partial class AsyncEmitter : IEmitter
    {
        private readonly List<Dictionary<string, string>> _buffer = new List<Dictionary<string, string>>();
        private readonly List<Dictionary<string, string>> _sent = new List<Dictionary<string, string>>();
        private readonly int _bufferSize;
        private readonly Action<int> _onSuccess;

        /// <summary>
        /// The endpoint, protocol, port and offlineModeEnabled arguments are ignored in this stub,
        /// unlike Snowplow's AsyncEmitter, which uses the first three to build the collector
        /// address the events go to.
        /// </summary>
        public AsyncEmitter(string endpoint, HttpProtocol protocol = HttpProtocol.HTTP, int? port = null, HttpMethod method = HttpMethod.GET, int? bufferSize = null, Action<int> onSuccess = null, Action<int, List<Dictionary<string, string>>> onFailure = null, bool offlineModeEnabled = true)
        {
            Method = method;
            _bufferSize = Math.Max(1, bufferSize ?? (method == HttpMethod.GET ? 1 : 10));
            _onSuccess = onSuccess;
        }

        public HttpMethod Method { get; private set; }

        /// <summary>Events waiting for a flush.</summary>
        public IList<Dictionary<string, string>> Buffer
        {
            get { lock (_buffer) return _buffer.ToList(); }
        }

        /// <summary>Every flushed event, oldest first.</summary>
        public IList<Dictionary<string, string>> Sent
        {
            get { lock (_buffer) return _sent.ToList(); }
        }

        public void Input(Dictionary<string, string> payload)
        {
            bool full;
            lock (_buffer)
            {
                _buffer.Add(payload);
                full = _buffer.Count >= _bufferSize;
            }
            if (full)
            {
                Flush();
            }
        }

        public void Flush(bool sync = false)
        {
            int count;
            lock (_buffer)
            {
                count = _buffer.Count;
                _sent.AddRange(_buffer);
                _buffer.Clear();
            }
            if (count > 0 && _onSuccess != null)
            {
                _onSuccess(count);
            }
        }
    }
}
