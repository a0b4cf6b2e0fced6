/*
 * A highlight behavior that never highlights any item while the user types into the filtered list.
 */
using System.Collections;
using System.Collections.Generic;
using Telerik.Windows.Controls;
namespace ObdaDor.OutlookAddin.Views
{
    public class CompanyHighlightBehavior : HighlightBehavior
    {
        /// <summary>
        /// Returning -1 means no index is chosen, whatever the search text or mode.
        /// </summary>
        public override int FindHighlightedIndex(string searchText, IList filteredItems, IEnumerable<object> escapedItems, string textSearchPath, TextSearchMode textSearchMode)
        {
            return -1;
        }
    }
}
