/*
 * An asset from the service, built by Json.NET through the marked constructor. After that, only
 * IsSelected changes, and it reports the change through the base view model's
 * TryRaisePropertyChanged.
 */
using Newtonsoft.Json;
using ObdaDor.OutlookAddin.ViewModels;

namespace ObdaDor.OutlookAddin.Proxy
{
    /// <summary>
    /// An asset in ObdaDor. IsSelected is the tick shown in the asset lists.
    /// </summary>
    public class Presentation : BaseViewModel
    {
        private bool _isSelected;

        /// <summary>
        /// The setters are private, so Json.NET fills these three values here, matching the
        /// parameter names to the JSON keys.
        /// </summary>
        [JsonConstructor]
        public Presentation(string presentationId, string title, string thumbnail)
        {
            PresentationId = presentationId;
            Title = title;
            Thumbnail = thumbnail;
        }

        public string PresentationId { get; private set; }

        public string Title { get; private set; }

        public string Thumbnail { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { TryRaisePropertyChanged(nameof(IsSelected), ref _isSelected, value); }
        }
    }
}
