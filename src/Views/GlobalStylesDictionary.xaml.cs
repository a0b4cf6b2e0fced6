using System.Windows;

namespace ObdaDor.OutlookAddin.Views
{
    /// <summary>
    /// The shared images of the views: the notification icons, read (gray) and unread (blue).
    /// </summary>
    public partial class GlobalStylesDictionary : ResourceDictionary
    {
        public GlobalStylesDictionary()
        {
            InitializeComponent();
        }
    }
}
