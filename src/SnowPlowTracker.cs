/*
 * Sends analytics events to a Snowplow collector through one lazily created instance that holds a
 * tracker and its subject. SetUserId must first succeed with a non-empty id; until then
 * TrackUserEnvironment returns without sending. The only event is a structured plugin-context
 * event carrying device, OS, Outlook and plugin versions as a self-describing context. Both public
 * methods log and swallow their exceptions.
 */
using System;
using System.Collections.Generic;
using Snowplow.Tracker;
using ObdaDor.OutlookAddin.Util;
using Tracker = Snowplow.Tracker.Tracker;

namespace ObdaDor.OutlookAddin
{
    public class SnowPlowTracker
    {
        /// <summary>
        /// The constructor is private, so instances come only from the static properties; each read
        /// of EventPluginInit builds a new object.
        /// </summary>
        private class TrackEvents
        {
            #region constructors

            private TrackEvents(String category, String name)
            {
                Category = category;
                Name = name;
            }

            #endregion

            #region properties

            public String Category { get; set; }
            public String Name { get; set; }

            #endregion

            #region public static methods

            //PluginInit
            public static TrackEvents EventPluginInit
            {
                get { return new TrackEvents("outlook_plugin", "plugin_context"); }
            }

            #endregion
        }

        /// <summary>
        /// The emitter sends over HTTPS on port 443 with GET and a buffer size of one event.
        /// </summary>
        private class SnowPlowTrackerConfig
        {
            public const string CollectorUrl = "collector.obdador.example";
            public const Snowplow.Tracker.HttpProtocol Protocol = Snowplow.Tracker.HttpProtocol.HTTPS;
            public const int Port = 443;
            public const Snowplow.Tracker.HttpMethod Method = Snowplow.Tracker.HttpMethod.GET;
            public const string AppId = "outlook";
            public const int BufferSize = 1;
        }

        #region "Members"

        private static SnowPlowTracker _instance;
        private static readonly object Padlock = new object();
        private Tracker _tracker;
        private Subject _subject;
        private bool _isUserSet;

        #endregion

        #region "Constructors"

        private SnowPlowTracker()
        {
            // Both callbacks only log. The failure callback counts a null unsent list as zero
            // events.
            Action<int> onSuccess = delegate(int successCount)
            {
                Logger.Debug(string.Format("Successfully send {0} events", successCount));
            };

            Action<int, List<Dictionary<String, String>>> onFailure =
                delegate(int successCount, List<Dictionary<String, String>> unsentEvents)
                {
                    Logger.Error(string.Format("Failed to send {0} events. Successfully send {1} events", unsentEvents == null ? 0 : unsentEvents.Count, successCount));
                };
            _subject = new Subject();
            _subject.SetPlatform(Platform.App);

            // The same _subject is handed to the tracker, so a user id set on it later applies to
            // events tracked afterwards.
            _tracker = new Tracker(new AsyncEmitter(SnowPlowTrackerConfig.CollectorUrl,
                SnowPlowTrackerConfig.Protocol,
                SnowPlowTrackerConfig.Port,
                SnowPlowTrackerConfig.Method, SnowPlowTrackerConfig.BufferSize, onSuccess, onFailure, true),
                _subject, appId: SnowPlowTrackerConfig.AppId);
        }

        #endregion

        #region public methods

        public static void SetUserId(string userId)
        {
            try
            {
                // A null or empty id is ignored, leaving _isUserSet as it was.
                if (!string.IsNullOrEmpty(userId))
                {
                    Instance._subject.SetUserId(userId);
                    Instance._isUserSet = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public static void TrackUserEnvironment(string osVersion, string outlookVersion, string pluginVersion)
        {
            // Reading Instance here creates the tracker on first use even when nothing is sent.
            if (!Instance._isUserSet)
            {
                return;
            }

            try
            {
                // The context follows Snowplow's self-describing shape: a schema URI plus a data
                // dictionary. The device id is taken from Properties.Settings.Default.
                var context = new Dictionary<String, Object>();
                //common context
                context["schema"] = "iglu:com.obdador/plugin_context/jsonschema/1-0-0";
                context["data"] = new Dictionary<String, Object>
                {
                    {"device_id", Properties.Settings.Default.DeviceId.ToString()},
                    {"os_version", osVersion},
                    {"app_version", outlookVersion},
                    {"plugin_version", pluginVersion}
                };

                // Category "outlook_plugin" and name "plugin_context" are passed; the three null
                // arguments leave the event's other structured fields unset.
                Instance._tracker.TrackStructEvent(
                    TrackEvents.EventPluginInit.Category,
                    TrackEvents.EventPluginInit.Name, null, null, null, new List<Dictionary<string, object>> {context});
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// The outer null check skips the lock once the instance exists. The inner check stops two
        /// threads that both passed the first check from each building one.
        /// </summary>
        private static SnowPlowTracker Instance
        {
            get
            {				
                if (_instance == null)
                {
                	lock (Padlock)
					{
						if (_instance == null)
						{
							_instance = new SnowPlowTracker();
						}
					}
                }
                return _instance;
            }
        }

        #endregion
    }
}
