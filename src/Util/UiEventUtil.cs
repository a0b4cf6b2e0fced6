using System;
using Telerik.Windows;
using Telerik.Windows.Controls;

namespace ObdaDor.OutlookAddin.Util
{
    public static class UiEventUtil
    {
        /// <summary>
        /// Handles a panel bar item's PreviewExpanded/PreviewCollapsed: these come before the item
        /// changes, so the event itself says whether the item is expanded after the click.
        /// </summary>
        public static void OnAccordionItemClicked(object sender, RadRoutedEventArgs e, Action<bool> resize)
        {
            resize(e.RoutedEvent == RadPanelBarItem.PreviewExpandedEvent);
        }
    }
}
