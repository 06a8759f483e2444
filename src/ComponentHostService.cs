using System;
using System.Runtime.InteropServices;
using System.Windows;
using Autodesk.Windows;

namespace ZalmeVik
{
    /// <summary>
    /// HelpSystem for ribbon controls.
    /// 
    /// Enabling F1 help on ribbon controls requires an instance of Autodesk.Windows.IComponentHostService 
    /// to be set on the Autodesk.Windows.ComponentManager class using the SetHost method.
    /// </summary>
    class ComponentHostService : IComponentHostService
    {
        #region Native methods
        [DllImport("user32")]
        public static extern IntPtr SetFocus(IntPtr hWnd);
        #endregion

        #region Interface IComponentHostService
        /// <summary>
        /// This is ribbon HelpSystem to browse the help documentation
        /// When F1 on list item, the help topic for main group or
        /// current selected submenu item is displayed.
        /// For all other ribbon items the help topic on ribbon tool tip, 
        /// main list item or ribbon item is displayed.
        /// </summary>
        /// <param name="sender">ribbon control</param>
        public void InvokeHelp(object sender)
        {
            string HelpTopic = null;
            RibbonItem button = null;

            Autodesk.Internal.Windows.ToolTip ToolTip = sender as Autodesk.Internal.Windows.ToolTip;
            if (ToolTip != null)
            {
                //Invoke Help from ToolTip in Ribbon
                HelpTopic = ToolTip.HelpTopic;
                button = ToolTip.DataContext as RibbonItem;
                RibbonSplitButton splitButton = button as RibbonSplitButton;

		        // For RibbonSplitButtons, we want to actually pull the help from the current item
                if (splitButton != null && splitButton.Items.Count > 0)
                {
                    // The split button's Current item replaces the split button itself, so the Id
                    // fallback below uses the selected sub-item.
                    button = splitButton.Current;
                }
            }
            else
            {
                //Invoke Help from ribbon item
                button = sender as RibbonItem;
                if (button != null)
                {
                    HelpTopic = button.HelpTopic;
                }
            }

            // Without host services nothing is shown, even when a topic was found.
            if (Module.HostApplicationServices != null)
            {
                bool bHelpCommandSuccess = false;
                uint nHelpTopic;
                // A topic that does not parse as an unsigned number is skipped, and the button Id
                // is tried instead, as for an item without a topic.
                if (HelpTopic != null && uint.TryParse(HelpTopic, out nHelpTopic))
                {
                    bHelpCommandSuccess = Module.HostApplicationServices.HelpCommand(nHelpTopic, true);
                }
                else if (button != null)
                {
                    bHelpCommandSuccess = Module.HostApplicationServices.HelpCommand(button.Id);
                }
                // Focus is only moved back when the help command reports success and the host
                // window handle is known.
                if (bHelpCommandSuccess
                  && ComponentManager.ApplicationWindow != System.IntPtr.Zero)
                {
                    //Set focus on Application Window to avoid problems with z-order during ObjectArx's help command
                    SetFocus(ComponentManager.ApplicationWindow);
                }
            }
        }
        #endregion
    }
}
