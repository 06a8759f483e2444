/*
 * Extends the ribbon control to load tabs from compiled or plain XAML, keep contextual tabs and
 * Quick Access Toolbar state per ribbon file, and refresh items from the host application. Load
 * reads tabs through LoadTabs, saves the outgoing file's state, swaps in the new tabs, adds hidden
 * contextual tabs, imports a customization file and restores saved state. Toolbar state that
 * arrives before Loaded waits in a field until the Loaded handler applies it. UpdateUI sends the
 * active tab, floating panels, merged tabs and toolbar items through ProcessItem for enable state,
 * drop-down contents and appearance. Context-menu items are created lazily and put back into the
 * menu on each opening.
 */
using System;
using System.Xml;
using System.Xaml;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using Autodesk.Windows;
using System.Collections.ObjectModel;
using Autodesk.Internal.Windows;
using System.IO;
using System.Windows.Baml2006;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Diagnostics;
using System.Reflection.Emit;
using Microsoft.Win32;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Runtime.CompilerServices;
using AirSynControls;

namespace ZalmeVik
{
    public class ZalmeVikControl : RibbonControl, Autodesk.Internal.Windows.IRibbonControlHostWindow
    {
        /// <summary>
        /// Lower-cased path of the ribbon file last passed to Load. It is the key under which
        /// ribbon and toolbar state are read and written. While it is empty, Load skips saving the
        /// previous state.
        /// </summary>
        private string msRibbonFile;
        /// <summary>
        /// Lower-cased path of the contextual-tab file. While it is null or empty
        /// LoadContextualTabs does nothing, so contextual tabs can only appear after it is set.
        /// </summary>
        private string msContextualTabFile;
        /// <summary>
        /// Contextual tabs loaded from msContextualTabFile. Null means not loaded yet, which is the
        /// condition LoadContextualTabs and ShowContextualTab test before loading.
        /// ReloadContextualTabs resets it to null to force a fresh load.
        /// </summary>
        private RibbonTabCollection mContextualTabs;
        /// <summary>
        /// Holds the first tab collection LoadTabs ever returns, from whichever file.
        /// LoadQuickAccessToolbarState adds its tabs back to the ribbon when they are missing, so
        /// saved toolbar items can still be matched.
        /// </summary>
        private RibbonTabCollection mContextualTabsCache;
        private Window mPanelPreviewWindow;
        private CustomFloatingFrame mCustomFloatingFrame;
        private RibbonSearcher mRibbonSearcher;
        /// <summary>
        /// Toolbar state XML waiting to be applied. LoadState fills it and
        /// LoadQuickAccessToolbarState empties it after applying, so each stored state is applied
        /// at most once.
        /// </summary>
        private string msQuickAccessToolbarStateXml;
        private ZalmeVikAppearance mRibbonAppearance;
        /// <summary>
        /// 1 means customized ribbons are shown and any other value hides them. The menu check box
        /// and the ShowCustomizedRibbons calls both compare against 1.
        /// </summary>
        private int mIsCustomizedRibbonVisible;
        private string mCompanyCustomFilePath;
        /// <summary>
        /// Selects which customization file LoadCustomizedFile imports: 1 for the newest matching
        /// file in the company folder, 0 for the local file.
        /// </summary>
        private int mCustomFileType;
        private MenuItem mLocationMenu;
        private MenuItem mRibbonAppearanceMenu;
        private MenuItem mLockStudyTabsStateMenu;
        private MenuItem mCustomizeRibbonMenu;
        private MenuItem mShowCustomizedRibbonMenu;
        /// <summary>
        /// Time of the last forced full refresh. UpdateUI compares it with the current time to
        /// upgrade a partial refresh to a full one about once a second at most.
        /// </summary>
        public DateTime mLastUpdate = DateTime.Now;
        /// <summary>
        /// Ids of the contextual tabs that were visible when an appearance change began, so
        /// ReloadContextualTabs can show them again after the tabs are rebuilt.
        /// </summary>
        private IList<string> mCurrentContextualTabId = new List<string>();
        /// <summary>
        /// Switch-window icons keyed by worksheet name, built from host icon handles. Each name's
        /// icon is converted only once, until ClearSwitchFileIcons empties the cache.
        /// </summary>
        private Dictionary<string, ImageSource> mSwitchFileIcons = new Dictionary<string, ImageSource>();

        public ZalmeVikControl() : base()
        {
            // The control serves as its own host window. The host events it must expose are the
            // Destroy, HostSizeChanged and Moved events declared below, raised by the HostWindow
            // methods.
            this.HostWindow = this;

            // Loaded and Unloaded work as a pair. Loaded attaches the context-menu handler, the
            // search provider and any deferred toolbar state; Unloaded detaches them and drops the
            // created menu items.
            this.Loaded += new RoutedEventHandler(this.ZalmeVikControl_Loaded);
            this.Unloaded += new RoutedEventHandler(this.ZalmeVikControl_Unloaded);

            this.mRibbonAppearance = ZalmeVikAppearance.Normal;

            this.IsBackgroundTabRenderingEnabled = true;

            // Registered on FrameworkElement as a class handler, so the help-disabling tooltip
            // handler sees tooltip openings from every framework element in the application, not
            // only those inside this ribbon.
            EventManager.RegisterClassHandler(
                typeof(FrameworkElement),
                System.Windows.Controls.ToolTipService.ToolTipOpeningEvent,
                new ToolTipEventHandler(this.ZalmeVikControl_ToolTipOpening));

            // Starts with customized ribbons shown, which also passes that choice to
            // ZalmeVikCustomPersist before any tabs are loaded.
            this.SetCustomizedRibbonVisibility(1);
            this.mCustomFileType = 0;

            // Publishes this instance through a static field of ZalmeVikCustomPersist;
            // constructing another control replaces it.
            ZalmeVikCustomPersist.mEldeVioControl = this;
        }

        private void ZalmeVikControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribed on every Loaded and removed on every Unloaded, so a control that is
            // loaded again after unloading keeps a single subscription.
            this.ContextMenuOpened += new EventHandler<RibbonContextMenuEventArgs>(this.ZalmeVikControl_ContextMenuOpened);

            // The searcher is built over this control's live Tabs collection and is dropped on
            // Unload, so each load gets a fresh one placed at the end of the search list.
            if (this.mRibbonSearcher == null)
            {
                this.mRibbonSearcher = new RibbonSearcher(this.Tabs);
            }

            ComponentManager.ApplicationMenu.SearchableContents.Add(this.mRibbonSearcher);  // add to the end of the list

            // Applies toolbar state that LoadState stored while the control was not yet loaded;
            // when nothing is pending it does nothing.
            this.LoadQuickAccessToolbarState();
        }

        private void ZalmeVikControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing a new delegate instance works because delegate removal matches by target
            // and method, not by object identity.
            this.ContextMenuOpened -= new EventHandler<RibbonContextMenuEventArgs>(this.ZalmeVikControl_ContextMenuOpened);

            if (this.mRibbonSearcher != null)
            {
                ComponentManager.ApplicationMenu.SearchableContents.Remove(this.mRibbonSearcher);
                this.mRibbonSearcher = null;
            }

            // Each created menu item is taken out of the context menu that still holds it and its
            // field is cleared. The next opening after a reload then builds fresh items through
            // the Create methods.
            if (this.mLocationMenu != null)
            {
                this.RemoveMenuItemFromParent(this.mLocationMenu);
                this.mLocationMenu = null;
            }

            if (this.mRibbonAppearanceMenu != null)
            {
                this.RemoveMenuItemFromParent(this.mRibbonAppearanceMenu);
                this.mRibbonAppearanceMenu = null;
            }

            if (this.mLockStudyTabsStateMenu != null)
            {
                this.RemoveMenuItemFromParent(this.mLockStudyTabsStateMenu);
                this.mLockStudyTabsStateMenu = null;
            }

            if (this.mCustomizeRibbonMenu != null)
            {
                this.RemoveMenuItemFromParent(this.mCustomizeRibbonMenu);
                this.mCustomizeRibbonMenu = null;
            }

            if (this.mShowCustomizedRibbonMenu != null)
            {
                this.RemoveMenuItemFromParent(this.mShowCustomizedRibbonMenu);
                this.mShowCustomizedRibbonMenu = null;
            }
        }

        private void ZalmeVikControl_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Only menu items with a header are affected: help is turned off on their library
            // tooltip. All other tooltip openings pass through unchanged.
            MenuItem menuItem = e.Source as MenuItem;
            if (menuItem != null && menuItem.HasHeader)
            {
                Autodesk.Internal.Windows.ToolTip toolTip = menuItem.ToolTip as Autodesk.Internal.Windows.ToolTip;
                if (toolTip != null)
                {
                    toolTip.IsHelpEnabled = false;
                }
            }
        }

        /// <summary>
        /// Detaches a menu item from a ContextMenu parent. Items with any other kind of parent, or
        /// with no parent, are left alone, and null is ignored.
        /// </summary>
        private void RemoveMenuItemFromParent(MenuItem mi)
        {
            if (mi != null)
            {
                ContextMenu parent = mi.Parent as ContextMenu;
                if (parent != null)
                {
                    parent.Items.Remove(mi);
                }
            }
        }

        private ZalmeVikAppearance RibbonAppearance
        {
            get
            {
                return this.mRibbonAppearance;
            }

            set
            {
                this.mRibbonAppearance = value;
            }
        }

        /// <summary>
        /// Accepts only values from 0 up to the numeric value of Compact and ignores anything else.
        /// It only records the mode; ProcessItem, UpdateTab and UpdateFloatingPanels read it on
        /// their next pass.
        /// </summary>
        public void SetRibbonAppearance(int aMode)
        {
            if (aMode >= 0 && aMode <= (int)ZalmeVikAppearance.Compact)
            {
                this.mRibbonAppearance = (ZalmeVikAppearance)aMode;
            }
        }

        public int GetRibbonAppearance()
        {
            return (int)this.mRibbonAppearance;
        }

        /// <summary>
        /// Stores the flag and immediately shows or hides customized tabs. 1 shows them; any other
        /// value, such as 2 or -1, hides them.
        /// </summary>
        public void SetCustomizedRibbonVisibility(int visibility)
        {
            this.mIsCustomizedRibbonVisible = visibility;
            ZalmeVikCustomPersist.ShowCustomizedRibbons(this, this.mIsCustomizedRibbonVisible == 1);
        }

        public int GetCustomizedRibbonVisibility()
        {
            return this.mIsCustomizedRibbonVisible;
        }

        public void SetCompanyCustomFilePath(string path)
        {
            this.mCompanyCustomFilePath = path;
        }

        public string GetCompanyCustomFilePath()
        {
            return this.mCompanyCustomFilePath;
        }

        /// <summary>
        /// Lists the *.xml files in the folder keyed by (last write time, full path), so SortedList
        /// orders them oldest first, with the path breaking ties. On any error the list built so
        /// far is returned, possibly empty.
        /// </summary>
        private SortedList GetAllFiles(DirectoryInfo dir)
        {
            SortedList sortedList = new SortedList();
            try
            {
                FileInfo[] files = dir.GetFiles("*.xml");

                foreach (FileInfo file in files)
                {
                    sortedList.Add((file.LastWriteTime, file.FullName), file);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return sortedList;
        }

        /// <summary>
        /// Walks the sorted list from the end, newest first, and returns the first file whose
        /// product-name check passes. Example: for three files written first, second and third,
        /// where only the first two match, the second file is returned. Returns null when nothing
        /// matches, including for an empty list.
        /// </summary>
        private FileInfo GetCurProductProfile(SortedList sortedList)
        {
            for (int i = sortedList.Count - 1; i >= 0; i--)
            {
                FileInfo file = sortedList.GetByIndex(i) as FileInfo;

                if (ZalmeVikCustomPersist.CheckProductName(file.FullName))   // accoording to product name to judge which one is the current customize file
                {
                    return file;
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the company customization file to the full path of the newest matching xml
        /// file. Returns null when no folder path is set, the folder does not exist, no file passes
        /// the product check, or anything throws.
        /// </summary>
        public string GetCompanyCustomFileName()
        {
            try
            {
                if (string.IsNullOrEmpty(this.mCompanyCustomFilePath))
                {
                    return null;
                }

                DirectoryInfo directory = new DirectoryInfo(this.mCompanyCustomFilePath);
                if (!directory.Exists)
                {
                    return null;
                }

                SortedList sortedFilesList = this.GetAllFiles(directory);
                FileInfo fileInfo = this.GetCurProductProfile(sortedFilesList);
                if (fileInfo != null)
                {
                    return fileInfo.FullName;
                }

                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        public void SetCompanyCustomFileType(int type)
        {
            this.mCustomFileType = type;
        }

        public int GetCompanyCustomFileType()
        {
            return this.mCustomFileType;
        }

        /// <summary>
        /// Stored lower-cased with the invariant culture, so paths that differ only in case compare
        /// equal; setting the same path again leaves the field unchanged. The new file takes effect
        /// only the next time mContextualTabs is null.
        /// </summary>
        public string ContextualTabFile
        {
            get
            {
                return this.msContextualTabFile;
            }

            set
            {
                if (!value.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals(this.msContextualTabFile))
                {
                    this.msContextualTabFile = value.ToLower(System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }

        public void Snoop()
        {
            EldeVioUtil.Snoop(this);
        }

        /// <summary>
        /// Collects every item whose Id equals the given Id exactly (ordinal, case-sensitive)
        /// across all tabs and panels, so duplicates each appear once, in tab and panel order. Only
        /// row panels are searched recursively; items nested in other containers are not visited.
        /// An empty collection means no match.
        /// </summary>
        public RibbonItemCollection FindItems(string id)
        {
            RibbonItemCollection items = new RibbonItemCollection();
            foreach (RibbonTab tab in this.Tabs)
            {
                foreach (RibbonPanel rp in tab.Panels)
                {
                    foreach (RibbonItem ribbonItem in rp.Source.Items)
                    {
                        if (ribbonItem is RibbonRowPanel)
                        {
                            RibbonRowPanel rowPanel = ribbonItem as RibbonRowPanel;
                            this.FindItemsInRowPanel(id, items, rowPanel.Items);
                        }
                        else
                        {
                            if (ribbonItem.Id != null && ribbonItem.Id.Equals(id))
                            {
                                items.Add(ribbonItem);
                            }
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Recursive helper for FindItems: appends matches to retCollection and descends into
        /// nested row panels to any depth.
        /// </summary>
        private void FindItemsInRowPanel(string id, RibbonItemCollection retCollection, RibbonItemCollection searchCollection)
        {
            foreach (RibbonItem ribbonItem in searchCollection)
            {
                if (ribbonItem is RibbonRowPanel)
                {
                    RibbonRowPanel rowPanel = ribbonItem as RibbonRowPanel;
                    this.FindItemsInRowPanel(id, retCollection, rowPanel.Items);
                }
                else
                {
                    if (ribbonItem.Id != null && ribbonItem.Id.Equals(id))
                    {
                        retCollection.Add(ribbonItem);
                    }
                }
            }
        }

        /// <summary>
        /// Activates or deactivates the tab and shows or hides all its items; an unknown Id does
        /// nothing. The tab's own IsVisible is not changed here.
        /// </summary>
        public void ShowTab(string id, bool bShow)
        {
            RibbonTab tab = this.FindTab(id);
            if (tab != null)
            {
                tab.IsActive = bShow;
                this.ShowTab(tab, bShow);
            }
        }

        /// <summary>
        /// Showing a tab that is not on the ribbon yet triggers the first load of the
        /// contextual-tab file and a second lookup. If the Id is still unknown, nothing happens.
        /// Hiding never loads anything.
        /// </summary>
        public void ShowContextualTab(string id, bool bShow)
        {
            if (bShow)
            {
                RibbonTab tab = this.FindTab(id);
                if (tab == null)
                {
                    if (this.mContextualTabs == null)
                    {
                        this.LoadContextualTabs(true);
                    }

                    tab = this.FindTab(id);
                }

                if (tab != null)
                {
                    // The tab is made visible and active before its items are shown.
                    tab.IsVisible = true;
                    tab.IsActive = true;
                    this.ShowTab(tab, true);
                }
            }
            else
            {
                RibbonTab tab = this.FindTab(id);
                if (tab != null)
                {
                    tab.IsVisible = false;
                    this.ShowTab(tab, false);
                }
            }
        }

        public bool IsContextualTabVisible(string id)
        {
            RibbonTab tab = this.FindTab(id);
            return tab != null && tab.IsVisible;
        }

        /// <summary>
        /// Returns the Ids of tabs that are contextual and visible, in ribbon order. Each tab is
        /// looked up again by Id, and the flags of that found tab are the ones tested.
        /// </summary>
        public IList<string> GetActiveContextualTabs()
        {
            IList<string> tabs = new List<string>();

            foreach (RibbonTab tab in this.Tabs)
            {
                // the actual object at this point may have changed, find it again
                RibbonTab foundTab = this.FindTab(tab.Id);

                if (foundTab != null && foundTab.IsContextualTab && foundTab.IsVisible)
                {
                    tabs.Add(tab.Id);
                }
            }

            return tabs;
        }

        /// <summary>
        /// Loads a ribbon file without reset and with aState 0. This restores both ribbon and
        /// toolbar state and refreshes the original tab cache.
        /// </summary>
        public void Load(string file)
        {
            this.Load(file, false, 0);
        }

        /// <summary>
        /// Nothing changes when LoadTabs returns null. If a ribbon file was loaded before, the
        /// current state is saved under the old file key before msRibbonFile is replaced; the order
        /// matters because SaveCurrentState keys on msRibbonFile. aState 0 restores ribbon and
        /// toolbar state and refreshes the original tab cache, 1 restores ribbon state only, and 2
        /// restores toolbar state only.
        /// </summary>
        public void Load(string file, bool reset, int aState)
        {
            RibbonTabCollection tabs = this.LoadTabs(file);
            if (tabs != null)
            {
                if (!string.IsNullOrEmpty(this.msRibbonFile))
                {
                    if (reset)
                    {
                        // With reset, each new tab whose Id matches a current tab takes over that
                        // tab's visibility and active flags. It keeps them when the new collection
                        // replaces Tabs below.
                        foreach (RibbonTab newTab in tabs)
                        {
                            int index = -1;

                            foreach (RibbonTab tab in this.Tabs)
                            {
                                index++;

                                if (tab.Id.Equals(newTab.Id))
                                {
                                    newTab.IsVisible = tab.IsVisible;
                                    newTab.IsActive = tab.IsActive;
                                    this.Tabs[index] = newTab;
                                    break;
                                }
                            }
                        }

                        // We need to remove QAT items that may not be available in the new interface.
                        RibbonItemCollection items = QuickAccessToolBarCommands.QATXamlReader.LoadQATItems();
                        // This runs only when saved toolbar items exist. Toolbar items that do not
                        // equal the standard command at the same index are removed, stepping the
                        // index back after each removal. Example: items [A, B, X, C] against
                        // standard [A, B, C]: at i=2 X is removed, C moves to index 2 and matches,
                        // leaving [A, B, C].
                        if (items != null)
                        {
                            RibbonItemCollection standardCommands = (RibbonItemCollection)ComponentManager.QuickAccessToolBar.StandardCommands;

                            RibbonItemCollection itemsCollection = ComponentManager.QuickAccessToolBar.Items;

                            for (int i = 0; i < itemsCollection.Count; i++)
                            {
                                if (i >= standardCommands.Count || itemsCollection[i] != standardCommands[i])
                                {
                                    itemsCollection.RemoveAt(i--);
                                }
                            }

                            // Do we need to set visibility on some existing items?
                            foreach (RibbonItem stdCmd in standardCommands)
                            {
                                // Each standard command takes the visibility of the saved item
                                // with the same Id. Commands without an Id, or without a saved
                                // counterpart, keep their current visibility.
                                if (stdCmd.Id != null)
                                {
                                    foreach (RibbonItem item in items)
                                    {
                                        if (item.Id != null && stdCmd.Id.Equals(item.Id))
                                        {
                                            stdCmd.IsVisible = item.IsVisible;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Runs whether or not reset was requested, and before msRibbonFile changes, so
                    // the state is stored under the outgoing file.
                    this.SaveCurrentState();
                }

                // The new collection fully replaces the old tabs. Contextual tabs are added back
                // by LoadContextualTabs only while mContextualTabs is still null.
                this.Tabs.Clear();
                foreach (RibbonTab tab in tabs)
                {
                    this.Tabs.Add(tab);
                }

                this.msRibbonFile = file.ToLower(System.Globalization.CultureInfo.InvariantCulture);
                this.LoadContextualTabs(true);
                // Only aState 0 refreshes the original tab cache from the freshly loaded tabs, and
                // it does so before customizations are imported.
                if (aState == 0)
                {
                    ZalmeVikCustomPersist.LoadRibbonTabsCache(this.Tabs, null, ZalmeVikCustomPersist.mOriginalRibbonTabCache);
                }

                // Customizations are imported before state is restored, so the saved state applies
                // to the customized tabs.
                this.LoadCustomizedFile();

                this.LoadState(aState);
            }
        }

        /// <summary>
        /// Chooses and imports a customization file. Type 1 uses the company file; if that is
        /// missing, the stored type drops to 0, a warning is shown and the local file is tried
        /// instead. Type 0 uses the local file if it passes the product check. Failures are written
        /// to the console and never thrown.
        /// </summary>
        private void LoadCustomizedFile()
        {
            try
            {
                int fileType = this.GetCompanyCustomFileType();
                string strFileName = null;

                string strLocalFileNotExist = Module.EldeVioStrings["CustomRibbon_LocalFileNotExist"] as string;
                string strCompanyFileNotExist = Module.EldeVioStrings["CustomRibbon_CompanyFileNotExist"] as string;
                string warning = Module.EldeVioStrings["CustomRibbon_StringWarning"] as string;
                string str = null;

                if (fileType == 1)
                {
                    strFileName = this.GetCompanyCustomFileName();
                    if (string.IsNullOrEmpty(strFileName) || !File.Exists(strFileName))
                    {
                        this.SetCompanyCustomFileType(0);
                        str = strCompanyFileNotExist;
                        MessageBox.Show(str, warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        str = null;
                        fileType = 0;
                    }
                }

                if (fileType == 0)
                {
                    strFileName = ZalmeVikCustomPersist.GetCustomizedFileName();
                    if (string.IsNullOrEmpty(strFileName) || !ZalmeVikCustomPersist.CheckProductName(strFileName))
                    {
                        str = strLocalFileNotExist;
                    }
                }

                // str stays empty only when a usable file was found. For type 0 a missing local
                // file is skipped silently, because its message is never shown.
                if (string.IsNullOrEmpty(str))
                {
                    ZalmeVikCustomPersist.ImportCustomizeFile(strFileName, this.Tabs, true);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// aState 0 restores both parts, 1 only ribbon state and 2 only toolbar state; other values
        /// restore nothing. A missing stored node becomes an empty string.
        /// </summary>
        public void LoadState(int aState)
        {
            if (aState == 0 || aState == 1)
            {
                XmlNode node = AirSynManager.UIState.GetRibbonState(this.msRibbonFile, false);
                this.LoadState(node != null ? node.InnerXml : string.Empty);
            }

            if (aState == 0 || aState == 2)
            {
                XmlNode node = AirSynManager.UIState.GetQuickAccessToolbarState(this.msRibbonFile, false);
                this.msQuickAccessToolbarStateXml = node != null ? node.InnerXml : string.Empty;
                // Toolbar state is applied now only when the control is already loaded; otherwise
                // it waits for the Loaded handler.
                if (this.IsLoaded)
                {
                    this.LoadQuickAccessToolbarState();
                }
            }
        }

        /// <summary>
        /// Captures the ribbon and toolbar state XML and writes both under the current ribbon file
        /// key. When both are empty it returns without touching stored state. When only one is
        /// empty, that empty string still overwrites its stored node.
        /// </summary>
        internal void SaveCurrentState()
        {
            string stateNewRibbonXml = this.SaveState();
            string stateNewQATXml = ComponentManager.QuickAccessToolBar.SaveState();

            if (string.IsNullOrEmpty(stateNewRibbonXml) && string.IsNullOrEmpty(stateNewQATXml))
            {
                return;
            }

            XmlNode node = AirSynManager.UIState.GetRibbonState(this.msRibbonFile, true);
            if (node != null)
            {
                node.InnerXml = stateNewRibbonXml;
            }

            XmlNode qatNode = AirSynManager.UIState.GetQuickAccessToolbarState(this.msRibbonFile, true);
            if (qatNode != null)
            {
                qatNode.InnerXml = stateNewQATXml;
            }
        }

        /// <summary>
        /// Forces a fresh load of the contextual-tab file by emptying and nulling mContextualTabs.
        /// It then shows the tabs recorded in mCurrentContextualTabId again and restores toolbar
        /// state only.
        /// </summary>
        private void ReloadContextualTabs()
        {
            this.mContextualTabs.Clear();
            this.mContextualTabs = null;

            this.LoadContextualTabs(false);

            foreach (string id in this.mCurrentContextualTabId)
            {
                this.ShowContextualTab(id, true);
            }

            this.LoadState(2);
        }

        /// <summary>
        /// Loads contextual tabs once for each time mContextualTabs is null and adds them hidden
        /// and marked contextual. A tab whose Id is already on the ribbon is kept in
        /// mContextualTabs but not added a second time.
        /// </summary>
        private void LoadContextualTabs(bool aFull)
        {
            if (this.mContextualTabs != null || string.IsNullOrEmpty(this.msContextualTabFile))
            {
                return;
            }

            this.mContextualTabs = this.LoadTabs(this.msContextualTabFile);
            if (this.mContextualTabs != null)
            {
                foreach (RibbonTab tab in this.mContextualTabs)
                {
                    tab.IsContextualTab = true;
                    tab.IsVisible = false;

                    if (this.FindTab(tab.Id) == null)
                    {
                        this.Tabs.Add(tab);
                    }
                }
            }
        }

        /// <summary>
        /// First tries the path as an application resource read as compiled XAML, writing node by
        /// node and skipping nodes that fail. If that throws or yields nothing, the path is read as
        /// plain XAML with DTD processing prohibited; a failure there shows the message and
        /// rethrows. The root then decides the result: a RibbonControl gives its Tabs, a collection
        /// is returned as is, a single tab is wrapped, and anything else shows a message and
        /// returns null.
        /// </summary>
        public RibbonTabCollection LoadTabs(string sFile)
        {
            object xaml = null;
            XmlTextReader reader = null;
            try
            {
                try
                {
                    // Load object from Baml, which will load faster
                    Baml2006Reader bamlReader = new Baml2006Reader(Application.GetResourceStream(new Uri(sFile, UriKind.RelativeOrAbsolute)).Stream);
                    XamlObjectWriter writer = new XamlObjectWriter(bamlReader.SchemaContext);
                    while (bamlReader.Read())
                    {
                        try
                        {
                            writer.WriteNode(bamlReader);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    bamlReader.Close();
                    writer.Close();
                    xaml = writer.Result;
                }
                catch (Exception)
                {
                    // Fail over to load XML directly, in case the sFile is not a Baml file.
                }

                // Load object from Xml directly, used when sFile is defined.
                if (xaml == null)
                {
                    reader = new XmlTextReader(sFile);
                    reader.DtdProcessing = DtdProcessing.Prohibit;
                    xaml = System.Windows.Markup.XamlReader.Load(reader);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            RibbonTabCollection tabs = null;
            object adviserRibbon = xaml;
            // A resource dictionary root is searched for the listed keys in fixed order, and the
            // first non-null entry wins. If no key is present, the root check below rejects the
            // dictionary.
            if (xaml is ResourceDictionary)
            {
                // since the ribbon file is already a resource dictionary
                // and we'd have to create a new resource dictionary, with a key
                // of "Adviser_ribbon" and we'll simplify this by asking for the
                // key directly instead.
                adviserRibbon = (xaml as ResourceDictionary)["Adviser_Ribbon"];
                if (adviserRibbon == null)
                {
                    adviserRibbon = (xaml as ResourceDictionary)["Adviser_Contextual"];
                }

                if (adviserRibbon == null)
                {
                    adviserRibbon = (xaml as ResourceDictionary)["Synergy_Ribbon"];
                }

                if (adviserRibbon == null)
                {
                    adviserRibbon = (xaml as ResourceDictionary)["Synergy_Contextual"];
                }

                if (adviserRibbon == null)
                {
                    adviserRibbon = (xaml as ResourceDictionary)["AmiWs_Ribbon"];
                }

                if (adviserRibbon == null)
                {
                    adviserRibbon = (xaml as ResourceDictionary)["AmiWs_Contextual"];
                }

                if (adviserRibbon == null)
                {
                    adviserRibbon = (xaml as ResourceDictionary)["MFResView_Ribbon"];
                }

                if (adviserRibbon == null)
                {
                    adviserRibbon = (xaml as ResourceDictionary)["MFResView_Contextual"];
                }

                if (adviserRibbon == null)
                {
                    adviserRibbon = (xaml as ResourceDictionary)["Scandium_Ribbon"];
                }

                if (adviserRibbon == null)
                {
                    adviserRibbon = (xaml as ResourceDictionary)["Scandium_Contextual"];
                }

                if (adviserRibbon == null)
                {
                    adviserRibbon = (xaml as ResourceDictionary)["AME_Ribbon"];
                }

                if (adviserRibbon == null)
                {
                    adviserRibbon = (xaml as ResourceDictionary)["AME_Contextual"];
                }
            }

            if (adviserRibbon is RibbonControl)
            {
                tabs = (adviserRibbon as RibbonControl).Tabs;
            }
            else if (adviserRibbon is RibbonTabCollection)
            {
                tabs = adviserRibbon as RibbonTabCollection;
            }
            else if (adviserRibbon is RibbonTab)
            {
                tabs = new RibbonTabCollection();
                tabs.Add(adviserRibbon as RibbonTab);
            }
            else
            {
                MessageBox.Show("RibbonTabCollection LoadTabs(string sFile) : Unknown object at root node. The root object must be RibbonControl, RibbonTabCollection, or RibbonTab.");
                return null;
            }

            // Only the first successful call fills the cache; later files, whether ribbon or
            // contextual, leave it unchanged.
            if (this.mContextualTabsCache == null)
            {
                this.mContextualTabsCache = tabs;
            }

            return tabs;
        }

        /// <summary>
        /// Applies pending toolbar state once. Cached tabs missing from the ribbon are first added
        /// back hidden and contextual, so saved toolbar entries can find their items. Afterwards,
        /// every toolbar item that is not a standard command is added to ItemsAddedToQAT, which
        /// ShowItems and UpdateQATItems rely on.
        /// </summary>
        private void LoadQuickAccessToolbarState()
        {
            if (!string.IsNullOrEmpty(this.msQuickAccessToolbarStateXml))
            {
                foreach (RibbonTab tab in this.mContextualTabsCache)
                {
                    // Before restoring state, we need to ensure that the Ribbon still has the new items
                    if (this.FindTab(tab.Id) == null)
                    {
                        tab.IsContextualTab = true;
                        tab.IsVisible = false;
                        this.Tabs.Add(tab);
                    }
                }

                ComponentManager.QuickAccessToolBar.LoadState(this.msQuickAccessToolbarStateXml);

                // No need to load the Quick Access Toolbar state again in the future
                this.msQuickAccessToolbarStateXml = string.Empty;

                RibbonItemCollection items = (RibbonItemCollection)ComponentManager.QuickAccessToolBar.StandardCommands;
                foreach (RibbonItem item in ComponentManager.QuickAccessToolBar.Items)
                {
                    if (!items.Contains(item))
                    {
                        AirSynManager.ItemsAddedToQAT.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Hides visible contextual tabs through the base class only; their items are not hidden
        /// here.
        /// </summary>
        private void HideContextualTabs()
        {
            foreach (Autodesk.Windows.RibbonTab tab in this.Tabs)
            {
                // When opening a new file, the IsVisible property is
                // set to true for a few tabs. So let's hide them all
                // before updating.
                if (tab.IsContextualTab && tab.IsVisible)
                {
                    base.HideContextualTab(tab);
                }
            }
        }

        /// <summary>
        /// Hides every visible contextual tab whose Id is not in the keep list, hiding its items
        /// first and then the tab through the base class. Tabs in the list are left as they are.
        /// </summary>
        private void HideContextualTabs(List<string> aContextualTabs)
        {
            foreach (Autodesk.Windows.RibbonTab tab in this.Tabs)
            {
                // When opening a new file, the IsVisible property is
                // set to true for a few tabs. So let's hide them all
                // before updating.
                if (tab.IsContextualTab && tab.IsVisible && !aContextualTabs.Contains(tab.Id))
                {
                    this.ShowTab(tab, false);
                    base.HideContextualTab(tab);
                }
            }
        }

        /// <summary>
        /// Looks for the product flavor in the local-machine registry. It tries the default view,
        /// then the 32-bit view, then the 64-bit view, and stops at the first hit.
        /// </summary>
        private bool SearchVaultProduct(string aFlavor)
        {
            bool retVal = false;

            using (RegistryKey regBase = RegistryKey.OpenBaseKey(
                                        RegistryHive.LocalMachine,
                                        RegistryView.Default))
            {
                retVal = ZalmeVikControl.GetRegistryVaultExecutable(regBase, aFlavor);
            }

            if (!retVal)
            {
                using (RegistryKey regBase = RegistryKey.OpenBaseKey(
                                        RegistryHive.LocalMachine,
                                        RegistryView.Registry32))
                {
                    if (regBase != null)
                    {
                        retVal = ZalmeVikControl.GetRegistryVaultExecutable(regBase, aFlavor);
                    }
                }
            }

            if (!retVal)
            {
                using (RegistryKey regBase = RegistryKey.OpenBaseKey(
                                        RegistryHive.LocalMachine,
                                        RegistryView.Registry64))
                {
                    if (regBase != null)
                    {
                        retVal = ZalmeVikControl.GetRegistryVaultExecutable(regBase, aFlavor);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns false at once when the registry base is null or the revision string is empty.
        /// Otherwise it tries the patch suffixes .0, .1 and .2 in that order.
        /// </summary>
        private static bool GetRegistryVaultExecutable(RegistryKey registryBase, string aFlavor)
        {
            bool retVal = false;

            if (registryBase != null && !string.IsNullOrEmpty(ZalmeVikControl.mVaultRevision))
            {
                retVal = ZalmeVikControl.GetRegistryVaultExecutableByPatch(".0", registryBase, aFlavor);

                if (!retVal)
                {
                    retVal = ZalmeVikControl.GetRegistryVaultExecutableByPatch(".1", registryBase, aFlavor);
                }

                if (!retVal)
                {
                    retVal = ZalmeVikControl.GetRegistryVaultExecutableByPatch(".2", registryBase, aFlavor);
                }
            }

            return retVal;
        }

        /// <summary>
        /// The subkey name is the fixed path followed by the flavor with its surrounding spaces,
        /// the revision and the patch suffix. Success needs the key, a non-empty Executable value
        /// and an existing file at that path; a missing key returns false.
        /// </summary>
        private static bool GetRegistryVaultExecutableByPatch(string aPatch, RegistryKey registryBase, string aFlavor)
        {
            bool retVal = false;

            using (RegistryKey autodeskVaultKey = registryBase.OpenSubKey(@"SOFTWARE\Autodesk\PLM\Autodesk Vault" + aFlavor + ZalmeVikControl.mVaultRevision + aPatch))
            {
                if (autodeskVaultKey != null)
                {
                    string valueStr = (string)autodeskVaultKey.GetValue("Executable");
                    if (!string.IsNullOrEmpty(valueStr) && File.Exists(valueStr))
                    {
                        retVal = true;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Tries four flavors in order and returns true at the first installed one. The worst case
        /// is 4 flavors × 3 registry views × 3 patches = 36 key lookups. Because it is public,
        /// parameterless and returns bool, InvokeCondition can call it by name from a state file.
        /// </summary>
        public bool IsVaultExplorerInstalled()
        {
            bool retVal = false;

            retVal = this.SearchVaultProduct(@" Professional ");
            if (!retVal)
            {
                retVal = this.SearchVaultProduct(@" Workgroup ");
            }

            if (!retVal)
            {
                retVal = this.SearchVaultProduct(@" Collaboration ");
            }

            if (!retVal)
            {
                retVal = this.SearchVaultProduct(@" Basic ");
            }

            return retVal;
        }

        /// <summary>
        /// Reads the state file from disk when it exists, otherwise from an embedded resource of
        /// that name, and selects the Tab nodes under the named state. Tabs listed there, plus
        /// customized tabs, are shown; all others are hidden and deactivated. Listed tabs that
        /// exist are moved to the front in listed order, and the first becomes active. Any failure
        /// shows a message box instead of throwing.
        /// </summary>
        public void SetRibbonState(string aState, string aStateFile)
        {
            try
            {
                List<string> contextuals = new List<string> { };
                List<RibbonTab> activateAndMoveToFrontTabs = new List<RibbonTab> { };
                XmlDocument doc = new XmlDocument();
                FileInfo fileInfo = new FileInfo(aStateFile);
                if (fileInfo.Exists)
                {
                    doc.Load(aStateFile);
                }
                else
                {
                    doc.LoadXml(EldeVioUtil.ReadXmlResource(aStateFile, ""));
                }

                XmlNodeList list = doc.SelectNodes("/RibbonState/" + aState + "/Tabs/Tab");
                doc = null;

                foreach (XmlNode node in list)
                {
                    bool bCondition = true;

                    // setup a condition for one of the tabs before
                    // we make sure that it has been setup correctly.
                    if (node.Attributes != null)
                    {
                        // A condition is honored only when it is the node's sole attribute and is
                        // named exactly Condition. A false result keeps the tab out of both lists,
                        // so it ends up hidden unless it is a customized tab.
                        if (node.Attributes.Count == 1
                            && !string.IsNullOrEmpty(node.Attributes[0].Name)
                            && node.Attributes[0].Name.Equals("Condition"))
                        {
                            bCondition = this.InvokeCondition(node.Attributes[0].Value);
                        }
                    }

                    if (!string.IsNullOrEmpty(node.InnerText))
                    {
                        if (bCondition)
                        {
                            contextuals.Add(node.InnerText);
                        }

                        RibbonTab ribbonTab = this.FindTab(node.InnerText);
                        if (ribbonTab != null)
                        {
                            if (bCondition)
                            {
                                activateAndMoveToFrontTabs.Add(ribbonTab);
                            }
                        }
                    }
                }

                // Visibility is changed only when it differs, so tabs that are already correct are
                // not touched. Items are shown before IsVisible is set and hidden before it is
                // cleared.
                foreach (RibbonTab tab in this.Tabs)
                {
                    if (contextuals.Contains(tab.Id) || ZalmeVikCustomPersist.IsCustomizedTab(tab.Id))
                    {
                        if (!tab.IsVisible)
                        {
                            this.ShowTab(tab, true);
                            tab.IsVisible = true;
                        }
                    }
                    else
                    {
                        if (tab.IsVisible)
                        {
                            this.ShowTab(tab, false);
                            tab.IsActive = false;
                            tab.IsVisible = false;
                        }
                    }
                }

                // Cleared before reordering, so no tab is active while tabs are removed and
                // reinserted.
                this.ActiveTab = null;

                foreach (RibbonTab tab in activateAndMoveToFrontTabs)
                {
                    this.Tabs.Remove(tab);
                }

                // Inserting from last to first at index 0 keeps the listed order. Example: listed
                // [T1, T2] with tabs [A, T2, B, T1]: removal leaves [A, B], inserting T2 then T1
                // gives [T1, T2, A, B], and T1 becomes active.
                for (int i = activateAndMoveToFrontTabs.Count - 1; i >= 0; i--)
                {
                    this.Tabs.Insert(0, activateAndMoveToFrontTabs[i]);
                }

                if (activateAndMoveToFrontTabs.Count > 0)
                {
                    this.ActiveTab = activateAndMoveToFrontTabs[0];
                    this.ActiveTab.IsActive = true;
                }

                // Applied after the loop, so the customized-ribbon setting has the final say over
                // those tabs.
                ZalmeVikCustomPersist.ShowCustomizedRibbons(this, this.mIsCustomizedRibbonVisible == 1);

                CustomizeRibbonDlg.UpdateCustomizedRibbonTabCache();
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Unable to set ribbon state.\n{0}", ex.Message), "Unable to set ribbon state");
            }
        }

        /// <summary>
        /// Looks up a public method by name on this class and invokes it on this instance without
        /// arguments, expecting a bool. A name that does not resolve returns false. Any exception
        /// from lookup, invocation or the cast is traced and also gives false.
        /// </summary>
        private bool InvokeCondition(string aFunction)
        {
            bool retVal = false;

            try
            {
                // Get the ZalmeVikControl Type object.
                Type type = Type.GetType("ZalmeVik.ZalmeVikControl");

                // If the type was retrieved, then get the method information
                if (type != null)
                {
                    MethodInfo method = type.GetMethod(aFunction);

                    // Only invoke Methods that are available
                    if (null != method)
                    {
                        retVal = (bool)method.Invoke(this, null);

                        Trace.WriteLine("InvokeCondition(" + aFunction + ") returned: " + retVal.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Writes a state element with one contextual child per visible contextual tab, in ribbon
        /// order. An active child for the active tab follows, if there is one. LoadRibbon reads
        /// this format.
        /// </summary>
        public string SaveRibbon()
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement state = xmlDoc.CreateElement("state");
            xmlDoc.AppendChild(state);

            foreach (RibbonTab tab in this.Tabs)
            {
                if (tab.IsContextualTab && tab.IsVisible)
                {
                    XmlElement xmlEle = xmlDoc.CreateElement("contextual");
                    if (xmlEle != null)
                    {
                        xmlEle.InnerText = tab.Id;
                        state.AppendChild(xmlEle);
                    }
                }
            }

            if (this.ActiveTab != null)
            {
                XmlElement xmlEle = xmlDoc.CreateElement("active");
                if (xmlEle != null)
                {
                    xmlEle.InnerText = this.ActiveTab.Id;
                    state.AppendChild(xmlEle);
                }
            }

            return xmlDoc.InnerXml;
        }

        /// <summary>
        /// Restores the SaveRibbon format. Contextual entries are shown, and the active entry is
        /// honored only if its tab is visible by then; this holds for a saved contextual tab
        /// because its entry comes first. An empty string does nothing. Contextual tabs that are
        /// not listed are hidden, then the UI is fully refreshed.
        /// </summary>
        public void LoadRibbon(string aState)
        {
            if (aState == string.Empty)
            {
                return;
            }

            // Parse the document for active, all other tabs will be hidden
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(aState);

            List<string> contextuals = new List<string> { };

            foreach (XmlNode xmlNode in xmlDoc.DocumentElement.ChildNodes)
            {
                if (xmlNode.Name == "contextual")
                {
                    RibbonTab tab = this.FindTab(xmlNode.InnerText);
                    if (tab != null)
                    {
                        if (!tab.IsVisible)
                        {
                            this.ShowTab(tab, true);
                            tab.IsVisible = true;
                        }

                        contextuals.Add(tab.Id);
                    }
                }
                else if (xmlNode.Name == "active")
                {
                    RibbonTab tab = this.FindTab(xmlNode.InnerText);
                    if (tab != null && tab.IsVisible)
                    {
                        tab.IsActive = true;
                        this.ActiveTab = tab;
                    }
                }
            }

            this.HideContextualTabs(contextuals);

            // Update the Ribbon UI
            this.UpdateUI(true);
        }

        /// <summary>
        /// Serializes the current tabs as XAML with four-space indentation, overwriting any
        /// existing file. Errors show a message box instead of throwing, and the stream is closed
        /// either way.
        /// </summary>
        public void Save(string sFile)
        {
            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(sFile, FileMode.Create);
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.IndentChars = new string(' ', 4);
                XmlWriter writer = XmlWriter.Create(fileStream, settings);
                System.Windows.Markup.XamlWriter.Save(this.Tabs, writer);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Unable to save Ribbon.\n{0}", ex.Message), "Unable to save Ribbon");
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }

        // Typically used to change combo boxes items, like that of view
        // directions. This is also used to quickly change from locked
        // plane, to a different arbitrary plane orientation.
        public bool SetComboItem(string aId, string aValue)
        {
            bool retVal = false;

            // the File button is a RibbonButton, thus taking advantage of the
            // RibbonControl findItem.
            RibbonSplitButton button = this.FindItem(aId, false) as RibbonSplitButton;
            // Only a split button with a non-empty value is changed. The first sub-item whose Text
            // equals the value exactly becomes current and true is returned; otherwise the result
            // is false and the button is unchanged.
            if (button != null && aValue != null && aValue.Length > 0)
            {
                foreach (RibbonCommandItem item in button.Items)
                {
                    if (item.Text == aValue)
                    {
                        button.Current = item;
                        retVal = true;
                        break;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// The integer is cast directly to the auto-hide enum, so callers must pass its numeric
        /// values.
        /// </summary>
        public void SetHideMode(int aMode)
        {
            this.AutoHideMode = (RibbonAutoHideMode)aMode;
        }

        /// <summary>
        /// Each Create method builds its menu item once from the localized resource and wires its
        /// click handler. If the resource is missing, the field stays null and the next opening
        /// tries again.
        /// </summary>
        private void CreateRibbonAppearanceMenu()
        {
            if (this.mRibbonAppearanceMenu == null)
            {
                MenuItemData menuItemData = Module.AirSynResourcesI18n["RibbonAppearanceMenuItem"] as MenuItemData;

                if (menuItemData != null)
                {
                    this.mRibbonAppearanceMenu = menuItemData.CreateMenuItem();
                    this.mRibbonAppearanceMenu.Click += new RoutedEventHandler(this.RibbonAppearanceMenuItem_Click);
                }
            }
        }

        private void CreateDockingPositionsMenu()
        {
            if (this.mLocationMenu == null)
            {
                MenuItemData menuItemData = Module.AirSynResourcesI18n["RibbonLocationMenuItem"] as MenuItemData;

                if (menuItemData != null)
                {
                    this.mLocationMenu = menuItemData.CreateMenuItem();
                    this.mLocationMenu.Click += new RoutedEventHandler(this.RibbonLocationMenuItem_Click);
                }
            }
        }

        private void CreateLockStudyTabsStateMenu()
        {
            if (this.mLockStudyTabsStateMenu == null)
            {
                MenuItemData menuItemData = Module.AirSynResourcesI18n["LockStudyTabsState"] as MenuItemData;

                if (menuItemData != null)
                {
                    this.mLockStudyTabsStateMenu = menuItemData.CreateMenuItem();
                    this.mLockStudyTabsStateMenu.Click += new RoutedEventHandler(this.LockStudyTabsState_Click);
                }
            }
        }

        private void CreateCustomizeRibbonMenu()
        {
            if (this.mCustomizeRibbonMenu == null)
            {
                MenuItemData menuItemData = Module.AirSynResourcesI18n["CustomizeRibbon"] as MenuItemData;

                if (menuItemData != null)
                {
                    this.mCustomizeRibbonMenu = menuItemData.CreateMenuItem();
                    this.mCustomizeRibbonMenu.Click += new RoutedEventHandler(this.CustomizeRibbon_Click);
                }
            }
        }

        private void CreateShowCustomizedRibbonMenu()
        {
            if (this.mShowCustomizedRibbonMenu == null)
            {
                MenuItemData menuItemData = Module.AirSynResourcesI18n["ShowCustomizedRibbon"] as MenuItemData;

                if (menuItemData != null)
                {
                    this.mShowCustomizedRibbonMenu = menuItemData.CreateMenuItem();
                    this.mShowCustomizedRibbonMenu.Click += new RoutedEventHandler(this.ShowCustomizedRibbon_Click);
                }
            }
        }

        /// <summary>
        /// Each Update method first takes its item out of any other context menu that still holds
        /// it. A WPF element can have only one logical parent, so adding it to the new menu would
        /// otherwise fail. This one then checks the entry whose tag matches the current appearance.
        /// </summary>
        private void UpdateRibbonAppearanceMenu(RibbonContextMenuEventArgs e)
        {
            if (e.ContextMenu.Items.IndexOf(this.mRibbonAppearanceMenu) < 0)
            {
                ContextMenu parent = this.mRibbonAppearanceMenu.Parent as ContextMenu;
                if (parent != null)
                {
                    parent.Items.Remove(this.mRibbonAppearanceMenu);
                }
            }

            MenuItem m = EldeVioUtil.FindMenuItemByTag(this.mRibbonAppearanceMenu, "NormalAppearance");
            if (m != null)
            {
                m.IsChecked = this.mRibbonAppearance == ZalmeVikAppearance.Normal;
            }

            m = EldeVioUtil.FindMenuItemByTag(this.mRibbonAppearanceMenu, "TextOffAppearance");
            if (m != null)
            {
                m.IsChecked = this.mRibbonAppearance == ZalmeVikAppearance.TextOff;
            }

            m = EldeVioUtil.FindMenuItemByTag(this.mRibbonAppearanceMenu, "SmallAppearance");
            if (m != null)
            {
                m.IsChecked = this.mRibbonAppearance == ZalmeVikAppearance.Small;
            }

            m = EldeVioUtil.FindMenuItemByTag(this.mRibbonAppearanceMenu, "CompactAppearance");
            if (m != null)
            {
                m.IsChecked = this.mRibbonAppearance == ZalmeVikAppearance.Compact;
            }
        }

        /// <summary>
        /// Checks the entry that matches the host's current ribbon location: top, left, right or
        /// floating.
        /// </summary>
        private void UpdateDockingPositionsMenu(RibbonContextMenuEventArgs e)
        {
            if (e.ContextMenu.Items.IndexOf(this.mLocationMenu) < 0)
            {
                ContextMenu parent = this.mLocationMenu.Parent as ContextMenu;
                if (parent != null)
                {
                    parent.Items.Remove(this.mLocationMenu);
                }
            }

            RibbonDock ribbonLocation = Module.HostApplicationServices.RibbonLocation;
            MenuItem m = EldeVioUtil.FindMenuItemByTag(this.mLocationMenu, "DockTop");
            if (m != null)
            {
                m.IsChecked = ribbonLocation == RibbonDock.Top;
            }

            m = EldeVioUtil.FindMenuItemByTag(this.mLocationMenu, "DockLeft");
            if (m != null)
            {
                m.IsChecked = ribbonLocation == RibbonDock.Left;
            }

            m = EldeVioUtil.FindMenuItemByTag(this.mLocationMenu, "DockRight");
            if (m != null)
            {
                m.IsChecked = ribbonLocation == RibbonDock.Right;
            }

            m = EldeVioUtil.FindMenuItemByTag(this.mLocationMenu, "Floating");
            if (m != null)
            {
                m.IsChecked = ribbonLocation == RibbonDock.Floating;
            }
        }

        /// <summary>
        /// Mirrors the host's lock setting into the check mark.
        /// </summary>
        private void UpdateLockStudyTabsStateMenu(RibbonContextMenuEventArgs e)
        {
            if (e.ContextMenu.Items.IndexOf(this.mLockStudyTabsStateMenu) < 0)
            {
                ContextMenu parent = this.mLockStudyTabsStateMenu.Parent as ContextMenu;
                if (parent != null)
                {
                    parent.Items.Remove(this.mLockStudyTabsStateMenu);
                }
            }

            bool bLockStudyTabsState = Module.HostApplicationServices.LockStudyTabsState;
            this.mLockStudyTabsStateMenu.IsChecked = bLockStudyTabsState;
        }

        private void UpdateCustomizeRibbonMenu(RibbonContextMenuEventArgs e)
        {
            if (e.ContextMenu.Items.IndexOf(this.mCustomizeRibbonMenu) < 0)
            {
                ContextMenu parent = this.mCustomizeRibbonMenu.Parent as ContextMenu;
                if (parent != null)
                {
                    parent.Items.Remove(this.mCustomizeRibbonMenu);
                }
            }
        }

        /// <summary>
        /// Checked only when the visibility flag is exactly 1.
        /// </summary>
        private void UpdateShowCustomizedRibbonMenu(RibbonContextMenuEventArgs e)
        {
            if (e.ContextMenu.Items.IndexOf(this.mShowCustomizedRibbonMenu) < 0)
            {
                ContextMenu parent = this.mShowCustomizedRibbonMenu.Parent as ContextMenu;
                if (parent != null)
                {
                    parent.Items.Remove(this.mShowCustomizedRibbonMenu);
                }
            }

            this.mShowCustomizedRibbonMenu.IsChecked = (this.GetCustomizedRibbonVisibility() == 1);
        }

        /// <summary>
        /// Returns the first menu item whose string command parameter matches, ignoring case. Items
        /// with a non-string parameter are skipped, and null means none matched.
        /// </summary>
        private MenuItem FindMenuItemByCommandParameter(ContextMenu menu, string parameter)
        {
            foreach (object item in menu.Items)
            {
                MenuItem menuItem = item as MenuItem;
                if (menuItem != null && menuItem.CommandParameter != null)
                {
                    string p = menuItem.CommandParameter as string;
                    if (p != null)
                    {
                        if (string.Compare(p, parameter, true, System.Globalization.CultureInfo.CurrentCulture) == 0)
                        {
                            return menuItem;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Items supplied by the base menu are found before the menu is cleared. The menu is then
        /// rebuilt in a fixed order: appearance, optional panel entries, location, lock, then the
        /// two customization entries. The separator after the panel entries appears only when at
        /// least one of them exists.
        /// </summary>
        private void InitializeRibbonTabMenu(RibbonContextMenuEventArgs e)
        {
            MenuItem panelMenu = this.FindMenuItemByCommandParameter(e.ContextMenu, "ID_Panels");
            MenuItem panelTitlesMenu = this.FindMenuItemByCommandParameter(e.ContextMenu, "ID_ShowPanelTitles");
            this.UpdateRibbonAppearanceMenu(e);
            this.UpdateDockingPositionsMenu(e);
            this.UpdateLockStudyTabsStateMenu(e);
            this.UpdateCustomizeRibbonMenu(e);
            this.UpdateShowCustomizedRibbonMenu(e);
            e.ContextMenu.Items.Clear();

            e.ContextMenu.Items.Add(this.mRibbonAppearanceMenu);
            e.ContextMenu.Items.Add(new Separator());

            if (panelMenu != null)
            {
                e.ContextMenu.Items.Add(panelMenu);
            }

            if (panelTitlesMenu != null)
            {
                e.ContextMenu.Items.Add(panelTitlesMenu);
            }

            if (panelMenu != null || panelTitlesMenu != null)
            {
                e.ContextMenu.Items.Add(new Separator());
            }

            e.ContextMenu.Items.Add(this.mLocationMenu);

            e.ContextMenu.Items.Add(new Separator());
            e.ContextMenu.Items.Add(this.mLockStudyTabsStateMenu);

            e.ContextMenu.Items.Add(new Separator());
            e.ContextMenu.Items.Add(this.mShowCustomizedRibbonMenu);
            e.ContextMenu.Items.Add(this.mCustomizeRibbonMenu);
        }

        /// <summary>
        /// Same rebuild as the tab menu, with the add-to-toolbar entry in place of the panel titles
        /// entry.
        /// </summary>
        private void InitializeRibbonPanelMenu(RibbonContextMenuEventArgs e)
        {
            MenuItem qatMenu = this.FindMenuItemByCommandParameter(e.ContextMenu, "ID_AddToQAT");
            MenuItem panelMenu = this.FindMenuItemByCommandParameter(e.ContextMenu, "ID_Panels");
            this.UpdateRibbonAppearanceMenu(e);
            this.UpdateDockingPositionsMenu(e);
            this.UpdateLockStudyTabsStateMenu(e);
            this.UpdateCustomizeRibbonMenu(e);
            this.UpdateShowCustomizedRibbonMenu(e);
            e.ContextMenu.Items.Clear();

            e.ContextMenu.Items.Add(this.mRibbonAppearanceMenu);
            e.ContextMenu.Items.Add(new Separator());

            if (qatMenu != null)
            {
                e.ContextMenu.Items.Add(qatMenu);
            }

            if (panelMenu != null)
            {
                e.ContextMenu.Items.Add(panelMenu);
                e.ContextMenu.Items.Add(new Separator());
            }

            e.ContextMenu.Items.Add(this.mLocationMenu);
            e.ContextMenu.Items.Add(new Separator());
            e.ContextMenu.Items.Add(this.mLockStudyTabsStateMenu);

            e.ContextMenu.Items.Add(new Separator());
            e.ContextMenu.Items.Add(this.mShowCustomizedRibbonMenu);
            e.ContextMenu.Items.Add(this.mCustomizeRibbonMenu);
        }

        /// <summary>
        /// Like the panel menu, but the add-to-toolbar entry is disabled when a toolbar item
        /// already has the clicked item's Id. Its separator is added only when that entry is
        /// visible.
        /// </summary>
        private void InitializeRibbonItemMenu(RibbonContextMenuEventArgs e)
        {
            MenuItem qatMenu = this.FindMenuItemByCommandParameter(e.ContextMenu, "ID_AddToQAT");
            MenuItem panelMenu = this.FindMenuItemByCommandParameter(e.ContextMenu, "ID_Panels");
            this.UpdateRibbonAppearanceMenu(e);
            this.UpdateDockingPositionsMenu(e);
            this.UpdateLockStudyTabsStateMenu(e);
            this.UpdateCustomizeRibbonMenu(e);
            this.UpdateShowCustomizedRibbonMenu(e);
            e.ContextMenu.Items.Clear();

            e.ContextMenu.Items.Add(this.mRibbonAppearanceMenu);
            e.ContextMenu.Items.Add(new Separator());

            if (qatMenu != null)
            {
                e.ContextMenu.Items.Add(qatMenu);
                if (qatMenu.IsVisible)
                {
                    if (e.Item.Id != null)
                    {
                        foreach (RibbonItem stdCmd in ComponentManager.QuickAccessToolBar.Items)
                        {
                            if (stdCmd.Id != null && stdCmd.Id.Equals(e.Item.Id))
                            {
                                qatMenu.IsEnabled = false;
                                break;
                            }
                        }
                    }

                    e.ContextMenu.Items.Add(new Separator());
                }
            }

            if (panelMenu != null)
            {
                e.ContextMenu.Items.Add(panelMenu);
                e.ContextMenu.Items.Add(new Separator());
            }

            e.ContextMenu.Items.Add(this.mLocationMenu);
            e.ContextMenu.Items.Add(new Separator());
            e.ContextMenu.Items.Add(this.mLockStudyTabsStateMenu);

            e.ContextMenu.Items.Add(new Separator());
            e.ContextMenu.Items.Add(this.mShowCustomizedRibbonMenu);
            e.ContextMenu.Items.Add(this.mCustomizeRibbonMenu);
        }

        /// <summary>
        /// Creates any missing menu items, rebuilds the menu for tab, panel or item targets, and
        /// adds diagnostic entries in test mode. Other targets keep the base menu.
        /// </summary>
        private void ZalmeVikControl_ContextMenuOpened(object sender, RibbonContextMenuEventArgs e)
        {
            if (this.mRibbonAppearanceMenu == null)
            {
                this.CreateRibbonAppearanceMenu();
            }

            if (this.mLocationMenu == null)
            {
                this.CreateDockingPositionsMenu();
            }

            if (this.mLockStudyTabsStateMenu == null)
            {
                this.CreateLockStudyTabsStateMenu();
            }

            if (this.mCustomizeRibbonMenu == null)
            {
                this.CreateCustomizeRibbonMenu();
            }

            if (this.mShowCustomizedRibbonMenu == null)
            {
                this.CreateShowCustomizedRibbonMenu();
            }

            if (e.Target == RibbonContextMenuTarget.Tab)
            {
                this.InitializeRibbonTabMenu(e);
            }
            else if (e.Target == RibbonContextMenuTarget.Panel || e.Target == RibbonContextMenuTarget.PanelTitleBar)
            {
                this.InitializeRibbonPanelMenu(e);
            }
            else if (e.Target == RibbonContextMenuTarget.Item)
            {
                this.InitializeRibbonItemMenu(e);
            }

            // Test-mode entries are shared resource objects. When one is still in a previous menu,
            // it is pulled out together with the separator just before it. Its click handler is
            // attached only the first time, while it has no parent, so repeated openings do not
            // stack handlers.
            if (AirSynManager.TestMode)
            {
                if (e.Target == RibbonContextMenuTarget.Tab)
                {
                    MenuItem customFloatingFrame = (MenuItem)Module.AirSynResourcesI18n["CustomFloatingFrameMenuItem"];
                    if (customFloatingFrame != null)
                    {
                        if (e.ContextMenu.Items.IndexOf(customFloatingFrame) < 0)
                        {
                            ContextMenu parent = customFloatingFrame.Parent as ContextMenu;
                            if (parent != null)
                            {
                                int index = parent.Items.IndexOf(customFloatingFrame) - 1;
                                parent.Items.Remove(customFloatingFrame);
                                if (index >= 0 && index < parent.Items.Count && parent.Items[index] is Separator)
                                {
                                    parent.Items.RemoveAt(index);
                                }
                            }
                            else
                            {
                                customFloatingFrame.Click += new RoutedEventHandler(this.CustomFloatingFrameMenuItem_Click);
                            }

                            e.ContextMenu.Items.Add(new Separator());
                            e.ContextMenu.Items.Add(customFloatingFrame);
                        }

                        customFloatingFrame.IsChecked = this.mCustomFloatingFrame != null && this.mCustomFloatingFrame.IsVisible;
                        // The panel under the mouse is kept in Tag for the click handler.
                        customFloatingFrame.Tag = e.Panel;
                    }

                    MenuItem runGarbageCollector = (MenuItem)Module.AirSynResourcesI18n["RunGarbageCollector"];
                    if (runGarbageCollector != null && e.ContextMenu.Items.IndexOf(runGarbageCollector) < 0)
                    {
                        ContextMenu parent = runGarbageCollector.Parent as ContextMenu;
                        if (parent != null)
                        {
                            parent.Items.Remove(runGarbageCollector);
                        }
                        else
                        {
                            runGarbageCollector.Click += new RoutedEventHandler(this.RunGarbageCollectorMenuItem_Click);
                        }

                        e.ContextMenu.Items.Add(runGarbageCollector);
                    }
                }
                else if (e.Target == RibbonContextMenuTarget.Panel || e.Target == RibbonContextMenuTarget.Item)
                {
                    MenuItem panelPreview = (MenuItem)Module.AirSynResourcesI18n["PanelPreviewMenuItem"];
                    if (panelPreview != null)
                    {
                        if (e.ContextMenu.Items.IndexOf(panelPreview) < 0)
                        {
                            ContextMenu parent = panelPreview.Parent as ContextMenu;
                            if (parent != null)
                            {
                                int index = parent.Items.IndexOf(panelPreview) - 1;
                                parent.Items.Remove(panelPreview);
                                if (index >= 0 && index < parent.Items.Count && parent.Items[index] is Separator)
                                {
                                    parent.Items.RemoveAt(index);
                                }
                            }
                            else
                            {
                                panelPreview.Click += new RoutedEventHandler(this.PanelPreviewMenuItem_Click);
                            }

                            e.ContextMenu.Items.Add(new Separator());
                            e.ContextMenu.Items.Add(panelPreview);
                        }

                        // The preview handler reads the target panel from Tag and returns if it is
                        // not a panel.
                        panelPreview.Tag = e.Panel;
                    }
                }
            }
        }

        /// <summary>
        /// Stores a relative DLL location in EldeVioUtil for later lookups.
        /// </summary>
        public static void SetLocationForDLLs(string relativeLocation)
        {
            EldeVioUtil.OptionalRelativePath = relativeLocation;
        }

        /// <summary>
        /// Returns null when the name is missing or its value is not a string.
        /// </summary>
        public static string GetAirSynString(string name)
        {
            return Module.EldeVioStrings[name] as string;
        }

        /// <summary>
        /// Every appearance choice reloads the ribbon file with aState 1, reloads contextual tabs
        /// and toolbar state, and only then stores the new mode, which later refresh passes apply.
        /// The contextual tabs visible beforehand are recorded first so the reload can show them
        /// again.
        /// </summary>
        private void RibbonAppearanceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = e.Source as MenuItem;
            string id = string.Empty;

            this.mCurrentContextualTabId = this.GetActiveContextualTabs();

            string tag = (string)menuItem.Tag;
            if (tag == "NormalAppearance")
            {
                // The active tab's Id, if there is one, is kept because Load replaces the tab
                // objects and the tab is found again by Id afterwards.
                id = this.ActiveTab?.Id;
                this.Load(this.msRibbonFile, false, 1);
                this.ReloadContextualTabs();
                this.mRibbonAppearance = ZalmeVikAppearance.Normal;
                this.ActiveTab = this.FindTab(id);
            }
            else if (tag == "TextOffAppearance")
            {
                id = this.ActiveTab?.Id;
                this.Load(this.msRibbonFile, false, 1);
                this.ReloadContextualTabs();
                this.mRibbonAppearance = ZalmeVikAppearance.TextOff;
                this.ActiveTab = this.FindTab(id);
            }
            else if (tag == "SmallAppearance")
            {
                id = this.ActiveTab?.Id;
                this.Load(this.msRibbonFile, false, 1);
                this.ReloadContextualTabs();
                this.mRibbonAppearance = ZalmeVikAppearance.Small;
                this.ActiveTab = this.FindTab(id);
            }
            else if (tag == "CompactAppearance")
            {
                id = this.ActiveTab?.Id;
                this.Load(this.msRibbonFile, false, 1);
                this.ReloadContextualTabs();
                this.mRibbonAppearance = ZalmeVikAppearance.Compact;
                this.ActiveTab = this.FindTab(id);
            }
            else if (tag == "ResetRibbon")
            {
                // Reset asks for confirmation first. On yes, the file is reloaded with reset, so
                // tabs and toolbar return to the file's definitions; appearance, location and lock
                // go back to normal, top and unlocked.
                if (MessageBox.Show(Module.EldeVioStrings["ResetRibbon1"]?.ToString() + "\n" + Module.EldeVioStrings["ResetRibbon2"]?.ToString(), Module.HostApplicationName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    id = this.ActiveTab?.Id;
                    this.Load(this.msRibbonFile, true, 1);
                    this.ReloadContextualTabs();
                    this.mRibbonAppearance = ZalmeVikAppearance.Normal;
                    Module.HostApplicationServices.RibbonLocation = RibbonDock.Top;
                    Module.HostApplicationServices.LockStudyTabsState = false;
                    this.ActiveTab = this.FindTab(id);
                }
            }
        }

        /// <summary>
        /// Maps the tag to a dock position; unknown tags change nothing.
        /// </summary>
        private void RibbonLocationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = e.Source as MenuItem;
            string location = (string)menuItem.Tag;
            if (location == "DockTop")
            {
                Module.HostApplicationServices.RibbonLocation = RibbonDock.Top;
            }
            else if (location == "DockLeft")
            {
                Module.HostApplicationServices.RibbonLocation = RibbonDock.Left;
            }
            else if (location == "DockRight")
            {
                Module.HostApplicationServices.RibbonLocation = RibbonDock.Right;
            }
            else if (location == "Floating")
            {
                Module.HostApplicationServices.RibbonLocation = RibbonDock.Floating;
            }
        }

        /// <summary>
        /// Copies the item's IsChecked, as it stands when the click arrives, into the host setting.
        /// </summary>
        private void LockStudyTabsState_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = e.Source as MenuItem;

            if (menuItem == null)
            {
                return;
            }

            if (menuItem.IsChecked)
            {
                Module.HostApplicationServices.LockStudyTabsState = true;
            }
            else
            {
                Module.HostApplicationServices.LockStudyTabsState = false;
            }
        }

        private void CustomizeRibbon_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = e.Source as MenuItem;

            if (menuItem == null)
            {
                return;
            }

            CustomizeRibbonDlg.CreateCustomizeRibbonDlg(this);
        }

        /// <summary>
        /// Checked maps to 1 and unchecked to 0, which also shows or hides the customized tabs at
        /// once.
        /// </summary>
        private void ShowCustomizedRibbon_Click(object sender, RoutedEventArgs e)
        {
            // show customized ribbon or not
            MenuItem menuItem = e.Source as MenuItem;

            if (menuItem == null)
            {
                return;
            }

            this.SetCustomizedRibbonVisibility(menuItem.IsChecked == true ? 1 : 0);
        }

        /// <summary>
        /// Reuses the preview window while it is visible, only swapping the panel it shows.
        /// Otherwise it builds a new fixed-width window centred on screen, owned by the host
        /// application window when a handle for it exists.
        /// </summary>
        private void PanelPreviewMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = e.Source as MenuItem;

            if (menuItem == null)
            {
                return;
            }

            RibbonPanel panel = menuItem.Tag as RibbonPanel;

            if (panel == null)
            {
                return;
            }

            if (this.mPanelPreviewWindow == null || !this.mPanelPreviewWindow.IsVisible)
            {
                PanelPreview previewControl = new PanelPreview();
                previewControl.Source = panel.Source;
                previewControl.VerticalAlignment = VerticalAlignment.Top;
                previewControl.HorizontalAlignment = HorizontalAlignment.Stretch;

                this.mPanelPreviewWindow = new Window();
                this.mPanelPreviewWindow.Title = "Panel Preview";
                this.mPanelPreviewWindow.Width = 500;
                this.mPanelPreviewWindow.ResizeMode = ResizeMode.NoResize;
                this.mPanelPreviewWindow.SizeToContent = SizeToContent.Height;
                this.mPanelPreviewWindow.ShowInTaskbar = false;
                this.mPanelPreviewWindow.Content = previewControl;
                this.mPanelPreviewWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                if (ComponentManager.ApplicationWindow != System.IntPtr.Zero)
                {
                    WindowInteropHelper wop = new WindowInteropHelper(this.mPanelPreviewWindow);
                    wop.Owner = ComponentManager.ApplicationWindow;
                }
            }
            else
            {
                PanelPreview panelPreview = this.mPanelPreviewWindow.Content as PanelPreview;
                if (panelPreview != null)
                {
                    panelPreview.Source = panel.Source;
                }
            }

            this.mPanelPreviewWindow.Show();
        }

        /// <summary>
        /// Toggles the frame: a visible frame is closed; otherwise a new one is created and shown.
        /// </summary>
        private void CustomFloatingFrameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.mCustomFloatingFrame != null && this.mCustomFloatingFrame.IsVisible)
            {
                this.mCustomFloatingFrame.Close();
                return;
            }

            if (this.mCustomFloatingFrame == null || !this.mCustomFloatingFrame.IsVisible)
            {
                this.mCustomFloatingFrame = new CustomFloatingFrame();
                this.mCustomFloatingFrame.Title = "Custom Frame";

                this.mCustomFloatingFrame.ShowWindow();
            }
        }

        /// <summary>
        /// Collecting twice around the finalizer wait also reclaims objects released by finalizers
        /// that ran in between.
        /// </summary>
        private void RunGarbageCollectorMenuItem_Click(object sender, RoutedEventArgs e)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            EldeVioUtil.ShowMessage("Garbage collection is completed successfully.", "Garbage Collector");
        }

        #region IRibbonControlHostWindow Members
        public event EventHandler Destroy;
        public event EventHandler<RibbonHostWindowSizeEventArgs> HostSizeChanged;
        public event EventHandler Moved;

        public void ClearSwitchFileIcons()
        {
            this.mSwitchFileIcons.Clear();
        }

        /// <summary>
        /// Refreshes item state. A partial request becomes full when more than 1000 ms have passed
        /// since the last forced full refresh, which also restarts the clock. Example: last full
        /// refresh at 0 ms, call at 1200 ms gives a full refresh and sets the mark to 1200.
        /// Math.Abs also forces a full refresh if the clock moved backwards by more than a second.
        /// </summary>
        public void UpdateUI(bool aFull)
        {
            DateTime now = DateTime.Now;

            // The update of the UI sometimes blocks within the same millisecond; it
            // will do a full update if it's been 1 second since the last full update.
            if (Math.Abs((now - mLastUpdate).TotalMilliseconds) > 1000)
            {
                aFull = true;
                this.mLastUpdate = now;
            }

            if (aFull)
            {
                // Will cause the object to execute its CanExecute handler.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }

            // Ensure that our tab event handlers have been destroyed.
            foreach (RibbonTab tab in this.Tabs)
            {
                // Detaching before attaching keeps exactly one subscription per tab, however often
                // UpdateUI runs and whichever tabs were added since.
                if (tab != null)
                {
                    tab.Activated -= this.OnTabActivated;
                    tab.Deactivated -= this.OnTabDeactivated;
                    tab.Activated += this.OnTabActivated;
                    tab.Deactivated += this.OnTabDeactivated;
                }
            }

            // Order: active tab, floating panels of other tabs, merged contextual tabs, then
            // toolbar items.
            this.UpdateTab(this.ActiveTab, aFull);
            this.UpdateFloatingPanels(aFull);
            this.UpdateMergedTabs(aFull);
            this.UpdateQATItems(aFull);
        }

        /// <summary>
        /// User-added QAT items are processed only when they are not on the active tab, if any, so
        /// they are not processed twice; standard commands are always processed as QAT items.
        /// </summary>
        private void UpdateQATItems(bool aFull)
        {
            // The item added to the QAT with right click won't be updated otherwise.
            foreach (RibbonItem item in AirSynManager.ItemsAddedToQAT)
            {
                if (item.Id != null)
                {
                    RibbonItem i = this.ActiveTab != null ? this.ActiveTab.FindItem(item.Id, false) : null;
                    if (i == null)
                    {
                        this.ProcessItem(item, aFull, false);
                    }
                }
            }

            // Standard commands are passed with aQAT true, so ProcessItem updates their state but
            // never changes their size, text or label visibility.
            foreach (RibbonItem item in ComponentManager.QuickAccessToolBar.StandardCommands)
            {
                this.ProcessItem(item, aFull, true);
            }
        }

        /// <summary>
        /// Visible merged contextual tabs are refreshed even when not active. A hidden one with the
        /// Id below instead gets its selection item reset, but only when exactly one such item
        /// exists.
        /// </summary>
        private void UpdateMergedTabs(bool aFull)
        {
            if (this.Tabs == null)
            {
                return;
            }

            foreach (RibbonTab tab in this.Tabs)
            {
                if (tab.IsMergedContextualTab)
                {
                    if (tab.IsVisible)
                    {
                        this.UpdateTab(tab, aFull);
                    }
                    else
                    {
                        if (tab.Id.Equals("ID_FibersShellTab"))
                        {
                            // This is to fix a bug with that contextual tab,
                            // it will update the value of the Contours spinner
                            // at 3 right after creating of a transformed part.
                            RibbonItemCollection items = this.FindItems("ID_FiberSelection");
                            if (items.Count == 1)
                            {
                                RibbonSliderEx spinner = items[0] as RibbonSliderEx;
                                if (spinner != null)
                                {
                                    // Assume 2 is the Adviser default.
                                    spinner.Value = 2;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes floating, visible panels of tabs that are visible but not active, since
        /// UpdateTab handles the active tab. In compact appearance each panel's row breaks are
        /// flattened first.
        /// </summary>
        private void UpdateFloatingPanels(bool aFull)
        {
            if (this.Tabs == null)
            {
                return;
            }

            foreach (RibbonTab tab in this.Tabs)
            {
                if (tab.IsVisible && !tab.IsActive)
                {
                    foreach (RibbonPanel panel in tab.Panels)
                    {
                        if (panel.IsFloating && panel.IsVisible)
                        {
                            if (this.mRibbonAppearance == ZalmeVikAppearance.Compact)
                            {
                                this.CompactPanel(panel.Source.Items);
                            }

                            this.ProcessItems(panel.Source.Items, aFull);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates one item and returns its enable state, or false when it is not processed. The
        /// host's combo count drives the visibility of two job-manager items: count 1 shows
        /// ID_JobManager and hides ID_JobManagerMultiple, count 3 does the reverse, and the
        /// multiple item is processed even while hidden. A partial update only asks the command
        /// handler; a full update also fills drop-downs by item type. For ribbon items, appearance
        /// rules then adjust size, text and labels.
        /// </summary>
        private bool ProcessItem(RibbonItem aItem, bool aFullUpdate, bool aQAT)
        {
            bool dontHideQuickComboNoF1Visibility = aItem.Id == "ID_JobManagerMultiple";

            if (aItem.Id == "ID_JobManager")
            {
                int comboCount = Module.HostApplicationServices.GetComboItemCount("ID_JobManagerMultiple");
                aItem.IsVisible = comboCount == 1; // The "manual" ItemCount val is equal to 1
            }

            if (dontHideQuickComboNoF1Visibility == true)
            {
                int comboCount = Module.HostApplicationServices.GetComboItemCount("ID_JobManagerMultiple");
                aItem.IsVisible = comboCount > 1; // The "manual" ItemCount val is equal to 1
            }

            if (aItem != null && (aItem.IsVisible || dontHideQuickComboNoF1Visibility == true))
            {
                RibbonListButton listButton = aItem as RibbonListButton;
                RibbonCombo combo = aItem as RibbonCombo;
                RibbonLabel label = aItem as RibbonLabel;

                RibbonComboEx comboEx = aItem as RibbonComboEx;
                RibbonComboFollow follow = aItem as RibbonComboFollow;
                RibbonQuickCombo quickCombo = aItem as RibbonQuickCombo;

                // Before we update, we need to ensure that the changes
                // in the code exist in the XAML as well.
                if (!aFullUpdate)
                {
                    // Partial refreshes stop at the command handler's CanExecute and skip the
                    // type-specific work below.
                    ComponentManager.CommandHandler.CanExecute(aItem);
                }
                else if (aItem is RibbonImageCombo)
                {
                    // The host's selection is matched against sub-item text after sanitizing both
                    // and ignoring case. When the selection is empty or unmatched, or the command
                    // cannot execute, the list has no current item.
                    if ((ComponentManager.CommandHandler as GlobalCommandHandler).CanExecuteListButton(aItem, listButton))
                    {
                        // Before we check if any item is current, we need to see
                        // if the element is supposed to be hidden, this is used for the
                        // view direction now.
                        // Get items selection from HostApplicationServices
                        string id = EldeVioUtil.SanitizeUILabel(Module.HostApplicationServices.GetSelectedItem(aItem.Id));

                        if (!string.IsNullOrEmpty(id))
                        {
                            string current = string.Empty;
                            // Check if the current item matches the item that is selected
                            if (listButton.Current != null)
                            {
                                current = EldeVioUtil.SanitizeUILabel(listButton.Current.Text);
                            }

                            if (listButton.Current == null || current != id)
                            {
                                // Set the current item to null, in case the item isn't in list.
                                listButton.Current = null;

                                // Iterate through list button's items for the selected items
                                foreach (RibbonItem item in listButton.Items)
                                {
                                    if (item != null && !string.IsNullOrEmpty(item.Text))
                                    {
                                        current = EldeVioUtil.SanitizeUILabel(item.Text);
                                        if (current.ToUpper().Equals(id.ToUpper()))
                                        {
                                            listButton.Current = item;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            listButton.Current = null;
                        }
                    }
                    else
                    {
                        listButton.Current = null;
                    }
                }
                else if (aItem is RibbonPartPairsWindow)
                {
                    RibbonPartPairsWindow ppw = (aItem as RibbonPartPairsWindow);

                    // The problem is that the drop-down list is regenerated
                    // each time, so the current selection is cleared and
                    // cannot be reused to close the window.
                    if (!ppw.IsOpened)
                    {
                        // The list is rebuilt only while closed and is enabled only for more than
                        // one paired part. Entries are capped by the available command Ids.
                        // Example: 5 parts and 3 Ids give 3 buttons using Ids 0 to 2.
                        string[] cmdIds = MenuServices.PartPairCommandIds;

                        Collection<string> partNames = new Collection<string>();
                        Module.HostApplicationServices.GetPairedParts(ref partNames);

                        if (partNames != null && partNames.Count > 1)
                        {
                            GlobalCommandHandler.TrySetEnableState(ppw, true);

                            List<int> filesWithoutIcons = new List<int> { };

                            ppw.Items.Clear();
                            for (int i = 0; i < Math.Min(partNames.Count, cmdIds.Length); i++)
                            {
                                RibbonSplitButton button = new RibbonSplitButton();
                                button.Id = cmdIds[i];
                                button.Text = partNames[i];
                                filesWithoutIcons.Add(i);
                                ppw.Items.Add(button);
                            }
                        }
                        else
                        {
                            GlobalCommandHandler.TrySetEnableState(ppw, false);
                        }
                    }
                }
                else if (aItem is RibbonSwitchWindow)
                {
                    RibbonSwitchWindow rsw = (aItem as RibbonSwitchWindow);

                    // The problem is that the drop-down list is regenerated
                    // each time, so the current selection is cleared and
                    // cannot be reused to close the window.
                    if (!rsw.IsOpened)
                    {
                        // Same rebuild rule as the pair window. Entries are numbered from 1, so
                        // the first worksheet is shown as 1 - name, and each uses the cached icon
                        // for its name when present.
                        string[] cmdIds = MenuServices.ActivateSheetCommandIds;

                        Collection<string> fileNames = new Collection<string>();
                        Module.HostApplicationServices.GetWorksheetNames(ref fileNames);

                        if (fileNames != null && fileNames.Count > 1)
                        {
                            GlobalCommandHandler.TrySetEnableState(rsw, true);

                            List<int> filesWithoutIcons = new List<int> { };

                            rsw.Items.Clear();
                            for (int i = 0; i < Math.Min(fileNames.Count, cmdIds.Length); i++)
                            {
                                OpenDocumentItem button = new OpenDocumentItem();
                                button.Id = cmdIds[i];
                                button.Text = (i + 1).ToString() + " - " + fileNames[i];
                                button.FullName = button.Text;
                                button.OpenDocumentIndex = i;

                                ImageSource imageSource;
                                if (this.mSwitchFileIcons.TryGetValue(fileNames[i], out imageSource))
                                {
                                    button.Image = imageSource;
                                    button.LargeImage = imageSource;
                                }
                                else
                                {
                                    filesWithoutIcons.Add(i);
                                }

                                rsw.Items.Add(button);
                            }

                            // get icons
                            if (filesWithoutIcons.Count > 0)
                            {
                                // Icons are requested only for indexes without a cached icon, and
                                // the handle for the i-th requested file is read at position i*2.
                                // Example: requests for indexes 1 and 3 read handles 0 and 2. Zero
                                // handles are skipped; each converted 16x16 icon is cached by
                                // worksheet name and set on its entry.
                                Collection<IntPtr> iconList = new Collection<IntPtr>();
                                Module.HostApplicationServices.GetWorksheetIcons(ref iconList, filesWithoutIcons, filesWithoutIcons.Count);

                                for (int i = 0; i < filesWithoutIcons.Count; i++)
                                {
                                    IntPtr hIcon = iconList[i * 2];
                                    if (hIcon != System.IntPtr.Zero)
                                    {
                                        BitmapSource bitmapSource = Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(16, 16));
                                        if (bitmapSource != null)
                                        {
                                            this.mSwitchFileIcons[fileNames[filesWithoutIcons[i]]] = bitmapSource;
                                            rsw.Items[filesWithoutIcons[i]].Image = bitmapSource;
                                            rsw.Items[filesWithoutIcons[i]].LargeImage = bitmapSource;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            GlobalCommandHandler.TrySetEnableState(rsw, false);
                        }
                    }
                }
                else if (aItem is RibbonComboFollow)
                {
                    // This is an automadic configuration of the command properties.
                    (ComponentManager.CommandHandler as GlobalCommandHandler).CanExecuteListButton(aItem, follow);

                    // mesh split grabib button driven by the follow combo selection, and
                    // interupts the required follow selection
                    string current = EldeVioUtil.SanitizeUILabel(aItem.Text);
                    // Only the two listed commands follow the host selection. When the sanitized
                    // selection differs from the shown text, the first sub-item with that
                    // sanitized text supplies the text and images.
                    string id = EldeVioUtil.SanitizeUILabel(Module.HostApplicationServices.GetSelectedItem(aItem.Id));
                    if (!string.IsNullOrEmpty(id) && !current.Equals(id)
                        && (aItem.Id.Equals("ID_AnalyseButton") || aItem.Id.Equals("ID_CreateMeshSplit")))
                    {
                        // Iterate through list button's items for the selected items
                        foreach (RibbonItem item in follow.Items)
                        {
                            if (item != null && !string.IsNullOrEmpty(item.Text))
                            {
                                if (EldeVioUtil.SanitizeUILabel(item.Text).Equals(id))
                                {
                                    aItem.Text = item.Text;
                                    this.ToggleImageSource(follow, item);
                                    break;
                                }
                            }
                        }
                    }
                }
                else if(listButton != null || combo != null || comboEx != null || quickCombo != null)
                {
                    // Other list-like items go to the matching command-handler check. The extended
                    // combo is tested first, then list button, combo and quick combo.
                    GlobalCommandHandler ghc = ComponentManager.CommandHandler as GlobalCommandHandler;

                    if(comboEx != null)
                    {
                        ghc.CanExecuteComboEx(aItem, comboEx);
                    }
                    else if(listButton != null)
                    {
                        ghc.CanExecuteListButton(aItem, listButton);
                    }
                    else if(combo != null)
                    {
                        ghc.CanExecuteCombo(aItem, combo);
                    }
                    else if(quickCombo != null)
                    {
                        ghc.CanExecuteQuickCombo(aItem, quickCombo);
                    }
                }

                // Disable tool tips on spinner items and THEIR sub-items
                // as they don't show up properly in Ribbon
                if (aItem as RibbonComboNoF1 != null)
                {
                    // Help is turned off on the item's tooltip and on each sub-item's tooltip.
                    Autodesk.Windows.RibbonToolTip tt = aItem.ToolTip as Autodesk.Windows.RibbonToolTip;

                    if (tt != null)
                    {
                        tt.IsHelpEnabled = false;
                    }

                    foreach (var spinnerItem in (aItem as Autodesk.Windows.RibbonList).Items)
                    {
                        Autodesk.Windows.RibbonToolTip tooltip = (spinnerItem as Autodesk.Windows.RibbonItem).ToolTip as Autodesk.Windows.RibbonToolTip;

                        if (tooltip != null)
                        {
                            tooltip.IsHelpEnabled = false;
                        }
                    }
                }

                // Appearance rules apply only to ribbon items. Small and compact force items with
                // an image to standard size. Any mode other than normal hides and disables labels
                // and hides text on non-combo items. Normal mode restores nothing here; the
                // appearance handler reloads the ribbon for that.
                if (!aQAT)
                {
                    if (this.mRibbonAppearance == ZalmeVikAppearance.Small || this.mRibbonAppearance == ZalmeVikAppearance.Compact)
                    {
                        if (aItem.Image != null)
                        {
                            aItem.Size = RibbonItemSize.Standard;
                        }
                    }

                    if (label != null)
                    {
                        if (this.mRibbonAppearance != ZalmeVikAppearance.Normal)
                        {
                            label.IsEnabled = false;
                            label.IsVisible = false;
                        }
                    }
                    else
                    {
                        // RibbonCombo has issues with showing text.
                        if (combo == null && this.mRibbonAppearance != ZalmeVikAppearance.Normal)
                        {
                            if (aItem.Text != null)
                            {
                                aItem.ShowText = false;
                            }
                        }
                    }
                }

                return GlobalCommandHandler.TryGetEnableState(aItem);
            }

            return false;
        }

        /// <summary>
        /// Copies the command's small and large images onto the follow item, each rebuilt as a new
        /// BitmapImage using the source image's text form as a URI. Images of other types, or text
        /// that does not build an image, leave the follow item's image unchanged.
        /// </summary>
        private void ToggleImageSource(RibbonComboFollow aFollow, RibbonItem aCommand)
        {
            string imageOriginalId = string.Empty;

            BitmapImage imageBitmapImage = aCommand.Image as BitmapImage;
            if (imageBitmapImage != null)
            {
                imageOriginalId = imageBitmapImage.ToString();
            }
            else
            {
                BitmapFrame imageBitmapFrame = aCommand.Image as BitmapFrame;
                if (imageBitmapFrame != null)
                {
                    imageOriginalId = imageBitmapFrame.ToString();
                }
            }

            if (!string.IsNullOrEmpty(imageOriginalId))
            {
                BitmapImage bitmapImage = null;

                try
                {
                    bitmapImage = new BitmapImage(new Uri(imageOriginalId, UriKind.RelativeOrAbsolute));
                }
                catch (Exception)
                {
                    bitmapImage = null;
                }

                if (bitmapImage != null)
                {
                    aFollow.Image = bitmapImage;
                }
            }

            imageOriginalId = string.Empty;

            BitmapImage largeImageBitmapImage = aCommand.LargeImage as BitmapImage;
            if (largeImageBitmapImage != null)
            {
                imageOriginalId = largeImageBitmapImage.ToString();
            }
            else
            {
                BitmapFrame largeImageBitmapFrame = aCommand.LargeImage as BitmapFrame;
                if (largeImageBitmapFrame != null)
                {
                    imageOriginalId = largeImageBitmapFrame.ToString();
                }
            }

            if (!string.IsNullOrEmpty(imageOriginalId))
            {
                BitmapImage bitmapImage = null;

                try
                {
                    bitmapImage = new BitmapImage(new Uri(imageOriginalId, UriKind.RelativeOrAbsolute));
                }
                catch (Exception)
                {
                    bitmapImage = null;
                }

                if (bitmapImage != null)
                {
                    aFollow.LargeImage = bitmapImage;
                }
            }
        }

        /// <summary>
        /// Processes every item, descending into row panels, and returns true if any processed item
        /// is enabled.
        /// </summary>
        private bool ProcessItems(RibbonItemCollection aItems, bool aFullUpdate)
        {
            bool retVal = false;

            foreach (RibbonItem item in aItems)
            {
                RibbonRowPanel rowPanel = item as RibbonRowPanel;
                if (rowPanel != null)
                {
                    // Even in compact mode, still update dropdown button behavior.
                    retVal |= this.ProcessItems(rowPanel.Items, aFullUpdate);
                    continue;
                }

                retVal |= this.ProcessItem(item, aFullUpdate, false);
            }

            return retVal;
        }

        /// <summary>
        /// Replaces each row break, at any row-panel depth, with a hidden separator in place, so
        /// rows run together. The breaks are not kept; the appearance handler reloads the file,
        /// which builds new items.
        /// </summary>
        private void CompactPanel(RibbonItemCollection aItems)
        {
            for (int i = 0; i < aItems.Count; i++)
            {
                RibbonItem item = aItems[i];

                RibbonRowPanel rowPanel = item as RibbonRowPanel;
                RibbonRowBreak rowBreak = item as RibbonRowBreak;
                if (rowPanel != null)
                {
                    this.CompactPanel(rowPanel.Items);
                }
                else if (rowBreak != null)
                {
                    aItems[i] = new RibbonSeparator();
                    aItems[i].IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Hiding skips items recorded as added to the toolbar, so those stay visible; showing
        /// applies to every item. Row panels are descended into.
        /// </summary>
        public void ShowItems(RibbonItemCollection aItems, bool aVisible)
        {
            foreach (RibbonItem item in aItems)
            {
                RibbonRowPanel rowPanel = item as RibbonRowPanel;
                if (rowPanel != null)
                {
                    this.ShowItems(rowPanel.Items, aVisible);
                }
                else
                {
                    if (aVisible || !AirSynManager.ItemsAddedToQAT.Contains(item))
                    {
                        item.IsVisible = aVisible;
                    }
                }
            }
        }

        /// <summary>
        /// Changes the visibility of every item in every panel of the tab, not the tab's own
        /// IsVisible.
        /// </summary>
        public void ShowTab(RibbonTab aTab, bool aVisible)
        {
            for (int i = 0; i < aTab.Panels.Count; i++)
            {
                RibbonPanel panel = aTab.Panels[i];
                this.ShowItems(panel.Source.Items, aVisible);
            }
        }

        /// <summary>
        /// In compact appearance, rows are flattened in every panel of the tab, even when the tab
        /// is inactive. Items are processed panel by panel, only for an active or merged tab that
        /// is visible.
        /// </summary>
        private void UpdateTab(RibbonTab aTab, bool aFullUpdate)
        {
            if (aTab == null)
            {
                return;
            }

            for (int i = 0; i < aTab.Panels.Count; i++)
            {
                RibbonPanel panel = aTab.Panels[i];

                if (this.mRibbonAppearance == ZalmeVikAppearance.Compact)
                {
                    this.CompactPanel(panel.Source.Items);
                }

                if (aTab.IsActive || aTab.IsMergedContextualTab)
                {
                    if (aTab.IsVisible && panel.IsVisible)
                    {
                        this.ProcessItems(panel.Source.Items, aFullUpdate);
                    }
                }
            }
        }

        /// <summary>
        /// Activation always triggers a full refresh of that tab.
        /// </summary>
        private void OnTabActivated(object sender, EventArgs e)
        {
            RibbonTab tab = sender as RibbonTab;
            if (tab != null)
            {
                this.UpdateTab(tab, true);
            }
        }

        /// <summary>
        /// Leaving the threshold tab sends a finish command to the host and hides the tab.
        /// </summary>
        private void OnTabDeactivated(object sender, EventArgs e)
        {
            RibbonTab ribbonTab = sender as RibbonTab;
            if (ribbonTab != null && ribbonTab.Id.Equals("ID_ThresholdTab"))
            {
                // This in confused with NumThreshold thus, we have to end Thresholds.
                Module.HostApplicationServices.HandleCommand("ID_FinishThreshold2");
                ribbonTab.IsVisible = false;
            }
        }

        /// <summary>
        /// Sends WM_SIZE to the hosting window with wParam 2, the Win32 SIZE_MAXIMIZED code, and
        /// the control's current actual size. The control must be shown in an HWND-based window.
        /// </summary>
        public void Repaint()
        {
            PresentationSource src = PresentationSource.FromVisual(this);
            IntPtr hwnd = (src as HwndSource).Handle;
            NativeMethods.SendMessage(hwnd, NativeMethods.WM_SIZE, (IntPtr)2, NativeMethods.MakeLParam((int)this.ActualWidth, (int)this.ActualHeight));
        }

        /// <summary>
        /// Each HostWindow method raises its event only when a handler is subscribed.
        /// </summary>
        public void HostWindowMoved()
        {
            if (this.Moved != null)
            {
                this.Moved(this, new EventArgs());
            }
        }

        public void HostWindowResized(Size size)
        {
            if (this.HostSizeChanged != null)
            {
                this.HostSizeChanged(this, new RibbonHostWindowSizeEventArgs(size));
            }
        }

        public void HostWindowDestroyed()
        {
            if (this.Destroy != null)
            {
                this.Destroy(this, new EventArgs());
            }
        }
        #endregion

        /// <summary>
        /// Takes an argument and does nothing with it.
        /// </summary>
        internal static void UnreferencedParameter(object obj)
        {
        }

        // Revision number to use with registry;
        // Notice how Vault 11.0 is a CY2018 product.
        private static string mVaultRevision = VaultVersion.mValue; // mVaultRevision = CY(Version - 2010) 
    }
}
