using Autodesk.Windows;

namespace ZalmeVik
{
    /// <summary>
    /// A tab that the user made in the customize dialog.
    /// </summary>
    public class ZalmeVikTab : RibbonTab
    {
        /// <summary>
        /// Takes the tab's Id, title, key tip and visibility; the panels are not taken.
        /// </summary>
        public void CopyFrom(RibbonTab aTab)
        {
            this.Id = aTab.Id;
            this.Title = aTab.Title;
            this.KeyTip = aTab.KeyTip;
            this.IsVisible = aTab.IsVisible;
        }
    }

    /// <summary>
    /// A panel that the user made or copied in the customize dialog.
    /// </summary>
    public class ZalmeVikPanel : RibbonPanel
    {
    }

    /// <summary>
    /// The source of a ZalmeVikPanel.
    /// </summary>
    public class ZalmeVikPanelSource : RibbonPanelSource
    {
    }

    /// <summary>
    /// Holds a ribbon item in the customize dialog's trees, with the text shown for it.
    /// </summary>
    public class ZalmeVikItemHost : RibbonItem
    {
        private RibbonItem mItem;
        private string msDisplayText;
        private bool mbIsCustomizedItem;

        public RibbonItem Item { get { return this.mItem; } set { this.Set(ref this.mItem, value); } }

        public string DisplayText { get { return this.msDisplayText; } set { this.Set(ref this.msDisplayText, value); } }

        /// <summary>
        /// True for an item that the user added to a panel of their own, which they may move and
        /// remove.
        /// </summary>
        public bool IsCustomizedItem { get { return this.mbIsCustomizedItem; } set { this.Set(ref this.mbIsCustomizedItem, value); } }

        /// <summary>
        /// A new host for this one's item. With aCloneItem the item is copied for the user's own
        /// panel, where it can be changed, moved and removed; without, the new host keeps the
        /// source panel's item.
        /// </summary>
        public ZalmeVikItemHost CloneItemHostFrom(bool aCloneItem)
        {
            ZalmeVikItemHost itemHost = new ZalmeVikItemHost();
            itemHost.Item = aCloneItem ? this.mItem.Clone() : this.mItem;
            itemHost.DisplayText = this.msDisplayText;
            itemHost.IsCustomizedItem = aCloneItem;
            return itemHost;
        }
    }
}
