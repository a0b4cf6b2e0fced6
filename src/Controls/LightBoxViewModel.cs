/*
 * Holds a message and a visibility flag for an overlay. ShowLightbox sets the message before
 * turning Show on so the overlay already has its text when it appears. HideLightbox hides it, then
 * clears the message.
 */
using ObdaDor.OutlookAddin.ViewModels;

namespace ObdaDor.OutlookAddin.Controls
{
    public class LightBoxViewModel : BaseViewModel
    {
        private bool _show;
        public bool Show
        {
            get { return _show; }
            set { TryRaisePropertyChanged(nameof(Show), ref _show, value); }
        }

        private string _message;
        public string Message
        {
            get { return _message; }
            set { TryRaisePropertyChanged(nameof(Message), ref _message, value); }
        }

        public void ShowLightbox(string message)
        {
            Message = message;
            Show = true;
        }

        public void HideLightbox()
        {
            Show = false;
            Message = "";
        }
    }
}
