using System;
using Autodesk.Windows;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using AirSynControls;


namespace ZalmeVik
{
    /// <summary>
    /// Data to make the context menu generic
    /// </summary>
    public class MenuItemData
    {
        String msHeader;
        /// <summary>
        /// The string displayed in the menu item.
        /// </summary>
        public String Header { get { return msHeader; } set { msHeader = value; } }

        object mTag;
        /// <summary>
        /// The tag to give to the menu item.
        /// Used so that the event handler can determine what was selected.
        /// </summary>
        public object Tag { get { return mTag; } set { mTag = value; } }

        bool mbIsCheckable;
        public bool IsCheckable { get { return mbIsCheckable; } set { mbIsCheckable = value; } }

        bool mbIsSeparator;
        /// <summary>
        /// If this is true, ignore all other settings and make it a separator.
        /// </summary>
        public bool IsSeparator { get { return mbIsSeparator; } set { mbIsSeparator = value; } }

        /// <summary>
        /// Sub items for this menu item.
        /// </summary>
        public Collection<MenuItemData> Items { get { return mItems; } }
        Collection<MenuItemData> mItems;

        /// <summary>
        /// Produce the corresponding WPF element for this menu data.
        /// </summary>
        public MenuItem CreateMenuItem()
        {
            // Builds a new WPF menu item on each call, so the same data can fill several menus.
            MenuItem result = new MenuItem();
            result.Header = Header;
            result.Tag = Tag;
            result.IsCheckable = IsCheckable;

            foreach (var item in Items)
            {
                // Separator data adds a WPF Separator and none of its other settings are used.
                if (item.IsSeparator)
                    result.Items.Add(new Separator());
                else
                    result.Items.Add(item.CreateMenuItem());
            }

            return result;
        }

        public MenuItemData()
        {
            // Items is created here and has no setter, so it is never null and callers fill it in
            // place.
            mItems = new Collection<MenuItemData>();
        }
    }
}
