// Stand-in for the host's ribbon library (AdWindows): the quick access toolbar keeps its items and
// their state, and draws nothing.
using System;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.Windows.ToolBars
{
    /// <summary>
    /// The toolbar's own commands; each one's Id is its name after "ID_".
    /// </summary>
    public enum QuickAccessStandardCommands
    {
        New,
        Open,
        Save,
        SaveAs,
        Undo,
        Redo,
        Print,
    }

    public class ValidateItemEventArgs : EventArgs
    {
        public ValidateItemEventArgs(object aItem)
        {
            this.Item = aItem;
        }

        public object Item { get; private set; }
    }

    /// <summary>
    /// The quick access toolbar: it starts with one button for each standard command, and its
    /// state is the Id and visibility of each item on it.
    /// </summary>
    public class QuickAccessToolBar
    {
        private readonly RibbonItemCollection mItems = new RibbonItemCollection();
        private readonly RibbonItemCollection mStandardCommands = new RibbonItemCollection();

        public QuickAccessToolBar()
        {
            foreach (string name in Enum.GetNames(typeof(QuickAccessStandardCommands)))
            {
                RibbonButton button = new RibbonButton();
                button.Id = "ID_" + name;
                button.Text = name;
                this.mStandardCommands.Add(button);
                this.mItems.Add(button);
            }
        }

        public RibbonItemCollection Items { get { return this.mItems; } }
        public RibbonItemCollection StandardCommands { get { return this.mStandardCommands; } }

        public string SaveState()
        {
            XElement state = new XElement("Items", this.mItems.Where(item => item.Id != null).Select(item => new XElement("Item", new XAttribute("IsVisible", item.IsVisible), item.Id)));
            return state.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Puts back the items that SaveState named, found among the standard commands or on the
        /// ribbon, with their visibility; an empty state does nothing.
        /// </summary>
        public void LoadState(string aState)
        {
            if (string.IsNullOrEmpty(aState))
            {
                return;
            }

            this.mItems.Clear();
            foreach (XElement node in XElement.Parse(aState).Elements("Item"))
            {
                string id = node.Value;
                RibbonItem item = this.mStandardCommands.FirstOrDefault(command => command.Id == id);
                if (item == null && ComponentManager.Ribbon != null)
                {
                    item = ComponentManager.Ribbon.FindItem(id, true);
                }

                if (item != null)
                {
                    item.IsVisible = (bool?)node.Attribute("IsVisible") ?? true;
                    this.mItems.Add(item);
                }
            }
        }
    }
}
