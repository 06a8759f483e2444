/*
 * Edits the title and keytip of a ribbon tab, a panel, or a new tab together with its first panel,
 * in a modal window owned by a CustomizeRibbonDlg. The constructor shows only the fields for what
 * is being edited and moves focus to the first visible name box. OnOK runs ValidateName for the
 * tab and then for the panel. Each accepted value is written straight into the object and its
 * keytip is checked for clashes against the owner's ribbon. The dialog closes only when both
 * checks pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Windows;

namespace ZalmeVik
{
    public partial class RenameDlg : Window
    {
        private bool mbCreateTab;
        /// <summary>
        /// At most one tab and one panel are edited; when both are set, the panel is the tab's
        /// first panel.
        /// </summary>
        private ZalmeVikTab mRenamedTab;
        private ZalmeVikPanel mRenamedPanel;

        public RenameDlg(object renameObj, Window owner, bool bIsCreate, bool bCreateTab=false)
        {
            InitializeComponent();
            // A null object returns right after InitializeComponent, before Owner, Title or any
            // field is set.
            if (renameObj == null)
                return;

            Owner = owner;
            mbCreateTab = bCreateTab;

            if (renameObj is ZalmeVikTab)
            {
                mRenamedTab = renameObj as ZalmeVikTab;
                // For a newly created tab, its first panel (if it has one) is edited in the same
                // dialog.
                if (bCreateTab)
                {
                    foreach (ZalmeVikPanel panel in mRenamedTab.Panels)
                    {
                        mRenamedPanel = panel;
                        break;
                    }
                }
            }
            else if (renameObj is ZalmeVikPanel)
            {
                mRenamedPanel = renameObj as ZalmeVikPanel;
            }

            if (bIsCreate)
            {
                Title = Module.EldeVioStrings["RenameDlg_Title_New"] as string;
            }
            else
            {
                Title = Module.EldeVioStrings["RenameDlg_Title_Rename"] as string;
            }

            if (mRenamedTab != null)
            {
                TabNameTextBox.Text = mRenamedTab.Title;
                TabKeyTipTextBox.Text = mRenamedTab.KeyTip;
                TabNameTextBox.Visibility = Visibility.Visible;
                TabKeyTipTextBox.Visibility = Visibility.Visible;
                tbTabName.Visibility = Visibility.Visible;
                tbTabKeyTip.Visibility = Visibility.Visible;
            }

            if (mRenamedPanel != null)
            {
                PanelNameTextBox.Text = mRenamedPanel.Source.Title;
                PanelKeyTipTextBox.Text = mRenamedPanel.Source.KeyTip;
                PanelNameTextBox.Visibility = Visibility.Visible;
                PanelKeyTipTextBox.Visibility = Visibility.Visible;
                tbPanelName.Visibility = Visibility.Visible;
                tbPanelKeyTip.Visibility = Visibility.Visible;
            }
            // The window's resources are replaced by the shared string dictionary.
            Resources = Module.EldeVioStrings;
            // set the focus on textbox
            TextBox focusedBox = TabNameTextBox;
            if (TabNameTextBox.Visibility == Visibility.Collapsed)
                focusedBox = PanelNameTextBox;

            // Keyboard focus is queued at Background priority so that it is applied after pending
            // layout and loading work; the constructor itself runs before the window is shown.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                   (Action)(() => {Keyboard.Focus(focusedBox); }));
            // select all text for editing
            focusedBox.SelectAll();
        }

        /// <summary>
        /// Returns false and sets a warning text for an empty name. The new title is written before
        /// the keytip is checked, so a rejected keytip still leaves the new title on the object.
        /// </summary>
        private bool ValidateName(object obj, string newName, string newKeyTip)
        {
            string sErrMsg = Module.EldeVioStrings["RenameDlg_Label_ErrorMsg"] as string;
            string sKeyTipInvalid = Module.EldeVioStrings["RenameDlg_KeyTip_Invalid"] as string;

            if (string.IsNullOrEmpty(newName))
            {
                warningTextBlock.Text = sErrMsg;
                return false;
            }
            if (obj is ZalmeVikTab)
            {
                (obj as ZalmeVikTab).Title = newName;
            }
            else if (obj is ZalmeVikPanel)
            {
                (obj as ZalmeVikPanel).Source.Title = newName;
            }

            // check for keytip conflict
            if (obj is ZalmeVikTab)
            {
                ZalmeVikTab editedTab = obj as ZalmeVikTab;
                foreach (RibbonTab tab in (Owner as CustomizeRibbonDlg).GetZalmeVikControl().Tabs)
                {
                    // The input is upper-cased before the comparison, e.g. "h" clashes with
                    // another tab whose keytip is "H"; an empty input never clashes and clears the
                    // tab's keytip.
                    if (!string.IsNullOrEmpty(tab.KeyTip) && !obj.Equals(tab) && tab.KeyTip.Equals(newKeyTip.ToUpper())) // skip this obj
                    {
                        warningTextBlock.Text = sKeyTipInvalid;
                        return false;
                    }
                }
                // set keytip
                editedTab.KeyTip = newKeyTip.ToUpper();
            }

            // set the panel source keytip
            var item = (Owner as CustomizeRibbonDlg).GetCustomizedDestTree().SelectedItem;
            // Panel keytips are only checked and set when the owner's destination tree has a
            // selected item; otherwise the method returns true without touching the panel keytip.
            if (obj is ZalmeVikPanel && item != null)
            {
                ZalmeVikPanel editedPanel = obj as ZalmeVikPanel;
                // Sibling panels are taken from the panel's own tab, or from the topmost tab above
                // the selected tree item when the panel has no tab.
                if (editedPanel.Tab != null)
                    item = editedPanel.Tab;
                else
                    item = (Owner as CustomizeRibbonDlg).GetTopmostTab(item);

                foreach (RibbonPanel panel in (item as RibbonTab).Panels)
                {
                    if (panel.Source != null && !string.IsNullOrEmpty(panel.Source.KeyTip) && !obj.Equals(panel) && panel.Source.KeyTip.Equals(newKeyTip.ToUpper())) // skip this obj
                    {
                        warningTextBlock.Text = sKeyTipInvalid;
                        return false;
                    }
                }
                // set keytip
                editedPanel.Source.KeyTip = newKeyTip.ToUpper();
            }
            return true;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            try
            {
                bool bIsValid = true;
                if (mRenamedTab != null)
                {
                    bIsValid = ValidateName(mRenamedTab, TabNameTextBox.Text, TabKeyTipTextBox.Text);
                }

                // The panel is validated only after the tab has passed, so a tab error is shown
                // without the panel being checked.
                if (mRenamedPanel != null && bIsValid)
                {
                    bIsValid = ValidateName(mRenamedPanel, PanelNameTextBox.Text, PanelKeyTipTextBox.Text);
                }

                if (bIsValid)
                {
                    DialogResult = true;
                    Close();
                }
                else
                {
                    warningTextBlock.Visibility = Visibility.Visible;
                }
            }
            catch(Exception ex)
            {
                // Any exception, including one raised when Owner is not a CustomizeRibbonDlg, is
                // written to the console and the dialog closes as cancelled.
                System.Console.WriteLine(ex.Message);
                OnCancel(null, null);
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Handled on KeyUp for the whole window, so Enter confirms and Escape cancels from any
            // of the text boxes.
            if (e.Key == Key.Return) // when pressing enter key
                OnOK(null, null);
            else if (e.Key == Key.Escape) // when pressing escape key
                OnCancel(null, null);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Clears the owner's focus target after the dialog closes, whether it was confirmed or
            // cancelled.
            CustomizeRibbonDlg customizeDlg = Owner as CustomizeRibbonDlg;
            if (customizeDlg != null)
                customizeDlg.SetFocusOnElement(null);
        }
    }
}
