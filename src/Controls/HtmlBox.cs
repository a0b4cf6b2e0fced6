using System.Windows;
using System.Windows.Controls;

namespace ObdaDor.OutlookAddin.Controls
{
    /// <summary>
    /// Shows the HTML string of its Html property in a web browser; an empty value shows a blank
    /// page.
    /// </summary>
    public class HtmlBox : ContentControl
    {
        public static readonly DependencyProperty HtmlProperty =
            DependencyProperty.Register("Html", typeof(string), typeof(HtmlBox), new PropertyMetadata(null, OnHtmlChanged));

        private readonly WebBrowser _browser = new WebBrowser();

        public HtmlBox()
        {
            Content = _browser;
        }

        public string Html
        {
            get { return (string)GetValue(HtmlProperty); }
            set { SetValue(HtmlProperty, value); }
        }

        private static void OnHtmlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var html = (string)e.NewValue;
            // NavigateToString refuses an empty string, so a blank page stands for no preview.
            ((HtmlBox)d)._browser.NavigateToString(string.IsNullOrEmpty(html) ? "<html><body></body></html>" : html);
        }
    }
}
