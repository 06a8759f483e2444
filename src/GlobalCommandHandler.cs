using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Windows;
using AirSynControls;

namespace ZalmeVik
{
    /// <summary>
    /// Set as ComponentManager.CommandHandler: a ribbon click runs the item's command in the host,
    /// and the host tells each item whether it is enabled and checked, and each combo what it holds
    /// and which entry is picked. A pick made in a combo goes back to the host.
    /// </summary>
    public class GlobalCommandHandler : ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Asks the host for the item's enabled and checked state and applies it; an item without
        /// an Id keeps its state.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            RibbonItem item = parameter as RibbonItem;
            if (item == null || item.Id == null)
            {
                return item != null && item.IsEnabled;
            }

            RibbonToggleButton toggleButton = item as RibbonToggleButton;
            bool bEnabled = item.IsEnabled;
            bool bChecked = toggleButton != null && toggleButton.IsChecked;
            Module.HostApplicationServices.EnableAndCheckCommand(item.Id, ComponentManager.ApplicationWindow, ref bEnabled, ref bChecked);

            item.IsEnabled = bEnabled;
            if (toggleButton != null)
            {
                toggleButton.IsChecked = bChecked;
            }

            return bEnabled;
        }

        /// <summary>
        /// Runs the item's command in the host.
        /// </summary>
        public void Execute(object parameter)
        {
            RibbonItem item = parameter as RibbonItem;
            if (item != null && item.Id != null)
            {
                Module.HostApplicationServices.HandleCommand(item.Id);
            }
        }

        /// <summary>
        /// Updates the state of every application menu item, sub-items of split items included.
        /// </summary>
        public void CanExecuteAppMenuSplitItems(RibbonItemCollection aItems)
        {
            foreach (RibbonItem item in aItems)
            {
                this.CanExecute(item);

                RibbonMenuItem menuItem = item as RibbonMenuItem;
                if (menuItem != null)
                {
                    this.CanExecuteAppMenuSplitItems(menuItem.Items);
                }
            }
        }

        /// <summary>
        /// Updates the list button's state and, when the host has new entries for it, its items.
        /// </summary>
        public bool CanExecuteListButton(RibbonItem aItem, RibbonListButton aListButton)
        {
            bool bEnabled = this.CanExecute(aItem);
            this.FillItems(aItem.Id, aListButton.Items, Module.HostApplicationServices.GetComboItem);
            this.WatchSelection(aListButton);
            return bEnabled;
        }

        public void CanExecuteCombo(RibbonItem aItem, RibbonCombo aCombo)
        {
            this.CanExecute(aItem);
            this.FillItems(aItem.Id, aCombo.Items, Module.HostApplicationServices.GetComboItem);
            this.SelectCurrent(aItem.Id, aCombo);
        }

        /// <summary>
        /// As CanExecuteCombo, with entries that are toggle buttons.
        /// </summary>
        public void CanExecuteComboEx(RibbonItem aItem, RibbonComboEx aComboEx)
        {
            this.CanExecute(aItem);
            this.FillItems(aItem.Id, aComboEx.Items, Module.HostApplicationServices.GetComboExItem);
            this.SelectCurrent(aItem.Id, aComboEx);
        }

        /// <summary>
        /// Updates the state and entries of a list that shows no pick.
        /// </summary>
        public void CanExecuteQuickCombo(RibbonItem aItem, RibbonQuickCombo aQuickCombo)
        {
            this.CanExecute(aItem);
            this.FillItems(aItem.Id, aQuickCombo.Items, Module.HostApplicationServices.GetComboItem);
        }

        public static void TrySetEnableState(RibbonItem aItem, bool aEnabled)
        {
            if (aItem != null)
            {
                aItem.IsEnabled = aEnabled;
            }
        }

        public static bool TryGetEnableState(RibbonItem aItem)
        {
            return aItem != null && aItem.IsEnabled;
        }

        /// <summary>
        /// Replaces the items with the host's entries, only when the host says they changed.
        /// </summary>
        private void FillItems(string aId, RibbonItemCollection aItems, Func<string, int, RibbonItem> aGetItem)
        {
            IHostApplicationServices host = Module.HostApplicationServices;
            if (aId == null || !host.ShouldUpdate(aId))
            {
                return;
            }

            aItems.Clear();
            int count = host.GetComboItemCount(aId);
            for (int i = 0; i < count; i++)
            {
                aItems.Add(aGetItem(aId, i));
            }
        }

        /// <summary>
        /// Makes the entry that the host has picked the combo's current one.
        /// </summary>
        private void SelectCurrent(string aId, RibbonCombo aCombo)
        {
            string selected = Module.HostApplicationServices.GetSelectedItem(aId);
            aCombo.Current = aCombo.Items.FirstOrDefault(item => !string.IsNullOrEmpty(item.Text) && IsSameLabel(item.Text, selected));
            this.WatchSelection(aCombo);
        }

        private void WatchSelection(RibbonItem aItem)
        {
            aItem.PropertyChanged -= this.Item_PropertyChanged;
            aItem.PropertyChanged += this.Item_PropertyChanged;
        }

        /// <summary>
        /// A new current entry that differs from the host's pick is sent to the host.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Current")
            {
                return;
            }

            RibbonItem item = sender as RibbonItem;
            RibbonItem current = sender is RibbonCombo ? (sender as RibbonCombo).Current : (sender as RibbonListButton)?.Current;
            IHostApplicationServices host = Module.HostApplicationServices;
            if (current != null && item.Id != null && !IsSameLabel(current.Text, host.GetSelectedItem(item.Id)))
            {
                host.SetSelectedItem(item.Id, current.Text);
            }
        }

        /// <summary>
        /// Labels match as SanitizeUILabel leaves them, in any case.
        /// </summary>
        private static bool IsSameLabel(string aLabel, string aOther)
        {
            return EldeVioUtil.SanitizeUILabel(aLabel).ToUpper() == EldeVioUtil.SanitizeUILabel(aOther).ToUpper();
        }
    }
}
