// Stand-in for Telerik's WPF controls (Telerik UI for WPF): RadPanelBar and RadPanelBarItem, an
// items control of expandable items that raises PreviewExpanded/PreviewCollapsed before an item
// changes state (a handled preview cancels the change). As in the Single expand mode (Telerik's
// default), expanding an item collapses the others, without previews.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadPanelBar : ItemsControl
    {
        public static readonly RoutedEvent PreviewExpandedEvent = RadPanelBarItem.PreviewExpandedEvent.AddOwner(typeof(RadPanelBar));
        public static readonly RoutedEvent PreviewCollapsedEvent = RadPanelBarItem.PreviewCollapsedEvent.AddOwner(typeof(RadPanelBar));

        public event RadRoutedEventHandler PreviewExpanded
        {
            add { AddHandler(PreviewExpandedEvent, value); }
            remove { RemoveHandler(PreviewExpandedEvent, value); }
        }

        public event RadRoutedEventHandler PreviewCollapsed
        {
            add { AddHandler(PreviewCollapsedEvent, value); }
            remove { RemoveHandler(PreviewCollapsedEvent, value); }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadPanelBarItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadPanelBarItem();
        }
    }

    /// <summary>
    /// An expander whose header click first raises the preview event of the coming state.
    /// </summary>
    public class RadPanelBarItem : Expander
    {
        public static readonly RoutedEvent PreviewExpandedEvent = EventManager.RegisterRoutedEvent(
            "PreviewExpanded", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadPanelBarItem));

        public static readonly RoutedEvent PreviewCollapsedEvent = EventManager.RegisterRoutedEvent(
            "PreviewCollapsed", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadPanelBarItem));

        static RadPanelBarItem()
        {
            IsExpandedProperty.OverrideMetadata(typeof(RadPanelBarItem), new FrameworkPropertyMetadata(
                false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceIsExpanded));
        }

        public event RadRoutedEventHandler PreviewExpanded
        {
            add { AddHandler(PreviewExpandedEvent, value); }
            remove { RemoveHandler(PreviewExpandedEvent, value); }
        }

        public event RadRoutedEventHandler PreviewCollapsed
        {
            add { AddHandler(PreviewCollapsedEvent, value); }
            remove { RemoveHandler(PreviewCollapsedEvent, value); }
        }

        private bool _collapsingAsSibling;

        protected override void OnExpanded()
        {
            base.OnExpanded();
            var panelBar = ItemsControl.ItemsControlFromItemContainer(this) as RadPanelBar;
            if (panelBar == null)
            {
                return;
            }
            foreach (var entry in panelBar.Items)
            {
                var other = panelBar.ItemContainerGenerator.ContainerFromItem(entry) as RadPanelBarItem;
                if (other != null && other != this && other.IsExpanded)
                {
                    other._collapsingAsSibling = true;
                    other.IsExpanded = false;
                    other._collapsingAsSibling = false;
                }
            }
        }

        private static object CoerceIsExpanded(DependencyObject d, object value)
        {
            var item = (RadPanelBarItem)d;
            var expand = (bool)value;
            // Only a change made on a shown item (a click) is previewed; the initial values set
            // from markup and the collapse of a sibling are not.
            if (!item.IsLoaded || item._collapsingAsSibling || expand == item.IsExpanded)
            {
                return value;
            }
            var args = new RadRoutedEventArgs(expand ? PreviewExpandedEvent : PreviewCollapsedEvent, item);
            item.RaiseEvent(args);
            return args.Handled ? item.IsExpanded : expand;
        }
    }
}
