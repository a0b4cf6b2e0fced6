/*
 * Carries nine optional sharing settings as an immutable object whose nullable members leave a
 * setting unset. The view-model constructor and From both funnel into the JSON constructor, so
 * every instance is built the same way. AdvancedOptionValues holds the choice lists for the
 * download and expiration options, each entry pairing a stored Id with a display name, plus a
 * default entry taken from each list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace ObdaDor.OutlookAddin.Proxy
{
    public class AdvancedOptions
    {
        /// <summary>
        /// The setters are private, so Json.NET fills the object through this constructor, matching
        /// JSON property names to its parameters.
        /// </summary>
        [JsonConstructor]
        public AdvancedOptions(bool? sendViewAlerts, bool? pushViewAlerts, string requireContactInfoWhenForwarding, string includeDownloadOption, bool? downloadOriginalFormat, int? linkShouldAutomaticallyExpire, bool? letViewersGiveFeedbackOnSlides, bool? dontAllowForwards, string inviteVID)
        {
            SendViewAlerts = sendViewAlerts;
            PushViewAlerts = pushViewAlerts;
            RequireContactInfoWhenForwarding = requireContactInfoWhenForwarding;
            IncludeDownloadOption = includeDownloadOption;
            DownloadOriginalFormat = downloadOriginalFormat;
            LinkShouldAutomaticallyExpire = linkShouldAutomaticallyExpire;
            LetViewersGiveFeedbackOnSlides = letViewersGiveFeedbackOnSlides;
            DontAllowForwards = dontAllowForwards;
            InviteVID = inviteVID;
        }

        public bool? SendViewAlerts { get; private set; }

        public bool? PushViewAlerts { get; private set; }

        public string RequireContactInfoWhenForwarding { get; private set; }

        public string IncludeDownloadOption { get; private set; }

        public bool? DownloadOriginalFormat { get; private set; }

        /// <summary>
        /// A number of days: the view-model constructor parses the chosen expiration Id, so "7"
        /// becomes 7. Null means no expiry is set.
        /// </summary>
        public int? LinkShouldAutomaticallyExpire { get; private set; }
        
        public bool? LetViewersGiveFeedbackOnSlides { get; private set; }

        public bool? DontAllowForwards { get; private set; }

        public string InviteVID { get; private set; }

        /// <summary>
        /// Takes the options chosen in the sharing panel; an option that is switched off is sent
        /// as null.
        /// </summary>
        public AdvancedOptions(Controls.AdvancedSettingsControlViewModel options)
            : this(options.IsSendAlertsSelected, options.IsPushAlertsSelected,
                options.IsForwardingSelected ? options.SelectedForwardingOption?.Id : null,
                options.IsDownloadSelected ? options.SelectedDownloadOption.Id : null, options.DownloadOriginalFormat,
                options.IsExpirationSelected ? int.Parse(options.SelectedExpirationOption.Id) : (int?)null,
                options.IsAllowFeedbackSelected, options.IsDontAllowForwardsSelected, options.InviteVID)
        {
        }

        /// <summary>
        /// Builds options from user settings; the settings' lead form maps to
        /// RequireContactInfoWhenForwarding, ExpireInDays to the expiry (-1, saved when expiry is
        /// off, to none) and PreventForwards to DontAllowForwards. InviteVID is always null here.
        /// </summary>
        internal static AdvancedOptions From(ObdaDor.OutlookAddin.Properties.Settings userSettings)
        {
            return new AdvancedOptions(userSettings.SendViewAlerts, userSettings.PushViewAlerts, userSettings.LeadForm, userSettings.DownloadOption, userSettings.DownloadOriginalFormat, userSettings.ExpireInDays == -1 ? (int?)null : userSettings.ExpireInDays, userSettings.Feedback, userSettings.PreventForwards, null);
        }
    }

    public class AdvancedOptionValues
    {        
        
        /// <summary>
        /// Ids are the stored values and the second argument is the label shown; for example, Id
        /// "all" is shown as Bottom &amp; End.
        /// </summary>
        public static List<NameValuePair> DownloadOptionValues = new List<NameValuePair>()
        {
            new NameValuePair("bottom", "Bottom"),
            new NameValuePair("top", "Top"),
            new NameValuePair("end", "End (force stats)"),
            new NameValuePair("all", "Bottom & End")
        };

        /// <summary>
        /// Static fields are initialised in textual order, so each list must stay declared above
        /// the default taken from it. First throws if the default's Id is removed from the list.
        /// </summary>
        public static NameValuePair DefaultDownloadOption = DownloadOptionValues.First(o => o.Id == "bottom"); //Bottom

        /// <summary>
        /// Ids must be whole day counts, because the view-model constructor passes the selected Id
        /// to int.Parse. A non-numeric Id would throw a FormatException there.
        /// </summary>
        public static List<NameValuePair> ExpirationOptionValues = new List<NameValuePair>()
        {
            new NameValuePair("1", "1 day"),
            new NameValuePair("3", "3 days"),
            new NameValuePair("7", "7 days"),
            new NameValuePair("14", "14 days"),
            new NameValuePair("30", "30 days"),
            new NameValuePair("60", "60 days"),
            new NameValuePair("90", "90 days"),
            new NameValuePair("180", "180 days"),
        };

        /// <summary>
        /// Same ordering rule as DefaultDownloadOption; the default is the 60-day entry.
        /// </summary>
        public static NameValuePair DefaultExpirationOption = ExpirationOptionValues.First(o => o.Id == "60"); //60 days
    }
}
