// Stand-in for the host's ribbon library (AdWindows): the component manager, the application menu
// and the tooltip and document types that the ribbon's users set and read. Nothing draws.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Autodesk.Internal.Windows;
using Autodesk.Windows.ToolBars;

namespace Autodesk.Windows
{
    /// <summary>
    /// Where the host shows help for a ribbon item or tooltip (F1).
    /// </summary>
    public interface IComponentHostService
    {
        void InvokeHelp(object sender);
    }

    /// <summary>
    /// The ribbon library's shared services: the command handler, the help host, the quick access
    /// toolbar, the application menu and the ribbon last created.
    /// </summary>
    public static class ComponentManager
    {
        private static readonly ToolTipSettings mToolTipSettings = new ToolTipSettings();
        private static readonly QuickAccessToolBar mQuickAccessToolBar = new QuickAccessToolBar();
        private static readonly ApplicationMenu mApplicationMenu = new ApplicationMenu();

        public static event EventHandler ToolTipOpened;
        public static event EventHandler ToolTipClosed;
        public static event EventHandler<RibbonItemAddedToQuickAccessToolBarEventArgs> ItemAddedToQuickAccessToolBar;

        public static ICommand CommandHandler { get; set; }
        public static IComponentHostService HostService { get; set; }
        public static ToolTipSettings ToolTipSettings { get { return mToolTipSettings; } }
        public static QuickAccessToolBar QuickAccessToolBar { get { return mQuickAccessToolBar; } }
        public static ApplicationMenu ApplicationMenu { get { return mApplicationMenu; } }
        public static bool ForceAutomationIdAsAutomationName { get; set; }
        public static RibbonControl Ribbon { get; internal set; }

        /// <summary>
        /// The host's main window handle.
        /// </summary>
        public static IntPtr ApplicationWindow { get; set; }

        /// <summary>
        /// The application frame's state. The stand-in has no frame, so there is nothing to keep.
        /// </summary>
        public static string SaveState()
        {
            return string.Empty;
        }

        public static void LoadState(string aState)
        {
        }
    }

    public class ToolTipSettings
    {
        private readonly Collection<Uri> mContentSources = new Collection<Uri>();

        /// <summary>
        /// Files of extra tooltips.
        /// </summary>
        public Collection<Uri> ContentSources { get { return this.mContentSources; } }
    }

    /// <summary>
    /// The application menu: its content, its buttons and the searchers of its search box.
    /// </summary>
    public class ApplicationMenu
    {
        private readonly Collection<ISearchable> mSearchableContents = new Collection<ISearchable>();
        private readonly RibbonButton mOptionsButton = new RibbonButton();
        private readonly RibbonButton mExitButton = new RibbonButton();

        public event EventHandler<EventArgs> Opening;
        public event EventHandler<EventArgs> Closing;

        public ApplicationMenu()
        {
            this.MenuContent = new MenuContent();
        }

        public MenuContent MenuContent { get; set; }
        public RibbonButton OptionsButton { get { return this.mOptionsButton; } }
        public RibbonButton ExitButton { get { return this.mExitButton; } }
        public bool IsSearchEnabled { get; set; }
        public Collection<ISearchable> SearchableContents { get { return this.mSearchableContents; } }
        public DataTemplate SearchResultItemTemplate { get; set; }

        /// <summary>
        /// The menu's own state. The stand-in keeps none.
        /// </summary>
        public string SaveState()
        {
            return string.Empty;
        }

        public void LoadState(string aState)
        {
        }
    }

    /// <summary>
    /// What the application menu shows: its items, the recent documents and the open documents.
    /// </summary>
    [ContentProperty("Items")]
    public class MenuContent
    {
        private readonly RibbonItemCollection mItems = new RibbonItemCollection();
        private readonly RibbonItemCollection mRecentDocuments = new RibbonItemCollection();
        private readonly RibbonItemCollection mOpenDocuments = new RibbonItemCollection();

        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
        public RibbonItemCollection Items { get { return this.mItems; } }
        public RibbonItemCollection RecentDocuments { get { return this.mRecentDocuments; } }
        public RibbonItemCollection OpenDocuments { get { return this.mOpenDocuments; } }
    }

    /// <summary>
    /// A document in the application menu.
    /// </summary>
    public class DocumentItem : RibbonItem
    {
        public const string IsPinnedPropertyName = "IsPinned";

        private bool mbIsPinned;

        public string FullName { get; set; }
        public DateTime LastWriteTime { get; set; }
        public DateTime LastAccessTime { get; set; }
        public ulong FileSize { get; set; }
        public string CurrentlyOpenBy { get; set; }
        public ImageSource PreviewImage { get; set; }
        public bool IsPinned { get { return this.mbIsPinned; } set { this.Set(ref this.mbIsPinned, value); } }

        /// <summary>
        /// The tooltip shown for the document.
        /// </summary>
        public virtual object ToolTipOverride { get { return this.ToolTip; } }

        /// <summary>
        /// The preview shown for the document.
        /// </summary>
        public virtual ImageSource PreviewImageOverride { get { return this.PreviewImage; } }
    }

    /// <summary>
    /// A tooltip with a preview image and a table of properties.
    /// </summary>
    public class PreviewToolTip
    {
        private readonly Collection<PropertyValuePair> mItems = new Collection<PropertyValuePair>();

        public PreviewToolTip()
        {
            this.IsProgressive = true;
        }

        public ImageSource Image { get; set; }
        public string Title { get; set; }
        public Collection<PropertyValuePair> Items { get { return this.mItems; } }
        public bool IsProgressive { get; set; }
    }

    public class PropertyValuePair
    {
        public PropertyValuePair(string aProperty, object aValue)
        {
            this.Property = aProperty;
            this.Value = aValue;
        }

        public string Property { get; private set; }
        public object Value { get; private set; }
    }

    /// <summary>
    /// A hit of the application menu's search.
    /// </summary>
    public class SearchResult : RibbonItem
    {
        public string GroupName { get; set; }
        public string Path { get; set; }

        /// <summary>
        /// Takes the shown properties of the item that was found.
        /// </summary>
        public void CopyFrom(RibbonItem aItem)
        {
            this.Id = aItem.Id;
            this.Name = aItem.Name;
            this.Text = aItem.Text;
            this.Description = aItem.Description;
            this.Tag = aItem.Tag;
            this.ToolTip = aItem.ToolTip;
            this.IsVisible = aItem.IsVisible;
            this.IsEnabled = aItem.IsEnabled;
            this.Size = aItem.Size;
            this.ShowText = aItem.ShowText;
            this.Image = aItem.Image;
            this.LargeImage = aItem.LargeImage;
            this.HelpTopic = aItem.HelpTopic;
        }
    }

    public class RibbonToolTip
    {
        public RibbonToolTip()
        {
            this.IsHelpEnabled = true;
        }

        public string Title { get; set; }
        public object Content { get; set; }
        public ImageSource Image { get; set; }
        public string Shortcut { get; set; }
        public bool IsHelpEnabled { get; set; }
    }

    /// <summary>
    /// Names a RibbonToolTip by its key in a resource dictionary file.
    /// </summary>
    public class UriKey
    {
        public UriKey(Uri aUri, string aKey)
        {
            this.Uri = aUri;
            this.Key = aKey;
        }

        public Uri Uri { get; private set; }
        public string Key { get; private set; }

        internal object Resolve()
        {
            ResourceDictionary dictionary = new ResourceDictionary();
            dictionary.Source = this.Uri;
            return dictionary[this.Key];
        }
    }

    public class RibbonItemToolTipEventArgs : EventArgs
    {
        public RibbonItemToolTipEventArgs(RibbonItem aItem, bool aIsFirstTime)
        {
            this.Item = aItem;
            this.IsFirstTime = aIsFirstTime;
        }

        public RibbonItem Item { get; private set; }
        public bool IsFirstTime { get; private set; }
    }
}
