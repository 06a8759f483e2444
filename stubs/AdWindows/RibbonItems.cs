// Stand-in for the host's ribbon library (AdWindows): plain ribbon items that keep their data and
// draw nothing.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Autodesk.Windows.ToolBars;

namespace Autodesk.Windows
{
    /// <summary>
    /// The size a ribbon item is shown at.
    /// </summary>
    public enum RibbonItemSize
    {
        Standard,
        Large,
    }

    /// <summary>
    /// Base of every ribbon item; raises PropertyChanged for each property it keeps.
    /// </summary>
    public class RibbonItem : INotifyPropertyChanged
    {
        private string msId;
        private string msName;
        private string msText;
        private string msDescription;
        private object mTag;
        private object mToolTip;
        private bool mbIsVisible = true;
        private bool mbIsEnabled = true;
        private RibbonItemSize mSize = RibbonItemSize.Standard;
        private bool mbShowText = true;
        private ImageSource mImage;
        private ImageSource mLargeImage;
        private string msHelpTopic;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get { return this.msId; } set { this.Set(ref this.msId, value); } }
        public string Name { get { return this.msName; } set { this.Set(ref this.msName, value); } }
        public string Text { get { return this.msText; } set { this.Set(ref this.msText, value); } }
        public string Description { get { return this.msDescription; } set { this.Set(ref this.msDescription, value); } }
        public object Tag { get { return this.mTag; } set { this.Set(ref this.mTag, value); } }
        public object ToolTip { get { return this.mToolTip; } set { this.Set(ref this.mToolTip, value); } }
        public bool IsVisible { get { return this.mbIsVisible; } set { this.Set(ref this.mbIsVisible, value); } }
        public bool IsEnabled { get { return this.mbIsEnabled; } set { this.Set(ref this.mbIsEnabled, value); } }
        public RibbonItemSize Size { get { return this.mSize; } set { this.Set(ref this.mSize, value); } }
        public bool ShowText { get { return this.mbShowText; } set { this.Set(ref this.mbShowText, value); } }
        public ImageSource Image { get { return this.mImage; } set { this.Set(ref this.mImage, value); } }
        public ImageSource LargeImage { get { return this.mLargeImage; } set { this.Set(ref this.mLargeImage, value); } }
        public string HelpTopic { get { return this.msHelpTopic; } set { this.Set(ref this.msHelpTopic, value); } }

        /// <summary>
        /// A copy of this item of the same type, with its own copies of any sub-items.
        /// </summary>
        public virtual RibbonItem Clone()
        {
            RibbonItem copy = (RibbonItem)this.MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }

        /// <summary>
        /// Turns a UriKey tooltip into the RibbonToolTip that its key names in the resource
        /// dictionary at its Uri; any other tooltip is left as it is.
        /// </summary>
        public void ResolveToolTip()
        {
            UriKey key = this.ToolTip as UriKey;
            if (key != null)
            {
                this.ToolTip = key.Resolve();
            }
        }

        protected void OnPropertyChanged(string aName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(aName));
            }
        }

        protected void Set<T>(ref T aField, T aValue, [CallerMemberName] string aName = null)
        {
            if (!object.Equals(aField, aValue))
            {
                aField = aValue;
                this.OnPropertyChanged(aName);
            }
        }

        /// <summary>
        /// Copies each of the given items into a new collection.
        /// </summary>
        protected static RibbonItemCollection CloneItems(RibbonItemCollection aItems)
        {
            RibbonItemCollection copy = new RibbonItemCollection();
            foreach (RibbonItem item in aItems)
            {
                copy.Add(item.Clone());
            }

            return copy;
        }
    }

    /// <summary>
    /// The items of a panel, a container item or the quick access toolbar. Removing or clearing
    /// raises CanRemoveItemEvent or CanClearItemsEvent first.
    /// </summary>
    public class RibbonItemCollection : ObservableCollection<RibbonItem>
    {
        public event System.EventHandler<ValidateItemEventArgs> CanRemoveItemEvent;
        public event System.EventHandler<ValidateItemEventArgs> CanClearItemsEvent;

        protected override void RemoveItem(int index)
        {
            if (this.CanRemoveItemEvent != null)
            {
                this.CanRemoveItemEvent(this, new ValidateItemEventArgs(this[index]));
            }

            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            if (this.CanClearItemsEvent != null)
            {
                this.CanClearItemsEvent(this, new ValidateItemEventArgs(null));
            }

            base.ClearItems();
        }
    }

    public class RibbonCommandItem : RibbonItem
    {
        private object mCommandParameter;

        public object CommandParameter { get { return this.mCommandParameter; } set { this.Set(ref this.mCommandParameter, value); } }
    }

    public class RibbonButton : RibbonCommandItem
    {
        private Orientation mOrientation = Orientation.Horizontal;

        public Orientation Orientation { get { return this.mOrientation; } set { this.Set(ref this.mOrientation, value); } }
    }

    public class RibbonToggleButton : RibbonButton
    {
        private bool mbIsChecked;

        public bool IsChecked { get { return this.mbIsChecked; } set { this.Set(ref this.mbIsChecked, value); } }
    }

    /// <summary>
    /// A button with a drop-down list of items; Current is the item last picked.
    /// </summary>
    [ContentProperty("Items")]
    public class RibbonListButton : RibbonButton
    {
        private RibbonItemCollection mItems = new RibbonItemCollection();
        private RibbonItem mCurrent;
        private bool mbIsSplit;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public RibbonItemCollection Items { get { return this.mItems; } }
        public RibbonItem Current { get { return this.mCurrent; } set { this.Set(ref this.mCurrent, value); } }
        public bool IsSplit { get { return this.mbIsSplit; } set { this.Set(ref this.mbIsSplit, value); } }

        public override RibbonItem Clone()
        {
            RibbonListButton copy = (RibbonListButton)base.Clone();
            copy.mItems = CloneItems(this.mItems);
            return copy;
        }
    }

    public class RibbonSplitButton : RibbonListButton
    {
        public RibbonSplitButton()
        {
            this.IsSplit = true;
        }
    }

    [ContentProperty("Items")]
    public class RibbonMenuItem : RibbonCommandItem
    {
        private RibbonItemCollection mItems = new RibbonItemCollection();

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public RibbonItemCollection Items { get { return this.mItems; } }
        public bool HasItems { get { return this.mItems.Count > 0; } }

        public override RibbonItem Clone()
        {
            RibbonMenuItem copy = (RibbonMenuItem)base.Clone();
            copy.mItems = CloneItems(this.mItems);
            return copy;
        }
    }

    public class ApplicationMenuItem : RibbonMenuItem
    {
        private bool mbIsSplit;

        public bool IsSplit { get { return this.mbIsSplit; } set { this.Set(ref this.mbIsSplit, value); } }
    }

    /// <summary>
    /// A row of items inside a panel.
    /// </summary>
    [ContentProperty("Items")]
    public class RibbonRowPanel : RibbonItem
    {
        private RibbonItemCollection mItems = new RibbonItemCollection();

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public RibbonItemCollection Items { get { return this.mItems; } }

        public override RibbonItem Clone()
        {
            RibbonRowPanel copy = (RibbonRowPanel)base.Clone();
            copy.mItems = CloneItems(this.mItems);
            return copy;
        }
    }

    public class RibbonRowBreak : RibbonItem
    {
    }

    public class RibbonSeparator : RibbonItem
    {
    }

    public class RibbonPanelBreak : RibbonItem
    {
    }

    public class RibbonLabel : RibbonItem
    {
    }

    [ContentProperty("Items")]
    public class RibbonList : RibbonItem
    {
        private RibbonItemCollection mItems = new RibbonItemCollection();

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public RibbonItemCollection Items { get { return this.mItems; } }

        public override RibbonItem Clone()
        {
            RibbonList copy = (RibbonList)base.Clone();
            copy.mItems = CloneItems(this.mItems);
            return copy;
        }
    }

    /// <summary>
    /// A list whose Current item is the one shown as picked.
    /// </summary>
    public class RibbonCombo : RibbonList
    {
        private RibbonItem mCurrent;

        public RibbonItem Current { get { return this.mCurrent; } set { this.Set(ref this.mCurrent, value); } }
    }
}
