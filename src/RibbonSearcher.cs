/*
 * Finds ribbon items whose text fields contain a search string and reports matching copies to an
 * ISearchResults sink. The instance walks tabs, then panels, then panel sources, then items,
 * building a path such as "Home > Draw > Line", while the tab title stays the group name. The
 * static item search is shared with MenuSearcher. Container items are both tested and recursed
 * into, and each level checks IsSearchCanceled before the next item, so a cancel stops the walk
 * early.
 */
using System;
using Autodesk.Internal.Windows;
using Autodesk.Windows;

namespace ZalmeVik
{
    /// <summary>
    /// Used as the search logic class for the QuickAccessToolbar search.
    /// </summary>
    class RibbonSearcher : ISearchable
    {
        /// <summary>
        /// Null tabs make Search report nothing.
        /// </summary>
        private RibbonTabCollection mTabs;

        /// <summary>
        /// Searches only the main RibbonTabs; does not search the Qat.
        /// </summary>
        public void Search(String searchText, ISearchResults feedback)
        {
            if (mTabs == null)
                return;

            // search the ribbon tabs
            foreach (var ribbonTab in mTabs)
            {
                if (feedback.IsSearchCanceled)
                    return;

                // The path starts empty, so a tab titled "Home" yields "Home" as the first path
                // segment, and the tab title is also the group name for everything beneath it.
                Search(ribbonTab, searchText, feedback, "", ribbonTab.Title);
            }
        }

        internal RibbonSearcher(RibbonTabCollection tabs)
        {
            this.mTabs = tabs;
        }

        private void Search(RibbonTab tab, String searchText, ISearchResults feedback, String itemPath, String groupName)
        {
            String tabTitle = FormatSearchResultPath(itemPath, tab.Title);
            foreach (var ribbonPanel in tab.Panels)
            {
                if (feedback.IsSearchCanceled)
                    return;

                Search(ribbonPanel, searchText, feedback, tabTitle, groupName);
            }
        }

        private void Search(RibbonPanel panel, String searchText, ISearchResults feedback, String itemPath, String groupName)
        {
            // A panel without a source has no items and is skipped.
            if (panel.Source == null)
                return;

            Search(panel.Source, searchText, feedback, itemPath, groupName);
        }

        private void Search(RibbonPanelSource panelSource, String searchText, ISearchResults feedback, String itemPath, String groupName)
        {
            String panelTitle = FormatSearchResultPath(itemPath, panelSource.Title);

            foreach (var item in panelSource.GetItemEnumerator())
            {
                if (feedback.IsSearchCanceled)
                    return;

                Search(item, searchText, feedback, panelTitle, groupName, SearchResultSource.Ribbon);
            }
        }

        // also used by the menu search
        internal static void Search(RibbonItem item, String searchText, ISearchResults feedback, String itemPath, String groupName, SearchResultSource container)
        {
            // Testing button types are never reported.
            if (item is RibbonTestingToggleButton || item is RibbonTestingButton)
                return;

            // Separators are never reported. For other items SearchItem returns true only when the
            // item itself should be added here, since containers add themselves or only their
            // children.
            if (!(item is RibbonSeparator) && SearchItem(item, searchText, feedback, itemPath, groupName))
            {
                AirSynSearchResult copy = new AirSynSearchResult();
                copy.CopyFrom(item);
                copy.GroupName = groupName;

                String baseTitle = (!String.IsNullOrEmpty(item.Name)) ? item.Name : item.Text;
                copy.Path = RibbonSearcher.FormatSearchResultPath(itemPath, baseTitle);
                copy.SearchResultSource = container;
                copy.IsVisible = true;

                feedback.Add(copy);
            }
        }

        private static bool SearchItem(RibbonItem item, String searchText, ISearchResults feedback, String itemPath, String groupName)
        {
            RibbonCommandItem commandItem = item as RibbonCommandItem;
            RibbonMenuItem menuItem = item as RibbonMenuItem;
            RibbonListButton listButton = item as RibbonListButton;
            ApplicationMenuItem appMenuItem = item as ApplicationMenuItem;

            bool foundSearchResult = false;
            // The item matches if any of Text, Name, Description, or a string Tag, ToolTip or
            // command parameter contains the search text; non-string values in those slots are
            // ignored.
            if (SearchTextExists(item.Text, searchText) ||
                SearchTextExists(item.Name, searchText) ||
                SearchTextExists(item.Description, searchText) ||
                item.Tag != null && item.Tag is String && SearchTextExists((String)item.Tag, searchText) ||
                item.ToolTip != null && item.ToolTip is String && SearchTextExists((String)item.ToolTip, searchText) ||
                commandItem != null && commandItem.CommandParameter != null && commandItem.CommandParameter is String && SearchTextExists((String)commandItem.CommandParameter, searchText))
            {
                foundSearchResult = true;
                // A plain matching item returns at once, while menu, list and application menu
                // items go on to have their children searched.
                if (menuItem == null && listButton == null && appMenuItem == null)
                    return true;
            }

            // need to recursively search these container items as well
            if (appMenuItem != null)
            {
                // recurse into the sub-items
                if (foundSearchResult)
                {
                    // check for split items.
                    if (appMenuItem.IsSplit ||
                       (!appMenuItem.IsSplit && !menuItem.HasItems))
                    {
                        // A matching application menu item is added here, with Menu as its source,
                        // when it is split or has no children; afterwards the method still returns
                        // false, so the caller does not add it twice.
                        AirSynSearchResult copy = new AirSynSearchResult();
                        copy.CopyFrom(item);
                        copy.GroupName = groupName;

                        String baseTitle = (!String.IsNullOrEmpty(item.Name)) ? item.Name : item.Text;
                        copy.Path = RibbonSearcher.FormatSearchResultPath(itemPath, baseTitle);
                        copy.SearchResultSource = SearchResultSource.Menu;
                        copy.IsVisible = true;

                        feedback.Add(copy);
                    }
                }

                String appBaseTitle = (!String.IsNullOrEmpty(appMenuItem.Name)) ? appMenuItem.Name : appMenuItem.Text;
                String path = RibbonSearcher.FormatSearchResultPath(itemPath, appBaseTitle);
                // Children get the parent's name appended to the path and are all reported with
                // Menu as their source.
                foreach (var subItem in appMenuItem.Items)
                {
                    if (feedback.IsSearchCanceled)
                        break;

                    RibbonSearcher.Search(subItem, searchText, feedback, path, groupName, SearchResultSource.Menu);
                }
            }
            else if (menuItem != null)
            {
                // A matching menu item with no children is left to the caller to add; one with
                // children is not reported itself, and only its matching children are.
                if (!menuItem.HasItems && foundSearchResult)
                {
                    return true;
                }

                // recurse into the sub-items
                String menuBaseTitle = (!String.IsNullOrEmpty(menuItem.Name)) ? menuItem.Name : menuItem.Text;
                String path = RibbonSearcher.FormatSearchResultPath(itemPath, menuBaseTitle);
                foreach (var subItem in menuItem.Items)
                {
                    if (feedback.IsSearchCanceled)
                        break;

                    RibbonSearcher.Search(subItem, searchText, feedback, path, groupName, SearchResultSource.Ribbon);
                }
            }
            else if (listButton != null)
            {
                // Currently, need top level item of a split button to be returned in the result set
                // so that when the item is clicked the menu shows.

                if (listButton.IsSplit && foundSearchResult)
                {
                    // Only a split list button is reported itself, with Ribbon as the source; a
                    // matching non-split list button yields only its matching children.
                    AirSynSearchResult copy = new AirSynSearchResult();
                    copy.CopyFrom(item);
                    copy.GroupName = groupName;

                    String baseTitle = (!String.IsNullOrEmpty(item.Name)) ? item.Name : item.Text;
                    copy.Path = RibbonSearcher.FormatSearchResultPath(itemPath, baseTitle);
                    copy.SearchResultSource = SearchResultSource.Ribbon;
                    copy.IsVisible = true;

                    feedback.Add(copy);
                }

                // recurse into the sub-items
                String listBaseTitle = (!String.IsNullOrEmpty(listButton.Name)) ? listButton.Name : listButton.Text;
                String path = RibbonSearcher.FormatSearchResultPath(itemPath, listBaseTitle);
                foreach (var subItem in listButton.Items)
                {
                    if (feedback.IsSearchCanceled)
                        break;

                    RibbonSearcher.Search(subItem, searchText, feedback, path, groupName, SearchResultSource.Ribbon);
                }
            }

            // False here means the caller adds nothing, because any container result was already
            // added above.
            return false;
        }

        private static bool SearchTextExists(String text, String searchText)
        {
            // Comparison ignores case under the current culture. Null or empty text never matches,
            // while an empty search string matches every non-empty text because IndexOf returns 0.
            return !String.IsNullOrEmpty(text) && text.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        private static string FormatSearchResultPath(string basePath, string text)
        {
            var path = !String.IsNullOrEmpty(text) ? text : "";
            // For example, basePath "Home > Draw" and text "Line" give "Home > Draw > Line". An
            // empty basePath gives just "Line", and null text with basePath "Home" gives "Home >
            // ".
            return String.IsNullOrEmpty(basePath) ? path : (basePath + " > " + path);
        }
    }
}
