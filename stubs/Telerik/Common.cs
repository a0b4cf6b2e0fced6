// Stand-in for Telerik's WPF controls (Telerik UI for WPF): the shared types the add-in's views
// and code use - the XAML namespace mapping, routed event args, enums, the watermark text box,
// the list box, the highlight behavior and the ChildrenOfType extension.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows
{
    public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);

    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs()
        {
        }

        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            var handler = genericHandler as RadRoutedEventHandler;
            if (handler != null)
            {
                handler(genericTarget, this);
            }
            else
            {
                base.InvokeEventHandler(genericHandler, genericTarget);
            }
        }
    }
}

namespace Telerik.Windows.Controls
{
    public enum WatermarkBehavior
    {
        HideOnClick,
        HideOnTextEntered,
        Never
    }

    public enum TextSearchMode
    {
        StartsWith,
        Contains,
        StartsWithCaseSensitive,
        ContainsCaseSensitive
    }

    public enum AutoCompleteSelectionMode
    {
        Single,
        Multiple
    }

    public class RadListBox : ListBox
    {
    }

    /// <summary>
    /// The text box inside an autocomplete box; WatermarkBehavior is kept as state (the box shows
    /// its own watermark).
    /// </summary>
    public class RadWatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkBehaviorProperty = DependencyProperty.Register(
            "WatermarkBehavior", typeof(WatermarkBehavior), typeof(RadWatermarkTextBox), new PropertyMetadata(WatermarkBehavior.HideOnTextEntered));

        public WatermarkBehavior WatermarkBehavior
        {
            get { return (WatermarkBehavior)GetValue(WatermarkBehaviorProperty); }
            set { SetValue(WatermarkBehaviorProperty, value); }
        }
    }

    /// <summary>
    /// Decides which of the filtered items an autocomplete box highlights for the typed text.
    /// </summary>
    public class HighlightBehavior
    {
        /// <summary>
        /// The first filtered item (not already selected) whose text matches; -1 for none.
        /// </summary>
        public virtual int FindHighlightedIndex(string searchText, IList filteredItems, IEnumerable<object> escapedItems, string textSearchPath, TextSearchMode textSearchMode)
        {
            if (string.IsNullOrEmpty(searchText) || filteredItems == null)
            {
                return -1;
            }
            var escaped = escapedItems == null ? new List<object>() : escapedItems.ToList();
            for (var i = 0; i < filteredItems.Count; i++)
            {
                if (!escaped.Contains(filteredItems[i]) && TextSearch.Matches(TextSearch.GetText(filteredItems[i], textSearchPath), searchText, textSearchMode))
                {
                    return i;
                }
            }
            return -1;
        }
    }

    internal static class TextSearch
    {
        public static string GetText(object item, string path)
        {
            if (item == null)
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(path))
            {
                return item.ToString();
            }
            var property = item.GetType().GetProperty(path);
            var value = property == null ? null : property.GetValue(item, null);
            return value == null ? string.Empty : value.ToString();
        }

        public static bool Matches(string text, string searchText, TextSearchMode mode)
        {
            text = text ?? string.Empty;
            switch (mode)
            {
                case TextSearchMode.StartsWith:
                    return text.StartsWith(searchText, StringComparison.CurrentCultureIgnoreCase);
                case TextSearchMode.StartsWithCaseSensitive:
                    return text.StartsWith(searchText, StringComparison.CurrentCulture);
                case TextSearchMode.ContainsCaseSensitive:
                    return text.IndexOf(searchText, StringComparison.CurrentCulture) >= 0;
                default:
                    return text.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }
        }
    }

    public static class ChildrenOfTypeExtensions
    {
        /// <summary>
        /// Every descendant of the element in the visual tree that is a T, depth first.
        /// </summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            var count = element is Visual ? VisualTreeHelper.GetChildrenCount(element) : 0;
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                var match = child as T;
                if (match != null)
                {
                    yield return match;
                }
                foreach (var descendant in child.ChildrenOfType<T>())
                {
                    yield return descendant;
                }
            }
        }
    }
}
