/*
 * Gives each ribbon icon as a static property that reads its embedded .ico resource through
 * GetIcon. Nothing is cached: every property read opens the resource stream again and returns a
 * new Icon object.
 */
namespace ObdaDor.OutlookAddin.Properties
{
    /// <summary>
    /// The ribbon icons, embedded as ObdaDor.OutlookAddin.Resources.&lt;name&gt;.ico.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Builds the manifest name from the given name, so "tracking" reads
        /// ObdaDor.OutlookAddin.Resources.tracking.ico; the lookup is case-sensitive, so the name
        /// must match the embedded resource exactly.
        /// </summary>
        private static global::System.Drawing.Icon GetIcon(string name)
        {
            var assembly = typeof(Resources).Assembly;
            // The stream is disposed as soon as the Icon has been built from it.
            using (var stream = assembly.GetManifestResourceStream("ObdaDor.OutlookAddin.Resources." + name + ".ico"))
            {
                return new global::System.Drawing.Icon(stream);
            }
        }

        public static global::System.Drawing.Icon insert_template { get { return GetIcon("insert_template"); } }

        public static global::System.Drawing.Icon create_link { get { return GetIcon("create_link"); } }

        public static global::System.Drawing.Icon addcompany { get { return GetIcon("addcompany"); } }

        public static global::System.Drawing.Icon add_meeting { get { return GetIcon("add_meeting"); } }

        /// <summary>
        /// addcompany and add_company are two separate properties, each reading its own differently
        /// named resource.
        /// </summary>
        public static global::System.Drawing.Icon add_company { get { return GetIcon("add_company"); } }

        public static global::System.Drawing.Icon start_meeting { get { return GetIcon("start_meeting"); } }

        public static global::System.Drawing.Icon cancel_meeting { get { return GetIcon("cancel_meeting"); } }

        public static global::System.Drawing.Icon tracking { get { return GetIcon("tracking"); } }

        public static global::System.Drawing.Icon start_pitch { get { return GetIcon("start_pitch"); } }

        public static global::System.Drawing.Icon schedule_pitch { get { return GetIcon("schedule_pitch"); } }

        public static global::System.Drawing.Icon settings_update { get { return GetIcon("settings_update"); } }

        public static global::System.Drawing.Icon settings { get { return GetIcon("settings"); } }

        public static global::System.Drawing.Icon notifications { get { return GetIcon("notifications"); } }

        public static global::System.Drawing.Icon notifications_read { get { return GetIcon("notifications_read"); } }

        public static global::System.Drawing.Icon collapsed_cs { get { return GetIcon("collapsed_cs"); } }
    }
}
