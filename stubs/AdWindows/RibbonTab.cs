// Stand-in for the host's ribbon library (AdWindows): tabs, panels and panel sources that keep
// their data and draw nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Autodesk.Windows
{
    /// <summary>
    /// A collection that is told of each item put in (Attach) or taken out (Detach).
    /// </summary>
    public abstract class RibbonOwnedCollection<T> : ObservableCollection<T>
    {
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            this.Attach(item);
        }

        protected override void SetItem(int index, T item)
        {
            this.Detach(this[index]);
            base.SetItem(index, item);
            this.Attach(item);
        }

        protected override void RemoveItem(int index)
        {
            this.Detach(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
            {
                this.Detach(item);
            }

            base.ClearItems();
        }

        protected abstract void Attach(T aItem);

        protected abstract void Detach(T aItem);
    }

    /// <summary>
    /// The tabs of a ribbon. The collection that a RibbonControl owns tells each tab it holds which
    /// ribbon it is on, so that the ribbon's ActiveTab follows the tabs' IsActive.
    /// </summary>
    public class RibbonTabCollection : RibbonOwnedCollection<RibbonTab>
    {
        private RibbonControl mOwner;

        public RibbonTabCollection()
        {
        }

        internal RibbonTabCollection(RibbonControl aOwner)
        {
            this.mOwner = aOwner;
        }

        protected override void Attach(RibbonTab aTab)
        {
            if (this.mOwner != null && aTab != null)
            {
                aTab.mRibbon = this.mOwner;
                this.mOwner.OnTabIsActiveChanged(aTab);
            }
        }

        protected override void Detach(RibbonTab aTab)
        {
            if (this.mOwner != null && aTab != null && aTab.mRibbon == this.mOwner)
            {
                aTab.mRibbon = null;
                this.mOwner.OnTabRemoved(aTab);
            }
        }
    }

    /// <summary>
    /// The panels of a tab; a panel added here gets that tab as its Tab.
    /// </summary>
    public class RibbonPanelCollection : RibbonOwnedCollection<RibbonPanel>
    {
        private RibbonTab mTab;

        public RibbonPanelCollection()
        {
        }

        internal RibbonPanelCollection(RibbonTab aTab)
        {
            this.mTab = aTab;
        }

        protected override void Attach(RibbonPanel aPanel)
        {
            if (this.mTab != null && aPanel != null)
            {
                aPanel.Tab = this.mTab;
            }
        }

        protected override void Detach(RibbonPanel aPanel)
        {
            if (this.mTab != null && aPanel != null && aPanel.Tab == this.mTab)
            {
                aPanel.Tab = null;
            }
        }
    }

    /// <summary>
    /// A ribbon tab. Setting IsActive raises Activated or Deactivated and, on a ribbon, makes the
    /// tab the ribbon's ActiveTab or clears it.
    /// </summary>
    [ContentProperty("Panels")]
    public class RibbonTab : INotifyPropertyChanged
    {
        private RibbonPanelCollection mPanels;
        private bool mbIsActive;
        private string msTitle;
        internal RibbonControl mRibbon;

        public event EventHandler Activated;
        public event EventHandler Deactivated;
        public event PropertyChangedEventHandler PropertyChanged;

        public RibbonTab()
        {
            this.mPanels = new RibbonPanelCollection(this);
            this.IsVisible = true;
        }

        public string Id { get; set; }
        public string KeyTip { get; set; }
        public bool IsVisible { get; set; }
        public bool IsContextualTab { get; set; }
        public bool IsMergedContextualTab { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public RibbonPanelCollection Panels { get { return this.mPanels; } }

        public string Title
        {
            get
            {
                return this.msTitle;
            }

            set
            {
                this.msTitle = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Title"));
            }
        }

        public bool IsActive
        {
            get
            {
                return this.mbIsActive;
            }

            set
            {
                if (this.mbIsActive == value)
                {
                    return;
                }

                this.mbIsActive = value;
                EventHandler handler = value ? this.Activated : this.Deactivated;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }

                if (this.mRibbon != null)
                {
                    this.mRibbon.OnTabIsActiveChanged(this);
                }
            }
        }

        /// <summary>
        /// The first item with the given Id on the tab's panels, looking into row panels; with
        /// aSearchSubItems also into the items of lists, list buttons and menu items.
        /// </summary>
        public RibbonItem FindItem(string aId, bool aSearchSubItems)
        {
            foreach (RibbonPanel panel in this.mPanels)
            {
                if (panel.Source != null)
                {
                    RibbonItem item = FindItem(panel.Source.Items, aId, aSearchSubItems);
                    if (item != null)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A copy of the tab, of the same type, with copies of its panels and no event handlers.
        /// </summary>
        public RibbonTab Clone()
        {
            RibbonTab copy = (RibbonTab)this.MemberwiseClone();
            copy.Activated = null;
            copy.Deactivated = null;
            copy.PropertyChanged = null;
            copy.mRibbon = null;
            copy.mPanels = new RibbonPanelCollection(copy);
            foreach (RibbonPanel panel in this.mPanels)
            {
                copy.mPanels.Add(panel.Clone());
            }

            return copy;
        }

        internal static RibbonItem FindItem(RibbonItemCollection aItems, string aId, bool aSearchSubItems)
        {
            foreach (RibbonItem item in aItems)
            {
                if (item.Id != null && item.Id == aId)
                {
                    return item;
                }

                RibbonItemCollection subItems = null;
                if (item is RibbonRowPanel)
                {
                    subItems = (item as RibbonRowPanel).Items;
                }
                else if (aSearchSubItems && item is RibbonListButton)
                {
                    subItems = (item as RibbonListButton).Items;
                }
                else if (aSearchSubItems && item is RibbonList)
                {
                    subItems = (item as RibbonList).Items;
                }
                else if (aSearchSubItems && item is RibbonMenuItem)
                {
                    subItems = (item as RibbonMenuItem).Items;
                }

                RibbonItem found = subItems == null ? null : FindItem(subItems, aId, aSearchSubItems);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// A panel on a tab; its items are in its Source.
    /// </summary>
    [ContentProperty("Source")]
    public class RibbonPanel
    {
        public RibbonPanel()
        {
            this.IsVisible = true;
        }

        public RibbonPanelSource Source { get; set; }
        public RibbonTab Tab { get; internal set; }
        public bool IsVisible { get; set; }
        public bool IsFloating { get; set; }
        public int FloatingGroup { get; set; }
        public int FloatingOrder { get; set; }
        public Orientation FloatingOrientation { get; set; }
        public Point InitialFloatingLocation { get; set; }

        /// <summary>
        /// Copies the panel's own settings; Source and Tab stay as they are.
        /// </summary>
        public void CopyFrom(RibbonPanel aPanel)
        {
            this.IsVisible = aPanel.IsVisible;
            this.IsFloating = aPanel.IsFloating;
            this.FloatingGroup = aPanel.FloatingGroup;
            this.FloatingOrder = aPanel.FloatingOrder;
            this.FloatingOrientation = aPanel.FloatingOrientation;
            this.InitialFloatingLocation = aPanel.InitialFloatingLocation;
        }

        /// <summary>
        /// A copy of the panel, of the same type, with a copy of its source and on no tab.
        /// </summary>
        public RibbonPanel Clone()
        {
            RibbonPanel copy = (RibbonPanel)this.MemberwiseClone();
            copy.Tab = null;
            copy.Source = this.Source == null ? null : this.Source.Clone();
            return copy;
        }
    }

    /// <summary>
    /// The title, key tip and items of a panel.
    /// </summary>
    [ContentProperty("Items")]
    public class RibbonPanelSource : INotifyPropertyChanged
    {
        private RibbonItemCollection mItems = new RibbonItemCollection();
        private string msTitle;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; set; }
        public string KeyTip { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public RibbonItemCollection Items { get { return this.mItems; } }

        public string Title
        {
            get
            {
                return this.msTitle;
            }

            set
            {
                this.msTitle = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Title"));
            }
        }

        /// <summary>
        /// Every item of the panel, with the items of row panels in place of the row panels.
        /// </summary>
        public IEnumerable<RibbonItem> GetItemEnumerator()
        {
            return Walk(this.mItems);
        }

        /// <summary>
        /// Takes the id, title, key tip and copies of the items of another source.
        /// </summary>
        public void CopyFrom(RibbonPanelSource aSource)
        {
            this.Id = aSource.Id;
            this.Title = aSource.Title;
            this.KeyTip = aSource.KeyTip;
            this.mItems.Clear();
            foreach (RibbonItem item in aSource.Items)
            {
                this.mItems.Add(item.Clone());
            }
        }

        /// <summary>
        /// A copy of the source, of the same type, with copies of its items.
        /// </summary>
        public RibbonPanelSource Clone()
        {
            RibbonPanelSource copy = (RibbonPanelSource)this.MemberwiseClone();
            copy.PropertyChanged = null;
            copy.mItems = new RibbonItemCollection();
            copy.CopyFrom(this);
            return copy;
        }

        private static IEnumerable<RibbonItem> Walk(RibbonItemCollection aItems)
        {
            foreach (RibbonItem item in aItems)
            {
                RibbonRowPanel rowPanel = item as RibbonRowPanel;
                if (rowPanel == null)
                {
                    yield return item;
                    continue;
                }

                foreach (RibbonItem rowItem in Walk(rowPanel.Items))
                {
                    yield return rowItem;
                }
            }
        }
    }
}
