// Stand-in for Telerik's WPF controls (Telerik UI for WPF): RadAutoCompleteBox, a watermarked text
// box whose typed text (SearchText) filters ItemsSource into a drop-down list; picking an item
// sets SelectedItem and writes its text back. Built from plain WPF controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public class RadAutoCompleteBox : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(RadAutoCompleteBox), new PropertyMetadata(null, OnItemsSourceChanged));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(RadAutoCompleteBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register(
            "SearchText", typeof(string), typeof(RadAutoCompleteBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSearchTextChanged));

        /// <summary>
        /// SelectionMode is stored but never read in this stub. Each pick replaces the one
        /// SelectedItem and rewrites the text. Telerik's Multiple mode, the default here too,
        /// instead collects several picked items into SelectedItems.
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register(
            "SelectionMode", typeof(AutoCompleteSelectionMode), typeof(RadAutoCompleteBox), new PropertyMetadata(AutoCompleteSelectionMode.Multiple));

        public static readonly DependencyProperty WatermarkContentProperty = DependencyProperty.Register(
            "WatermarkContent", typeof(object), typeof(RadAutoCompleteBox),
            new PropertyMetadata(null, (d, e) => ((RadAutoCompleteBox)d).UpdateWatermark()));

        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register(
            "DisplayMemberPath", typeof(string), typeof(RadAutoCompleteBox),
            new PropertyMetadata(null, (d, e) => ((RadAutoCompleteBox)d)._list.DisplayMemberPath = (string)e.NewValue));

        public static readonly DependencyProperty TextSearchPathProperty = DependencyProperty.Register(
            "TextSearchPath", typeof(string), typeof(RadAutoCompleteBox), new PropertyMetadata(null));

        public static readonly DependencyProperty MaxDropDownHeightProperty = DependencyProperty.Register(
            "MaxDropDownHeight", typeof(double), typeof(RadAutoCompleteBox),
            new PropertyMetadata(double.PositiveInfinity, (d, e) => ((RadAutoCompleteBox)d)._list.MaxHeight = (double)e.NewValue));

        public static readonly DependencyProperty HighlightBehaviorProperty = DependencyProperty.Register(
            "HighlightBehavior", typeof(HighlightBehavior), typeof(RadAutoCompleteBox), new PropertyMetadata(null));

        private readonly RadWatermarkTextBox _textBox = new RadWatermarkTextBox();
        private readonly ListBox _list = new ListBox();
        private readonly Popup _popup = new Popup();
        private readonly TextBlock _watermark = new TextBlock
        {
            Foreground = Brushes.Gray, Margin = new Thickness(4, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, IsHitTestVisible = false
        };
        private bool _updatingText;

        public RadAutoCompleteBox()
        {
            IsTabStop = false;
            _popup.Child = _list;
            _popup.PlacementTarget = _textBox;
            _popup.StaysOpen = false;
            _popup.MinWidth = 100;
            var panel = new Grid();
            panel.Children.Add(_textBox);
            panel.Children.Add(_watermark);
            panel.Children.Add(_popup);
            Content = panel;

            _textBox.TextChanged += (s, e) =>
            {
                if (!_updatingText)
                {
                    SearchText = _textBox.Text;
                }
            };
            _textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
            _list.PreviewMouseLeftButtonUp += (s, e) =>
            {
                var container = ItemsControl.ContainerFromElement(_list, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (container != null)
                {
                    Select(_list.ItemContainerGenerator.ItemFromContainer(container));
                }
            };
        }

        public event SelectionChangedEventHandler SelectionChanged;

        public event EventHandler SearchTextChanged;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        public AutoCompleteSelectionMode SelectionMode
        {
            get { return (AutoCompleteSelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public object WatermarkContent
        {
            get { return GetValue(WatermarkContentProperty); }
            set { SetValue(WatermarkContentProperty, value); }
        }

        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        public string TextSearchPath
        {
            get { return (string)GetValue(TextSearchPathProperty); }
            set { SetValue(TextSearchPathProperty, value); }
        }

        public double MaxDropDownHeight
        {
            get { return (double)GetValue(MaxDropDownHeightProperty); }
            set { SetValue(MaxDropDownHeightProperty, value); }
        }

        public HighlightBehavior HighlightBehavior
        {
            get { return (HighlightBehavior)GetValue(HighlightBehaviorProperty); }
            set { SetValue(HighlightBehaviorProperty, value); }
        }

        /// <summary>
        /// Matching is by "contains", ignoring case, as Telerik's default.
        /// </summary>
        private const TextSearchMode SearchMode = TextSearchMode.Contains;

        /// <summary>
        /// The items whose text matches SearchText; every item while the text is empty.
        /// </summary>
        private IList _filteredItems = new List<object>();

        private string SearchPath
        {
            get { return string.IsNullOrEmpty(TextSearchPath) ? DisplayMemberPath : TextSearchPath; }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (ReferenceEquals(e.NewFocus, this))
            {
                _textBox.Focus();
            }
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (RadAutoCompleteBox)d;
            var oldCollection = e.OldValue as INotifyCollectionChanged;
            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= box.ItemsSource_CollectionChanged;
            }
            var newCollection = e.NewValue as INotifyCollectionChanged;
            if (newCollection != null)
            {
                newCollection.CollectionChanged += box.ItemsSource_CollectionChanged;
            }
            box.Filter();
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Filter();
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (RadAutoCompleteBox)d;
            var removed = e.OldValue == null ? new object[0] : new[] { e.OldValue };
            var added = e.NewValue == null ? new object[0] : new[] { e.NewValue };
            box.SelectionChanged?.Invoke(box, new SelectionChangedEventArgs(Selector.SelectionChangedEvent, removed, added));
        }

        private static void OnSearchTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (RadAutoCompleteBox)d;
            var text = (string)e.NewValue ?? string.Empty;
            if (box._textBox.Text != text)
            {
                box._updatingText = true;
                box._textBox.Text = text;
                box._textBox.CaretIndex = text.Length;
                box._updatingText = false;
            }
            // Text that no longer reads as the selected item drops the selection.
            if (box.SelectedItem != null && TextSearch.GetText(box.SelectedItem, box.SearchPath) != text)
            {
                box.SelectedItem = null;
            }
            box.UpdateWatermark();
            box.Filter();
            box.SearchTextChanged?.Invoke(box, EventArgs.Empty);
        }

        /// <summary>
        /// The box's own watermark (independent of the inner text box's), shown while it is empty.
        /// </summary>
        private void UpdateWatermark()
        {
            _watermark.Text = WatermarkContent == null ? null : WatermarkContent.ToString();
            _watermark.Visibility = string.IsNullOrEmpty(SearchText) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Filter()
        {
            var text = SearchText ?? string.Empty;
            var items = ItemsSource == null ? new List<object>() : ItemsSource.Cast<object>().ToList();
            _filteredItems = items.Where(x => text.Length == 0 || TextSearch.Matches(TextSearch.GetText(x, SearchPath), text, SearchMode)).ToList();
            _list.ItemsSource = _filteredItems;
            var escaped = SelectedItem == null ? new object[0] : new[] { SelectedItem };
            var behavior = HighlightBehavior ?? new HighlightBehavior();
            _list.SelectedIndex = behavior.FindHighlightedIndex(text, _filteredItems, escaped, SearchPath, SearchMode);
            var itemIsShown = SelectedItem != null && TextSearch.GetText(SelectedItem, SearchPath) == text;
            _popup.Width = _textBox.ActualWidth;
            _popup.IsOpen = _filteredItems.Count > 0 && text.Length > 0 && !itemIsShown && _textBox.IsKeyboardFocused;
        }

        private void Select(object item)
        {
            _popup.IsOpen = false;
            if (item == null)
            {
                return;
            }
            // The selection is raised first, then the text is rewritten to the item's text.
            SelectedItem = item;
            SearchText = TextSearch.GetText(item, SearchPath);
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!_popup.IsOpen)
            {
                return;
            }
            switch (e.Key)
            {
                case Key.Down:
                    _list.SelectedIndex = Math.Min(_list.SelectedIndex + 1, _filteredItems.Count - 1);
                    break;
                case Key.Up:
                    _list.SelectedIndex = Math.Max(_list.SelectedIndex - 1, 0);
                    break;
                case Key.Enter:
                    Select(_list.SelectedItem);
                    break;
                case Key.Escape:
                    _popup.IsOpen = false;
                    break;
                default:
                    return;
            }
            if (_list.SelectedItem != null)
            {
                _list.ScrollIntoView(_list.SelectedItem);
            }
            e.Handled = true;
        }
    }
}
