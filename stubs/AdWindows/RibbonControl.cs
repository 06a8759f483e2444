// Stand-in for the host's ribbon library (AdWindows): the ribbon control keeps its tabs, its active
// tab and their state, and draws nothing.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Autodesk.Internal.Windows;

namespace Autodesk.Windows
{
    public enum RibbonAutoHideMode
    {
        None,
        Tabs,
        PanelTitles,
        PanelButtons,
    }

    public enum RibbonContextMenuTarget
    {
        Tab,
        Panel,
        PanelTitleBar,
        Item,
    }

    /// <summary>
    /// Tells what a ribbon context menu was opened on.
    /// </summary>
    public class RibbonContextMenuEventArgs : EventArgs
    {
        public RibbonContextMenuEventArgs(ContextMenu aContextMenu, RibbonContextMenuTarget aTarget, RibbonItem aItem, RibbonPanel aPanel)
        {
            this.ContextMenu = aContextMenu;
            this.Target = aTarget;
            this.Item = aItem;
            this.Panel = aPanel;
        }

        public ContextMenu ContextMenu { get; private set; }
        public RibbonContextMenuTarget Target { get; private set; }
        public RibbonItem Item { get; private set; }
        public RibbonPanel Panel { get; private set; }
    }

    public class RibbonHostWindowSizeEventArgs : EventArgs
    {
        public RibbonHostWindowSizeEventArgs(Size aSize)
        {
            this.Size = aSize;
        }

        public Size Size { get; private set; }
    }

    /// <summary>
    /// The ribbon. ActiveTab is kept in step with its tabs' IsActive; the control last loaded into
    /// its window is ComponentManager.Ribbon.
    /// </summary>
    public class RibbonControl : Control
    {
        private RibbonTabCollection mTabs;
        private RibbonTab mActiveTab;

        public event EventHandler<RibbonContextMenuEventArgs> ContextMenuOpened;

        public RibbonControl()
        {
            this.mTabs = new RibbonTabCollection(this);
            this.Loaded += (sender, e) => ComponentManager.Ribbon = this;
        }

        public RibbonTabCollection Tabs { get { return this.mTabs; } }
        public IRibbonControlHostWindow HostWindow { get; set; }
        public bool IsBackgroundTabRenderingEnabled { get; set; }
        public RibbonAutoHideMode AutoHideMode { get; set; }

        public RibbonTab ActiveTab
        {
            get
            {
                return this.mActiveTab;
            }

            set
            {
                if (this.mActiveTab == value)
                {
                    return;
                }

                RibbonTab previous = this.mActiveTab;
                this.mActiveTab = value;
                if (previous != null)
                {
                    previous.IsActive = false;
                }

                if (value != null)
                {
                    value.IsActive = true;
                }
            }
        }

        public RibbonTab FindTab(string aId)
        {
            return this.mTabs.FirstOrDefault(tab => tab.Id != null && tab.Id == aId);
        }

        /// <summary>
        /// The first item with the given Id on any tab, as RibbonTab.FindItem finds it.
        /// </summary>
        public RibbonItem FindItem(string aId, bool aSearchSubItems)
        {
            foreach (RibbonTab tab in this.mTabs)
            {
                RibbonItem item = tab.FindItem(aId, aSearchSubItems);
                if (item != null)
                {
                    return item;
                }
            }

            return null;
        }

        public void HideContextualTab(RibbonTab aTab)
        {
            aTab.IsActive = false;
            aTab.IsVisible = false;
        }

        /// <summary>
        /// The visibility of each tab and the active tab, as XML.
        /// </summary>
        public string SaveState()
        {
            XElement state = new XElement("Tabs");
            if (this.mActiveTab != null && this.mActiveTab.Id != null)
            {
                state.SetAttributeValue("Active", this.mActiveTab.Id);
            }

            foreach (RibbonTab tab in this.mTabs.Where(tab => tab.Id != null))
            {
                state.Add(new XElement("Tab", new XAttribute("Id", tab.Id), new XAttribute("IsVisible", tab.IsVisible)));
            }

            return state.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Restores what SaveState wrote to the tabs found by Id; an empty state does nothing.
        /// </summary>
        public void LoadState(string aState)
        {
            if (string.IsNullOrEmpty(aState))
            {
                return;
            }

            XElement state = XElement.Parse(aState);
            foreach (XElement node in state.Elements("Tab"))
            {
                RibbonTab tab = this.FindTab((string)node.Attribute("Id"));
                if (tab != null)
                {
                    tab.IsVisible = (bool)node.Attribute("IsVisible");
                }
            }

            RibbonTab active = this.FindTab((string)state.Attribute("Active"));
            if (active != null && active.IsVisible)
            {
                this.ActiveTab = active;
            }
        }

        internal void OnTabIsActiveChanged(RibbonTab aTab)
        {
            if (aTab.IsActive)
            {
                this.ActiveTab = aTab;
            }
            else if (this.mActiveTab == aTab)
            {
                // The first other visible tab takes over, so the ribbon keeps an active tab.
                this.mActiveTab = null;
                this.ActiveTab = this.mTabs.FirstOrDefault(tab => tab != aTab && tab.IsVisible);
            }
        }

        internal void OnTabRemoved(RibbonTab aTab)
        {
            if (this.mActiveTab == aTab)
            {
                this.mActiveTab = null;
            }
        }
    }
}
