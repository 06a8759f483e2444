/*
 * Searches the items of one MenuContent by passing each top-level item to the shared static
 * RibbonSearcher item search, tagged with Menu as the result source. Items start with a null path,
 * so each result path begins at the item's own name.
 */
using System;
using Autodesk.Internal.Windows;
using Autodesk.Windows;

namespace ZalmeVik
{
    /// <summary>
    /// Used as the search logic class for the MenuBar search.
    /// </summary>
    class MenuSearcher : ISearchable
    {
        private MenuContent mMenuContent;

        internal MenuSearcher(MenuContent menu)
        {
            this.mMenuContent = menu;
        }

        public void Search(string searchText, Autodesk.Internal.Windows.ISearchResults feedback)
        {
            if (mMenuContent == null)
                return;
            // Search the Menu
            Search(searchText, feedback, mMenuContent.Items);
        }

        private void Search(string searchText, Autodesk.Internal.Windows.ISearchResults feedback, RibbonItemCollection items)
        {
            if (mMenuContent == null)
                return;

            foreach (RibbonItem item in items)
            {
                if (feedback.IsSearchCanceled)
                    return;

                // The item's Name, or its Text when Name is empty, becomes the group name for that
                // item and all of its descendants.
                String groupText = (!string.IsNullOrEmpty(item.Name)) ? item.Name : item.Text;
                RibbonSearcher.Search(item, searchText, feedback, null, groupText, SearchResultSource.Menu);
            }
        }
    }
}
