// Stand-in for the host's ribbon library (AdWindows): the types of its internal namespace that the
// ribbon's users call.
using System;
using Autodesk.Windows;

namespace Autodesk.Internal.Windows
{
    /// <summary>
    /// Where the ribbon is docked on the host's window.
    /// </summary>
    public enum RibbonDock
    {
        Top,
        Left,
        Right,
        Floating,
    }

    /// <summary>
    /// A source of hits for the application menu's search box.
    /// </summary>
    public interface ISearchable
    {
        void Search(string searchText, ISearchResults feedback);
    }

    /// <summary>
    /// Collects the hits of one search.
    /// </summary>
    public interface ISearchResults
    {
        bool IsSearchCanceled { get; }

        void Add(RibbonItem aItem);
    }

    /// <summary>
    /// The window that hosts a ribbon control.
    /// </summary>
    public interface IRibbonControlHostWindow
    {
        event EventHandler Destroy;
        event EventHandler<RibbonHostWindowSizeEventArgs> HostSizeChanged;
        event EventHandler Moved;
    }

    /// <summary>
    /// The ribbon's tooltip window, with the help topic that F1 opens.
    /// </summary>
    public class ToolTip : System.Windows.Controls.ToolTip
    {
        public ToolTip()
        {
            this.IsHelpEnabled = true;
        }

        public string HelpTopic { get; set; }
        public bool IsHelpEnabled { get; set; }
    }

    public class RibbonItemAddedToQuickAccessToolBarEventArgs : EventArgs
    {
        public RibbonItemAddedToQuickAccessToolBarEventArgs(RibbonItem aItem)
        {
            this.Item = aItem;
        }

        public RibbonItem Item { get; private set; }
    }
}
