/*
 * Saves ribbon customizations for an AdWindows ribbon to an XML file and restores them.
 * LoadRibbonTabsCache takes a flattened snapshot of a ribbon: items are wrapped in
 * ZalmeVikItemHost, and tabs and panels missing from the original cache become ZalmeVik types.
 * Export walks such a snapshot and writes only those marked tabs and panels. Items are stored as
 * ids that point back into mOriginalRibbonTabCache. Import first removes the tabs and panels that
 * are customized now, then rebuilds them from the file and merges them into the destination by id,
 * resolving items against the original cache and copied panels against mEldeVioControl.
 */
using System;
using System.IO;
using System.Xml;
using Autodesk.Windows;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace ZalmeVik
{
    /// <summary>
    /// All custominzing work should be saved in xml, include ZalmeVikControl itself
    /// </summary>
    public class ZalmeVikCustomPersist
    {
        #region Constants
        //the root element name of the customized xml file. 
        private const string mCustomFileRootElementName = "MoldFlowCustomizations";
        /// <summary>
        /// Id, Title and KeyTip are written on both RibbonTab and RibbonPanel elements. The import
        /// readers match attribute names with string.Equals, so names are case-sensitive.
        /// </summary>
        public const string mElementAttId = "Id";
        /// <summary>
        /// ExportCustomizeFile sets this on the root element, and CheckProductName compares it with
        /// the running product's name. A file whose root lacks it never passes that check.
        /// </summary>
        private const string mElementAttProduct = "product";
        public const string mElementAttKeyTip = "KeyTip";

        #region Ribbon Tab
        private const string mRibbonTabElementName = "RibbonTab";
        #endregion

        #region Ribbon Panel
        /// <summary>
        /// RibbonPanel elements sit under a RibbonTab element and carry the attributes below.
        /// ExportCustomizedPanel writes this set and SetPanelAttributes reads it, so any new
        /// attribute has to be added to both.
        /// </summary>
        private const string mRibbonPanelElementName = "RibbonPanel";

        private const string mElementAttTitle = "Title";
        private const string mElementAttIsVisible = "IsVisible";
        private const string mElementAttFloatingGroup = "FloatingGroup";
        private const string mElementAttFloatingOrder = "FloatingOrder";
        private const string mElementAttFloatingOrientation = "FloatingOrientation";
        private const string mElementAttFloatingLocationX = "FloatingLocationX";
        private const string mElementAttFloatingLocationY = "FloatingLocationY";
        private const string mElementAttIsFloating = "IsFloating";
        #endregion

        #region Ribbon Item
        /// <summary>
        /// Each CustomRibbonItem stores the item id as inner text, plus its size and the tab and
        /// panel of the original cache that hold it. Import clones the cached item rather than
        /// rebuilding it from the XML.
        /// </summary>
        private const string mRibbonItemElementName = "CustomRibbonItem";
        private const string mElementAttSourceTabId = "SourceTabId";
        private const string mElementAttSourcePanelId = "SourcePanelId";
        private const string mElementAttSourceItemSize = "Size";
        #endregion

        #region rearrange ribbon tab panel items

        /// <summary>
        /// The most items ReLayoutPanel stacks in one RibbonRowPanel before it starts the next row
        /// panel.
        /// </summary>
        public const int mRowsPerColumn = 3;

        #endregion
        /// <summary>
        /// A snapshot of the ribbon as first loaded, with every item wrapped in a ZalmeVikItemHost.
        /// IsCustomizedTab, IsCustomizedPanel, FindItemById and CreateRibbonItem all read it, and
        /// it decides what counts as customized.
        /// </summary>
        public static RibbonTabCollection mOriginalRibbonTabCache = new RibbonTabCollection();
        public static RibbonTabCollection mCustomizedRibbonTabCache = new RibbonTabCollection();
        public static ZalmeVikControl mEldeVioControl = null;
        /// <summary>
        /// Separator inside copied-panel ids. FindPanelByCopiedPanelId passes its characters to
        /// Split, so ':' and '#' each split on their own.
        /// </summary>
        public const string mSplitString = ":#";
        #endregion

        #region Load Original Ribbon cache
        /// <summary>
        /// Returns the first tab whose Id compares equal with CompareTo. It returns null for a null
        /// collection, an empty Id or no match, and tabs with a null Id are skipped.
        /// </summary>
        public static RibbonTab FindTab(RibbonTabCollection tabs, string Id)
        {
            if (tabs == null || string.IsNullOrEmpty(Id))
            {
                return null;
            }

            foreach (RibbonTab curTab in tabs)
            {
                if ((curTab.Id != null) && (curTab.Id.CompareTo(Id) == 0))
                {
                    return curTab;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on the panel's Source.Id, not on any id of the panel itself. A null tab, as
        /// passed when a tab is missing from a cache, just yields null.
        /// </summary>
        public static RibbonPanel FindPanel(RibbonTab tab, string Id)
        {
            if (tab == null || string.IsNullOrEmpty(Id))
            {
                return null;
            }

            foreach (RibbonPanel curPanel in tab.Panels)
            {
                if ((curPanel.Source != null) && (curPanel.Source.Id != null) && (curPanel.Source.Id.CompareTo(Id) == 0))
                {
                    return curPanel;
                }
            }
            return null;
        }

        /// <summary>
        /// 从ribbon中加载册
        /// </summary>
        public static void LoadRibbonTabsCache(RibbonTabCollection currentRibbonTabs, RibbonTabCollection originalTabCollectionCache, RibbonTabCollection tabCollectionCache)
        {
            // Any exception is logged to the console and ends the loop, so tabCollectionCache
            // keeps only the tabs added before the failure.
            try
            {
                // The target cache is emptied first, so each call rebuilds it from scratch instead
                // of merging.
                tabCollectionCache.Clear();
                foreach (RibbonTab curTab in currentRibbonTabs)
                {
                    // With no original cache every tab is kept, contextual ones included. Once an
                    // original cache is given, contextual tabs are left out of the snapshot.
                    if (originalTabCollectionCache == null || (!curTab.IsContextualTab))
                    {
                        RibbonTab cacheTab = null;

                        RibbonTab originalTab = null;

                        // FindTab returns null for a null cache, so originalTab stays null while
                        // the original snapshot itself is being built.
                        originalTab = FindTab(originalTabCollectionCache, curTab.Id);

                        // A tab absent from the original cache is a user-added tab and becomes a
                        // ZalmeVikTab, which export writes out with all its panels.
                        if (originalTabCollectionCache == null || originalTab != null)
                        {
                            // The Id is assigned explicitly after Clone, and after CopyFrom below,
                            // so the cache entry carries the live tab's Id, which FindTab and
                            // IsCustomizedTab match on.
                            cacheTab = curTab.Clone();
                            cacheTab.Id = curTab.Id;
                        }
                        else
                        {
                            cacheTab = new ZalmeVikTab();
                            ((ZalmeVikTab)cacheTab).CopyFrom(curTab);
                            cacheTab.Id = curTab.Id;
                        }

                        RibbonPanelCollection newPanels = new RibbonPanelCollection();

                        foreach (RibbonPanel curPanel in curTab.Panels)
                        {

                            RibbonPanel newPanel = null;
                            RibbonPanelSource newPanelSource = null;

                            bool bIsCustomized = false;

                            RibbonPanel originalPanel = null;

                            // Panels are matched by Source.Id within the same tab of the original
                            // cache. With no original tab this gives null.
                            originalPanel = FindPanel(originalTab, curPanel.Source.Id);

                            // A panel counts as added when its tab or the panel itself is missing
                            // from the original cache. It becomes a ZalmeVikPanel so that export
                            // can find it by type.
                            if (originalTabCollectionCache != null && (originalTab == null || originalPanel == null))
                            {
                                newPanel = new ZalmeVikPanel();
                                newPanel.CopyFrom(curPanel);

                                newPanelSource = new ZalmeVikPanelSource();
                                newPanelSource.CopyFrom(curPanel.Source);

                                newPanelSource.Id = curPanel.Source.Id;

                                // Items are marked as customized only for an added panel that is
                                // not a copy. A copied panel, whose id names a live source panel,
                                // keeps its items unmarked.
                                if (FindPanelByCopiedPanelId(curPanel.Source.Id) == null)
                                {
                                    bIsCustomized = true;
                                }
                            }
                            else
                            {
                                // A panel found in the original cache, or any panel when no
                                // original cache is given, is cloned as a plain panel, and so
                                // export never writes it.
                                newPanel = curPanel.Clone();
                                newPanelSource = curPanel.Source.Clone();

                                newPanelSource.Id = curPanel.Source.Id;
                            }
                            newPanel.Source = newPanelSource;

                            RibbonItemCollection newItems = new RibbonItemCollection();

                            // The items are flattened out of row panels into ZalmeVikItemHost
                            // wrappers, and separators and breaks are dropped. Layout is rebuilt
                            // later by ReLayoutPanel.
                            TraverseRibbonItems(curPanel.Source.Items, newItems, bIsCustomized);

                            // The cloned source's own items are replaced by the flattened hosts,
                            // so every item under a cached panel is a ZalmeVikItemHost.
                            // FindItemById and FindZalmeVikItemHost rely on this when they cast.
                            newPanelSource.Items.Clear();
                            foreach (RibbonItem newItem in newItems)
                            {
                                newPanelSource.Items.Add(newItem);
                            }

                            newPanels.Add(newPanel);
                        }

                        cacheTab.Panels.Clear();
                        foreach (RibbonPanel panel in newPanels)
                        {
                            cacheTab.Panels.Add(panel);
                        }

                        tabCollectionCache.Add(cacheTab);
                    }

                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Recursively flattens a panel's items into newItems in display order. Row panels are
        /// opened up, layout breaks and separators are dropped, and each remaining item is cloned
        /// into a host with a one-line display text.
        /// </summary>
        private static void TraverseRibbonItems(RibbonItemCollection items, RibbonItemCollection newItems, bool bIsCustomizedItem)
        {
            foreach (RibbonItem item in items)
            {
                if (item is RibbonRowPanel)
                {
                    RibbonRowPanel rowPanel = item as RibbonRowPanel;
                    TraverseRibbonItems(rowPanel.Items, newItems, bIsCustomizedItem);
                }
                else if (item is RibbonRowBreak || item is RibbonSeparator || item is RibbonPanelBreak)
                {
                    continue;
                }
                else
                {
                    // Items with neither Text nor Description are skipped and only their id is
                    // logged. They never reach the cache, so no import can refer to them.
                    if (!(string.IsNullOrEmpty(item.Text) && string.IsNullOrEmpty(item.Description)))
                    {
                        string sDispLayText = item.Text;

                        // Text takes precedence; Description is used only when Text is empty.
                        if (string.IsNullOrEmpty(sDispLayText))
                        {
                            sDispLayText = item.Description;
                        }

                        ZalmeVikItemHost itemHost = new ZalmeVikItemHost();
                        itemHost.Item = item.Clone();

                        // Line breaks turn into spaces for a one-line label, e.g. "Mesh\nTools"
                        // becomes "Mesh Tools".
                        if (sDispLayText.Contains("\n"))
                        {
                            itemHost.DisplayText = sDispLayText.Replace('\n', ' ');
                        }
                        else
                        {
                            itemHost.DisplayText = sDispLayText;
                        }
                        itemHost.IsCustomizedItem = bIsCustomizedItem;

                        newItems.Add(itemHost);
                    }
                    else
                    {
                        System.Console.WriteLine("id:" + item.Id + "\n");
                    }
                }
            }
        }
        /// <summary>
        /// 移除指定tab下的指定panel
        /// </summary>
        private static int RemovePanelById(RibbonPanelCollection panelCollection, string panelId)
        {
            if (panelCollection == null || panelId == null)
            {
                return -1;
            }
            // Scans from the end and removes only the last panel whose Source.Id matches, then
            // returns its former index so ImportCustomizeFile can insert the replacement in the
            // same place. A return of -1 means nothing was removed.
            for (int ii = panelCollection.Count - 1; ii >= 0; ii--)
            {
                if (panelCollection[ii].Source.Id.CompareTo(panelId) == 0)
                {
                    panelCollection.RemoveAt(ii);
                    return ii;
                }
            }
            return -1;
        }
        #endregion
        #region Export Customizing Data from Ribbon.
        public static string GetCustomizedFileName()
        {
            // The name is built by plain concatenation, so the state path must already end in a
            // separator. With no language set it falls back to enu, giving the state path followed
            // by CustomRibbon_enu.xml.
            string sEldeVioStateFilePath = AirSynManager.GetAirSynStateFilePath();
            string moldflowCurrentLang = AirSynManager.GetCurrentLanguage();
            if (string.IsNullOrEmpty(moldflowCurrentLang))
            {
                moldflowCurrentLang = "enu";
            }
            return sEldeVioStateFilePath + "CustomRibbon_" + moldflowCurrentLang + ".xml";
        }

        public static void ExportCustomizeFile(string fileName, string productName, RibbonTabCollection srcTabCollection)
        {
            if (srcTabCollection == null || string.IsNullOrEmpty(fileName))
            {
                return;
            }

            // Errors here or in the helpers are only logged, so a failed export can leave behind
            // the empty file created just below.
            try
            {
                // A missing file is created empty first. documentCommands.Save rewrites it in full
                // either way.
                if (!System.IO.File.Exists(fileName))
                {
                    System.IO.FileStream fileStream = new System.IO.FileStream(fileName, FileMode.Create);
                    fileStream.Close();
                }

                //The xml file save customized commands
                XmlDocument documentCommands = new XmlDocument();

                //Create the root element
                XmlNode nodeCustomUI = documentCommands.CreateElement(mCustomFileRootElementName);

                //Append the attributes for root element.
                XmlAttribute attrId1 = documentCommands.CreateAttribute(mElementAttProduct);
                // The product name goes on the root element so that CheckProductName can later
                // refuse a file made for another product.
                attrId1.Value = productName;

                nodeCustomUI.Attributes.Append(attrId1);


                foreach (RibbonTab curTab in srcTabCollection)
                {
                    XmlNode nodeTab = null;
                    // A custom tab is written with all of its panels. For any other tab, a
                    // RibbonTab element is created at its first ZalmeVikPanel and holds only those
                    // panels, so a tab with no custom panels is left out of the file.
                    if (curTab is ZalmeVikTab)
                    {
                        nodeTab = ExportCustomizedTab(documentCommands, curTab as ZalmeVikTab, true);
                    }
                    else
                    {
                        foreach (RibbonPanel curPanel in curTab.Panels)
                        {
                            if (curPanel is ZalmeVikPanel)
                            {
                                if (nodeTab == null)
                                {
                                    nodeTab = ExportCustomizedTab(documentCommands, curTab, false);
                                }

                                nodeTab.AppendChild(ExportCustomizedPanel(documentCommands, curPanel as ZalmeVikPanel));
                            }
                        }
                    }
                    if (nodeTab != null)
                    {
                        nodeCustomUI.AppendChild(nodeTab);
                    }
                }

                documentCommands.AppendChild(nodeCustomUI);

                documentCommands.Save(fileName);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Writes a RibbonTab element with Id, Title and KeyTip. With bExportSubItem it also adds
        /// every panel, as for whole custom tabs; otherwise the caller appends the chosen panels
        /// itself.
        /// </summary>
        private static XmlNode ExportCustomizedTab(XmlDocument xDoc, RibbonTab tab, bool bExportSubItem)
        {
            XmlNode nodeTab = xDoc.CreateElement(mRibbonTabElementName);

            XmlAttribute attrId = xDoc.CreateAttribute(mElementAttId);
            attrId.Value = tab.Id;

            XmlAttribute attrTitle = xDoc.CreateAttribute(mElementAttTitle);
            attrTitle.Value = tab.Title;

            XmlAttribute attrKeyTip = xDoc.CreateAttribute(mElementAttKeyTip);
            attrKeyTip.Value = tab.KeyTip;

            nodeTab.Attributes.Append(attrId);
            nodeTab.Attributes.Append(attrTitle);
            nodeTab.Attributes.Append(attrKeyTip);

            if (bExportSubItem)
            {
                // This cast assumes every panel in a custom tab is a ZalmeVikPanel, which
                // LoadRibbonTabsCache ensures for tabs it built.
                foreach (ZalmeVikPanel curCustomPanel in tab.Panels)
                {
                    nodeTab.AppendChild(ExportCustomizedPanel(xDoc, curCustomPanel));
                }
            }

            return nodeTab;
        }

        /// <summary>
        /// Writes one RibbonPanel element with its identity, visibility and floating state. Values
        /// go out through ToString and come back through the matching Parse calls in
        /// SetPanelAttributes.
        /// </summary>
        private static XmlNode ExportCustomizedPanel(XmlDocument xDoc, ZalmeVikPanel panel)
        {
            XmlNode nodePanel = xDoc.CreateElement(mRibbonPanelElementName);

            XmlAttribute attrId = xDoc.CreateAttribute(mElementAttId);
            attrId.Value = panel.Source.Id;

            XmlAttribute attrTitle = xDoc.CreateAttribute(mElementAttTitle);
            attrTitle.Value = panel.Source.Title;

            XmlAttribute attrKeyTip = xDoc.CreateAttribute(mElementAttKeyTip);
            attrKeyTip.Value = panel.Source.KeyTip;

            XmlAttribute attrVisible = xDoc.CreateAttribute(mElementAttIsVisible);
            attrVisible.Value = panel.IsVisible.ToString();

            XmlAttribute attrFloatingGroup = xDoc.CreateAttribute(mElementAttFloatingGroup);
            attrFloatingGroup.Value = panel.FloatingGroup.ToString();

            XmlAttribute attrFloatingOrient = xDoc.CreateAttribute(mElementAttFloatingOrientation);
            attrFloatingOrient.Value = panel.FloatingOrientation.ToString();

            XmlAttribute attrFloatingOrder = xDoc.CreateAttribute(mElementAttFloatingOrder);
            attrFloatingOrder.Value = panel.FloatingOrder.ToString();

            XmlAttribute attrIsFloating = xDoc.CreateAttribute(mElementAttIsFloating);
            attrIsFloating.Value = panel.IsFloating.ToString();

            XmlAttribute attrFloatingLocationX = xDoc.CreateAttribute(mElementAttFloatingLocationX);
            attrFloatingLocationX.Value = panel.InitialFloatingLocation.X.ToString();

            XmlAttribute attrFloatingLocationY = xDoc.CreateAttribute(mElementAttFloatingLocationY);
            attrFloatingLocationY.Value = panel.InitialFloatingLocation.Y.ToString();

            nodePanel.Attributes.Append(attrId);
            nodePanel.Attributes.Append(attrTitle);
            nodePanel.Attributes.Append(attrKeyTip);
            nodePanel.Attributes.Append(attrVisible);
            nodePanel.Attributes.Append(attrFloatingGroup);
            nodePanel.Attributes.Append(attrFloatingOrder);
            nodePanel.Attributes.Append(attrFloatingOrient);
            nodePanel.Attributes.Append(attrFloatingLocationX);
            nodePanel.Attributes.Append(attrFloatingLocationY);
            nodePanel.Attributes.Append(attrIsFloating);

            // Items are written only for panels that are not copies. A copied panel is rebuilt at
            // import from its live source panel, so only its id is stored.
            if (FindPanelByCopiedPanelId(panel.Source.Id) == null)
            {
                foreach (ZalmeVikItemHost item in panel.Source.Items)
                {
                    nodePanel.AppendChild(ExportCustomizedItem(xDoc, item));
                }
            }

            return nodePanel;
        }
        /// <summary>
        /// 通过copiedpanelid可以判断其是从哪个tab-panel直接或间接复制的
        /// </summary>
        public static RibbonPanel FindPanelByCopiedPanelId(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            // Splits on ':' and '#' and drops the empty pieces. For example "TabA:#PanelB" splits
            // into TabA, an empty piece and PanelB, and idList becomes TabA, PanelB. Pieces after
            // the second are ignored, and an id with fewer than two pieces is not treated as a
            // copy.
            string[] resultArray = id.Split(mSplitString.ToCharArray());
            System.Collections.ArrayList idList = new System.Collections.ArrayList();

            for (int ii = 0; ii < resultArray.Length; ii++)
            {
                if (!resultArray[ii].Equals(""))
                {
                    idList.Add(resultArray[ii]);
                }
            }

            if (idList.Count < 2)
            {
                return null;
            }

            // The lookup runs against mEldeVioControl.Tabs, so mEldeVioControl must be set
            // before any copied-panel check or this throws.
            return FindPanelById(idList[0] as string, idList[1] as string);
        }
        /// <summary>
        /// 获取mEldeVioControl.Tabs进行遍历
        /// </summary>
        public static RibbonPanel FindPanelById(string tabId, string panelId)
        {
            if (string.IsNullOrEmpty(tabId) || string.IsNullOrEmpty(panelId))
            {
                return null;
            }

            // Searches the live control's tabs rather than either cache, so the source of a copy
            // is whatever the ribbon shows now. The first matching panel in a tab with the
            // matching Id is returned.
            foreach (RibbonTab curTab in mEldeVioControl.Tabs)
            {
                if ((curTab.Id != null) && (curTab.Id.CompareTo(tabId) == 0))
                {
                    foreach (RibbonPanel curPanel in curTab.Panels)
                    {
                        if ((curPanel.Source.Id != null) && (curPanel.Source.Id.CompareTo(panelId) == 0))
                        {
                            return curPanel;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// This searches the original cache only and leaves both refs unchanged when nothing
        /// matches. Every cached item must be a ZalmeVikItemHost or the cast throws.
        /// </summary>
        private static void FindItemById(ref RibbonTab sourceTab, ref RibbonPanel sourcePanel, string itemId)
        {
            foreach (RibbonTab curTab in mOriginalRibbonTabCache)
            {
                foreach (RibbonPanel curPanel in curTab.Panels)
                {
                    foreach (RibbonItem curItem in curPanel.Source.Items)
                    {
                        // The first match in tab, panel and item order wins, so an id used in
                        // several panels always resolves to the earliest one.
                        if ((((ZalmeVikItemHost)curItem).Item.Id != null) && (((ZalmeVikItemHost)curItem).Item.Id.CompareTo(itemId) == 0))
                        {
                            sourcePanel = curPanel;
                            sourceTab = curTab;
                            return;
                        }
                    }
                }
            }
        }

        private static XmlNode ExportCustomizedItem(XmlDocument xDoc, ZalmeVikItemHost itemHost)
        {
            XmlElement nodeItem = xDoc.CreateElement(mRibbonItemElementName);

            XmlAttribute attrSourceTabId = xDoc.CreateAttribute(mElementAttSourceTabId);
            XmlAttribute attrSourcePanelId = xDoc.CreateAttribute(mElementAttSourcePanelId);
            XmlAttribute attrSourceSize = xDoc.CreateAttribute(mElementAttSourceItemSize);

            RibbonTab curTab = null;
            RibbonPanel curPanel = null;
            // The source tab and panel are looked up by item id in the original cache. If none is
            // found, both attributes are still written without a value, and CreateRibbonItem then
            // falls back to searching by id.
            FindItemById(ref curTab, ref curPanel, itemHost.Item.Id);
            if (curTab != null && curPanel != null)
            {
                attrSourceTabId.Value = curTab.Id;
                attrSourcePanelId.Value = curPanel.Source.Id;
            }

            // Size is taken from the wrapped item, so the chosen size survives; CreateRibbonItem
            // parses it back with Enum.Parse.
            attrSourceSize.Value = itemHost.Item.Size.ToString();

            nodeItem.Attributes.Append(attrSourceTabId);
            nodeItem.Attributes.Append(attrSourcePanelId);
            nodeItem.Attributes.Append(attrSourceSize);

            nodeItem.InnerText = itemHost.Item.Id;

            return nodeItem;
        }
        #endregion

        public static bool CheckProductName(string path)
        {
            if (!System.IO.File.Exists(path))
            {
                return false;
            }

            try
            {
                XmlDocument docCommands = new XmlDocument();
                // With XmlResolver cleared, Load does not resolve external entities or DTDs.
                docCommands.XmlResolver = null;
                docCommands.Load(path);

                XmlNode rootNode = docCommands.SelectSingleNode("/" + mCustomFileRootElementName);

                if (rootNode == null)
                {
                    return false;
                }

                // Only the first product attribute decides. A missing path, a load error, a
                // missing root element or a root without this attribute all return false.
                foreach (XmlAttribute attri in rootNode.Attributes)
                {
                    if (attri.Name.Equals(mElementAttProduct))
                    {
                        if (attri.Value.CompareTo(EldeVioUtil.GetProductName()) == 0)
                        {
                            return true;
                        }
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            return false;
        }

        #region Import Customizing Data into Ribbon
        private static void DeleteAllCustomizedItems(RibbonTabCollection destTabCollection)
        {
            // Both loops run backwards, so RemoveAt never shifts an index still to be visited. A
            // customized tab is removed whole; in other tabs only the customized panels are
            // removed.
            for (int ii = destTabCollection.Count - 1; ii >= 0; ii--)
            {
                RibbonTab curTab = destTabCollection[ii];

                if (IsCustomizedTab(curTab.Id))
                {
                    destTabCollection.RemoveAt(ii);
                    continue;
                }

                for (int jj = curTab.Panels.Count - 1; jj >= 0; jj--)
                {
                    if (IsCustomizedPanel(curTab.Id, curTab.Panels[jj].Source.Id))
                    {
                        curTab.Panels.RemoveAt(jj);
                        continue;
                    }
                }
            }
        }
        /// <summary>
        /// 导入文件直接显示为新功能菜单
        /// </summary>
        public static void ImportCustomizeFile(string fileName, RibbonTabCollection destTabCollection, bool bAutoImport)
        {
            if (destTabCollection == null || string.IsNullOrEmpty(fileName))
            {
                return;
            }

            try
            {
                XmlDocument docCommands = new XmlDocument();
                docCommands.XmlResolver = null;
                docCommands.Load(fileName);

                // Custom parts are removed once the file has loaded, so that importing a file
                // replaces the current customisations instead of adding to them.
                DeleteAllCustomizedItems(destTabCollection);

                //for import customized ribbon controls
                XmlNodeList tabNodeList = docCommands.SelectNodes("/" + mCustomFileRootElementName + "/RibbonTab");

                // Only RibbonTab elements directly under the root are read; other elements are
                // ignored.
                foreach (XmlNode node in tabNodeList)
                {
                    RibbonTab parsedTab = CreateRibbonTab(node, bAutoImport);

                    if (parsedTab != null)
                    {
                        RibbonTab originalTab = FindTab(destTabCollection, parsedTab.Id);

                        // A tab not yet in the ribbon is added. It goes just before the final tab
                        // when that tab is contextual, so a trailing contextual tab stays last;
                        // only the final tab is checked.
                        if (originalTab == null)
                        {
                            if (destTabCollection.Count > 0 && destTabCollection[destTabCollection.Count - 1].IsContextualTab)
                            {
                                destTabCollection.Insert(destTabCollection.Count - 1, parsedTab);
                            }
                            else
                            {
                                destTabCollection.Add(parsedTab);
                            }
                        }
                        else
                        {
                            // Customized panels that the file does not list are dropped from the
                            // existing tab. Panels from the original ribbon stay even when the
                            // file leaves them out.
                            for (int ii = originalTab.Panels.Count - 1; ii >= 0; ii--)
                            {
                                bool isCustomizedPanel = IsCustomizedPanel(originalTab.Id, originalTab.Panels[ii].Source.Id);
                                RibbonPanel curPanel = FindPanel(parsedTab, originalTab.Panels[ii].Source.Id);

                                if (isCustomizedPanel && curPanel == null)
                                {
                                    originalTab.Panels.RemoveAt(ii);
                                }
                            }

                            // A parsed panel whose id is already present replaces that panel at
                            // the same index; otherwise it is appended. The tab's Title is then
                            // taken from the file, while its Id and KeyTip stay as they were.
                            foreach (RibbonPanel newPanel in parsedTab.Panels)
                            {
                                int position = RemovePanelById(originalTab.Panels, newPanel.Source.Id);
                                if (position != -1)
                                {
                                    originalTab.Panels.Insert(position, newPanel);
                                }
                                else
                                {
                                    originalTab.Panels.Add(newPanel);
                                }
                            }

                            originalTab.Title = parsedTab.Title;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Any panel not found in the original cache counts as customized, including panels of tabs
        /// the cache lacks. As with tabs, an empty cache treats no panel as customized.
        /// </summary>
        private static bool IsCustomizedPanel(string tabId, string panelId)
        {
            if (string.IsNullOrEmpty(panelId) || string.IsNullOrEmpty(tabId) || mOriginalRibbonTabCache == null || mOriginalRibbonTabCache.Count == 0)
            {
                return false;
            }

            RibbonTab sourceTab = FindTab(mOriginalRibbonTabCache, tabId);

            if (sourceTab != null && FindPanel(sourceTab, panelId) != null)
            {
                return false;
            }
            return true;
        }

        private static RibbonTab CreateRibbonTab(XmlNode lTabNode, bool bAutoImport)
        {
            RibbonTab newTab = null;

            // Auto-import builds plain AdWindows objects for display, while manual import builds
            // ZalmeVik types that can be edited and exported again.
            if (bAutoImport)
            {
                newTab = new RibbonTab();
            }
            else
            {
                newTab = new ZalmeVikTab();
            }

            // Attribute order does not matter, and names not listed here are ignored.
            foreach (XmlAttribute att in lTabNode.Attributes)
            {
                if (att.Name.Equals(mElementAttId))
                {
                    newTab.Id = att.Value;
                }
                else if (att.Name.Equals(mElementAttTitle))
                {
                    newTab.Title = att.Value;
                }
                else if (att.Name.Equals(mElementAttKeyTip))
                {
                    newTab.KeyTip = att.Value;
                }
            }

            // Panels are the child RibbonPanel elements of this tab node, built in file order.
            foreach (XmlNode panelNode in lTabNode.SelectNodes(mRibbonPanelElementName))
            {
                RibbonPanel newPanel = CreateRibbonPanel(panelNode, bAutoImport);

                if (newPanel != null)
                {
                    newTab.Panels.Add(newPanel);
                }
            }
            return newTab;
        }

        private static void SetPanelAttributes(RibbonPanel newPanel, XmlNode lPanelNode)
        {
            // X and Y are collected into one Point and assigned after the loop, so a missing
            // coordinate stays 0.
            Point XY = new Point();
            foreach (XmlAttribute att in lPanelNode.Attributes)
            {
                // Each attribute is parsed in its own try. A bad value leaves only that property
                // unset and the rest still load.
                try
                {
                    if (att.Name.Equals(mElementAttId))
                    {
                        newPanel.Source.Id = att.Value;
                    }
                    else if (att.Name.Equals(mElementAttTitle))
                    {
                        newPanel.Source.Title = att.Value;
                    }
                    else if (att.Name.Equals(mElementAttKeyTip))
                    {
                        newPanel.Source.KeyTip = att.Value;
                    }
                    else if (att.Name.Equals(mElementAttIsVisible))
                    {
                        newPanel.IsVisible = bool.Parse(att.Value);
                    }
                    else if (att.Name.Equals(mElementAttFloatingGroup))
                    {
                        newPanel.FloatingGroup = int.Parse(att.Value);
                    }
                    else if (att.Name.Equals(mElementAttFloatingOrder))
                    {
                        newPanel.FloatingOrder = int.Parse(att.Value);
                    }
                    else if (att.Name.Equals(mElementAttFloatingOrientation))
                    {
                        newPanel.FloatingOrientation = (Orientation)Enum.Parse(typeof(Orientation), att.Value);
                    }
                    else if (att.Name.Equals(mElementAttFloatingLocationX))
                    {
                        XY.X = double.Parse(att.Value);
                    }
                    else if (att.Name.Equals(mElementAttFloatingLocationY))
                    {
                        XY.Y = double.Parse(att.Value);
                    }
                    else if (att.Name.Equals(mElementAttIsFloating))
                    {
                        newPanel.IsFloating = bool.Parse(att.Value);
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }
            newPanel.InitialFloatingLocation = XY;
        }

        private static ArrayList GetItemsFromPanelNode(XmlNode lPanelNode, bool bAutoImport)
        {
            ArrayList itemsList = new ArrayList();

            foreach (XmlNode itemNode in lPanelNode.SelectNodes(mRibbonItemElementName))
            {
                RibbonItem newItem = CreateRibbonItem(itemNode, bAutoImport);
                // Items that CreateRibbonItem cannot resolve come back null and are dropped, so
                // the panel can end up with fewer items than the file lists.
                if (newItem != null)
                {
                    itemsList.Add(newItem);
                }
            }

            return itemsList;
        }

        private static RibbonPanel CreateRibbonPanel(XmlNode lPanelNode, bool bAutoImport)
        {
            RibbonPanel newPanel = null;
            RibbonPanelSource newPanelSource = null;

            if (bAutoImport)
            {
                newPanel = new RibbonPanel();
                newPanelSource = new RibbonPanelSource();
            }
            else
            {
                newPanel = new ZalmeVikPanel();
                newPanelSource = new ZalmeVikPanelSource();
            }
            newPanel.Source = newPanelSource;

            //set panel attributes.
            SetPanelAttributes(newPanel, lPanelNode);

            // SetPanelAttributes must have set the panel id by now, because a copied panel is
            // recognized from that id alone.
            RibbonPanel copiedPanel = FindPanelByCopiedPanelId(newPanel.Source.Id);

            ArrayList itemsList = GetItemsFromPanelNode(lPanelNode, bAutoImport);

            // Manual import, not a copy: the resolved item hosts are added as they are, with no
            // row layout.
            if (!bAutoImport && copiedPanel == null)
            {
                for (int ii = 0; ii < itemsList.Count; ii++)
                {
                    newPanelSource.Items.Add(itemsList[ii] as RibbonItem);
                }
            }
            else if (!bAutoImport && copiedPanel != null)
            {
                // Manual import of a copy: the items are rebuilt from the live source panel as new
                // hosts with IsCustomizedItem false, and the item list from the file is not used.
                RibbonItemCollection newSourceItems = new RibbonItemCollection();
                TraverseRibbonItems(copiedPanel.Source.Items, newSourceItems, false);

                foreach (RibbonItem item in newSourceItems)
                {
                    newPanelSource.Items.Add(item);
                }
            }
            else if (bAutoImport && copiedPanel != null)
            {
                // Auto-import of a copy: the whole source is copied from the live panel. Id, Title
                // and KeyTip from the file are saved before CopyFrom and restored after it, so
                // those are the values kept.
                string id = newPanelSource.Id;
                string title = newPanelSource.Title;
                string keyTip = newPanelSource.KeyTip;
                newPanelSource.CopyFrom(copiedPanel.Source);
                newPanelSource.Id = id;
                newPanelSource.Title = title;
                newPanelSource.KeyTip = keyTip;
            }
            else
            {
                // Auto-import of a panel that is not a copy: the plain items are arranged into row
                // panels.
                ReLayoutPanel(newPanelSource, itemsList);
            }

            return newPanel;
        }

        public static void ReLayoutPanel(RibbonPanelSource newPanelSource, ArrayList ItemsList)
        {
            // jj counts the slot within the current row, from 1 to mRowsPerColumn. Take standard
            // items A, B, C, D. A opens a row, and a RibbonRowBreak follows A and B. C fills slot
            // 3 and closes the row. D opens a second row, which closes because D is the last item.
            int jj = 1;
            RibbonRowPanel row = null;
            for (int ii = 0; ii < ItemsList.Count; ii++)
            {
                RibbonItem item = ItemsList[ii] as RibbonItem;
                UpdateItemOrientation(item);

                // A new row starts only when jj is 1, and jj is reset to 1 whenever a row closes,
                // so row is never null when an item is added.
                if (jj % mRowsPerColumn == 1)
                {
                    row = new RibbonRowPanel();
                }

                row.Items.Add(item);

                // A break goes between two items only when the row is not full, a next item exists
                // and neither item is large.
                if (jj % mRowsPerColumn != 0 && ii < ItemsList.Count - 1 && !IsLargeSize(item) && !IsLargeSize(ItemsList[ii + 1] as RibbonItem))
                {
                    row.Items.Add(new RibbonRowBreak());
                }

                // A row closes when it is full, at the last item, or next to a large item, so each
                // large item ends up in a row of its own. The last-item test comes first, so
                // ItemsList[ii + 1] is read only while a next item exists.
                if (jj % mRowsPerColumn == 0 || ii == ItemsList.Count - 1 || IsLargeSize(item) || IsLargeSize(ItemsList[ii + 1] as RibbonItem))
                {
                    newPanelSource.Items.Add(row);
                    jj = 1;
                    continue;
                }
                jj++;
            }
        }

        /// <summary>
        /// Large buttons are laid out vertically and standard ones horizontally. Other items and
        /// other sizes are left as they are.
        /// </summary>
        public static void UpdateItemOrientation(RibbonItem item)
        {
            RibbonButton button = item as RibbonButton;
            if (button != null && button.Size == RibbonItemSize.Large)
            {
                button.Orientation = Orientation.Vertical;
            }
            else if (button != null && button.Size == RibbonItemSize.Standard)
            {
                button.Orientation = Orientation.Horizontal;
            }
        }

        /// <summary>
        /// A host is judged by the size of the item it wraps, not by its own Size.
        /// </summary>
        public static bool IsLargeSize(RibbonItem item)
        {
            if (item is ZalmeVikItemHost)
            {
                return ((ZalmeVikItemHost)item).Item.Size == RibbonItemSize.Large;
            }
            return item.Size == RibbonItemSize.Large;
        }

        private static RibbonItem CreateRibbonItem(XmlNode lItemNode, bool bAutoImport)
        {
            string sourceTabId = null;
            string sourcePanelId = null;

            // Size falls back to Standard when the attribute is absent. An unknown value makes
            // Enum.Parse throw out through ImportCustomizeFile, which only logs it, so the tab
            // being read and all later tabs are not imported.
            RibbonItemSize itemSize = RibbonItemSize.Standard;

            string itemId = lItemNode.InnerText;

            foreach (XmlAttribute att in lItemNode.Attributes)
            {
                if (att.Name.Equals(mElementAttSourceTabId))
                {
                    sourceTabId = att.Value;
                }
                else if (att.Name.Equals(mElementAttSourcePanelId))
                {
                    sourcePanelId = att.Value;
                }
                else if (att.Name.Equals(mElementAttSourceItemSize))
                {
                    itemSize = (RibbonItemSize)Enum.Parse(typeof(RibbonItemSize), att.Value);
                }
            }

            RibbonTab sourceTab = null;
            RibbonPanel sourcePanel = null;

            // When both source ids are present, the item is looked up only in that panel of the
            // original cache. Otherwise the whole cache is searched by id, as for items exported
            // without a known source.
            if (string.IsNullOrEmpty(sourceTabId) || string.IsNullOrEmpty(sourcePanelId))
            {
                FindItemById(ref sourceTab, ref sourcePanel, itemId);
            }
            else
            {
                sourceTab = FindTab(mOriginalRibbonTabCache, sourceTabId);
                sourcePanel = FindPanel(sourceTab, sourcePanelId);
            }

            if (sourceTab != null && sourcePanel != null)
            {
                ZalmeVikItemHost foundEldeVioItemHost = FindZalmeVikItemHost(sourcePanel, itemId);

                // Auto-import returns a clone of the wrapped item and manual import a new host
                // from CloneItemHostFrom(true); either way the size from the file is applied. An
                // id the source panel does not hold gives null.
                if (bAutoImport && foundEldeVioItemHost != null)
                {
                    RibbonItem newItem = foundEldeVioItemHost.Item.Clone();
                    newItem.Size = itemSize;
                    return newItem;
                }
                else if (foundEldeVioItemHost != null)
                {
                    ZalmeVikItemHost newHost = foundEldeVioItemHost.CloneItemHostFrom(true);
                    newHost.Item.Size = itemSize;
                    return newHost;
                }
            }

            return null;
        }

        public static ZalmeVikItemHost FindZalmeVikItemHost(RibbonPanel panel, string id)
        {
            if (panel == null || string.IsNullOrEmpty(id))
            {
                return null;
            }

            // This cast requires panel items to be ZalmeVikItemHost, so it only works on panels
            // from the cache.
            foreach (ZalmeVikItemHost item in panel.Source.Items)
            {
                // Ids are compared with CompareTo, and the first match is returned.
                if ((item.Item.Id != null) && (item.Item.Id.CompareTo(id) == 0))
                {
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// ribbontab检查：从mOriginalRibbonTabCache中检查
        /// </summary>
        public static bool IsCustomizedTab(string tabId)
        {
            // A null or empty cache means no tab counts as customized; otherwise any tab id the
            // cache lacks does.
            if (string.IsNullOrEmpty(tabId) || mOriginalRibbonTabCache == null || mOriginalRibbonTabCache.Count == 0)
            {
                return false;
            }

            RibbonTab curTab = FindTab(mOriginalRibbonTabCache, tabId);
            if (curTab != null)
            {
                return false;
            }
            return true;
        }

        #endregion

        public static void ShowCustomizedRibbons(ZalmeVikControl zalmeVikControl, bool bShow)
        {
            // Only customized tabs and panels are changed; original ones keep their visibility
            // whatever bShow is. Every panel of a customized tab counts as customized too, because
            // its tab is missing from the original cache.
            foreach (RibbonTab curTab in zalmeVikControl.Tabs)
            {
                if (IsCustomizedTab(curTab.Id))
                {
                    curTab.IsVisible = bShow;
                }

                foreach (RibbonPanel curPanel in curTab.Panels)
                {
                    if (IsCustomizedPanel(curTab.Id, curPanel.Source.Id))
                    {
                        curPanel.IsVisible = bShow;
                    }
                }
            }
        }
    }
}
