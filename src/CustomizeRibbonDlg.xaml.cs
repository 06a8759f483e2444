namespace ZalmeVik
{
	using Autodesk.Windows;
	using Microsoft.Win32;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Interop;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;
	using System.IO;

	/// <summary>
	/// Interaction logic for CustomizeRibbonDlg.xaml
	/// </summary>
	public partial class CustomizeRibbonDlg : Window
	{
		/// <summary>
		/// The maximum count for the custom panels.
		/// </summary>
		const int mCustomPanelMaxCount = 21;

		/// <summary>
		/// The maximum count for the custom tabs.
		/// </summary>
		const int mCustomTabMaxCount = 27;

		/// <summary>
		/// The maximum count for the custom items inside a panel.
		/// </summary>
		const int mCustomItemsMaxCount = 75;

		/// <summary>
		/// The customize dialog object id.
		/// </summary>
		const string mDialogID = "idd_customize_ribbon_dialog";

		/// <summary>
		/// The ribbon control that is customized.
		/// </summary>
		private ZalmeVikControl mEldeVioControl;

		/// <summary>
		/// The selected item control in the customized tree.
		/// </summary>
		private ItemsControl mSelectedDstItemControl;

		/// <summary>
		/// The selected item control in the source tree.
		/// </summary>
		private ItemsControl mSelectedSrcItemControl;

		/// <summary>
		/// Whether the user changed the customization.
		/// </summary>
		private bool mUserChanged;

		/// <summary>
		/// The opened customize dialog.
		/// </summary>
		private static CustomizeRibbonDlg mCustomRibbonDlg;

		private string mOldSearchForAddString = "";
		private string mOldSearchForRemoveString = "";

		private string mDefaultTabId = "New Tab";
		private string mDefaultPanelId = "New Panel";
		private string mDefaultTabKeyTip = "B";
		private string mDefaultPanelKeyTip = "L";

		private string mStringMaxItems = "";
		private string mStringRemoveAllItems = "";
		private string mCustomTypeChanged = "";
		private string mCompanyFileNotExist = "";
		private string mRibbonProfileInvalid = "";
		private string mCustomizedFileFilter = "";
		private string mStringWarning = "";
		private string mCustomPostfix = "";

		private string mMoveUpEnabledIcon = "/ZalmeVik;component/Resources/Images/up.png";
		private string mMoveDnEnabledIcon = "/ZalmeVik;component/Resources/Images/down.png";
		private string mMoveUpDisabledIcon = "/ZalmeVik;component/Resources/Images/up_disabled.png";
		private string mMoveDnDisabledIcon = "/ZalmeVik;component/Resources/Images/down_disabled.png";

		/// <summary>
		/// Initialize the dialog with the ribbon control to customize.
		/// </summary>
		public CustomizeRibbonDlg(ZalmeVikControl zalmeVikControl)
		{
			this.InitializeComponent();
			this.mEldeVioControl = zalmeVikControl;

			// Load ribbon cache 
			ZalmeVikCustomPersist.LoadRibbonTabsCache(this.mEldeVioControl.Tabs, ZalmeVikCustomPersist.mOriginalRibbonTabCache, ZalmeVikCustomPersist.mCustomizedRibbonTabCache);

			// Load data to the control
			this.CustomizeRibbonSourceTree.ItemsSource = ZalmeVikCustomPersist.mOriginalRibbonTabCache;
			this.CustomizeRibbonDestTree.ItemsSource = ZalmeVikCustomPersist.mCustomizedRibbonTabCache;

			tbCompanyCustomFilePath.Text = mEldeVioControl.GetCompanyCustomFilePath();
			chBoxLoadComFile.IsChecked = mEldeVioControl.GetCompanyCustomFileType() == 0 ? false : true;

			this.mStringMaxItems = Module.EldeVioStrings[ "CustomRibbon_StringMaxItems" ] as string;
			this.mStringRemoveAllItems = Module.EldeVioStrings[ "CustomRibbon_StringRemoveAllItems" ] as string;

			this.mCustomTypeChanged = Module.EldeVioStrings["CustomRibbon_CustomTypeChanged"] as string;
			this.mCompanyFileNotExist = Module.EldeVioStrings["CustomRibbon_CompanyFileNotExist"] as string;
			this.mRibbonProfileInvalid = Module.EldeVioStrings["CustomRibbon_FileInvalid"] as string;
			this.mCustomizedFileFilter = Module.EldeVioStrings["CustomRibbon_CustomizedFileFilter"] as string;
			this.mStringWarning = Module.EldeVioStrings["CustomRibbon_StringWarning"] as string;

			this.mCustomPostfix = Module.EldeVioStrings["RenameDlg_CustomPostfix"] as string;
			this.Resources = Module.EldeVioStrings;
		}

		public ZalmeVikControl GetZalmeVikControl()
		{
			return this.mEldeVioControl;
		}

		public TreeView GetCustomizedDestTree()
		{
			return this.CustomizeRibbonDestTree;
		}

		/// <summary>
		/// Update the cache by the newest status.
		/// </summary>
		public static void UpdateCustomizedRibbonTabCache()
		{
			if (mCustomRibbonDlg == null)
			{
				return;
			}

			List<RibbonTab> tabListOrder = new List<RibbonTab>();

			foreach (RibbonTab tab in mCustomRibbonDlg.mEldeVioControl.Tabs)
			{
				// FindTab is using the Id to find result. All tabs need to have the different IDs. 
				RibbonTab tabSrc = ZalmeVikCustomPersist.FindTab(ZalmeVikCustomPersist.mCustomizedRibbonTabCache, tab.Id);

				if (tabSrc != null && tabSrc is ZalmeVikTab == false)
				{
					tabSrc.IsVisible = tab.IsVisible;

					tabListOrder.Add(tabSrc);
				}
			}

			// Add the new customized tab in the list to sync with the treeview.
			foreach (RibbonTab tab in ZalmeVikCustomPersist.mCustomizedRibbonTabCache)
			{
				if (tab is ZalmeVikTab)
				{
					tabListOrder.Add(tab);
				}
			}

			// The cache is cleared and refilled rather than replaced because both tree views keep
			// a reference to this same collection instance.
			ZalmeVikCustomPersist.mCustomizedRibbonTabCache.Clear();

			foreach (RibbonTab src in tabListOrder)
			{
				ZalmeVikCustomPersist.mCustomizedRibbonTabCache.Add(src);
			}

			// The cache must not be empty when this runs, since FocusOnTree reads its first entry.
			mCustomRibbonDlg.FocusOnTree();
		}

		protected override void OnRender(DrawingContext drawContext)
		{
			base.OnRender(drawContext);
			// Selection is set again on every render, so the active tab and the first source tab
			// come back selected each time the window redraws.
			FocusOnTree();
		}

		/// <summary>
		/// Select the active tab in the customized tree, or the first tab if it is not found; select the first tab in the source tree.
		/// </summary>
		private void FocusOnTree()
		{
			// If no tab is active, or the active tab is not in the cache, the first cached tab is
			// used; an empty cache makes that index throw.
			RibbonTab active_tab = ZalmeVikCustomPersist.FindTab(ZalmeVikCustomPersist.mCustomizedRibbonTabCache, GetActiveTabId());
			if (active_tab == null)
			{
				active_tab = ZalmeVikCustomPersist.mCustomizedRibbonTabCache[0];
			}

			SelectItemControl(this.CustomizeRibbonDestTree, active_tab);
			if (ZalmeVikCustomPersist.mOriginalRibbonTabCache.Count > 0)
			{
				SelectItemControl(this.CustomizeRibbonSourceTree, ZalmeVikCustomPersist.mOriginalRibbonTabCache[0]);
			}
		}

		/// <summary>
		/// Create the customized dialog
		/// </summary>
		public static void CreateCustomizeRibbonDlg(ZalmeVikControl zalmeVikControl)
		{
			try
			{
				// Only one dialog exists at a time; a second request closes the open dialog and
				// builds a fresh one, which reloads the caches.
				if (mCustomRibbonDlg != null)
				{
					mCustomRibbonDlg.Close();
					mCustomRibbonDlg = null;
				}

				mCustomRibbonDlg = new CustomizeRibbonDlg(zalmeVikControl);

				// The dialog is owned by the window that hosts the ribbon control, so it stays
				// above that window and centres on it (CenterOwner). The control must already be
				// shown, or there is no HwndSource and the cast or Handle call throws into the
				// catch below.
				HwndSource source = (HwndSource)PresentationSource.FromVisual(zalmeVikControl);

				WindowInteropHelper parent = new WindowInteropHelper(mCustomRibbonDlg);
				parent.Owner = source.Handle;

				mCustomRibbonDlg.ShowInTaskbar = false;
				mCustomRibbonDlg.Show();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);

				if (mCustomRibbonDlg != null)
				{
					mCustomRibbonDlg.Close();
				}
			}
		}

		/// <summary>
		/// Imports the customized file to override the status of the ribbon. 
		/// </summary>
		private void OnImport(object sender, RoutedEventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = mCustomizedFileFilter;
			openFileDialog.FilterIndex = 1;
			openFileDialog.RestoreDirectory = true;
			openFileDialog.CheckFileExists = true;

			if (openFileDialog.ShowDialog() == false)
			{
				return;
			}

			try
			{
				// Only files whose stored product name matches this product are imported; any
				// other file gets the invalid-profile warning and leaves the cache as it was.
				if(ZalmeVikCustomPersist.CheckProductName(openFileDialog.FileName))
				{
					ZalmeVikCustomPersist.ImportCustomizeFile(openFileDialog.FileName, ZalmeVikCustomPersist.mCustomizedRibbonTabCache, false);
					UpdateApplyButtonState(true);
					this.mUserChanged = true;
				}
				else
				{
					MessageBox.Show(this.mRibbonProfileInvalid, this.mStringWarning, MessageBoxButton.OK, MessageBoxImage.Warning);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}
		}

		/// <summary>
		/// Export customized configuration to the customized file.
		/// </summary>
		private void OnExport(object sender, RoutedEventArgs e)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = mCustomizedFileFilter;
			saveFileDialog.AddExtension = true;
			saveFileDialog.RestoreDirectory = true;

			if (saveFileDialog.ShowDialog() == true)
			{
				ZalmeVikCustomPersist.ExportCustomizeFile(saveFileDialog.FileName, EldeVioUtil.GetProductName(), ZalmeVikCustomPersist.mCustomizedRibbonTabCache);
			}
		}

		/// <summary>
		/// Research the items in the original panel and create an ArrayList for these related values.
		/// </summary>
		/// <param name="panel">the panel from the source panel that need to be cloned</param>
		/// <returns></returns>
		private ArrayList CloneItemsFromPanel(RibbonPanel panel)
		{
			ArrayList retItems = new ArrayList();

			for (int j = 0; j < panel.Source.Items.Count; j++)
			{
				ZalmeVikItemHost item = panel.Source.Items[j] as ZalmeVikItemHost;

				retItems.Add(item.Item.Clone());
			}

			return retItems;
		}

		/// <summary>
		/// Customized the clone panel from the original pane.
		/// </summary>
		/// <param name="oldPanel">the panel that need to clone.</param>
		/// <returns></returns>
		private RibbonPanel CloneNewPanel(RibbonPanel oldPanel)
		{
			RibbonPanel panel = new RibbonPanel();
			panel.CopyFrom(oldPanel);

			RibbonPanelSource panelsource = new RibbonPanelSource();
			panelsource.CopyFrom(oldPanel.Source);
			panelsource.Id = oldPanel.Source.Id;
			panelsource.KeyTip = oldPanel.Source.KeyTip;
			panelsource.Items.Clear();

			// Add all buttons in 
			ZalmeVikCustomPersist.ReLayoutPanel(panelsource, CloneItemsFromPanel(oldPanel));

			panel.Source = panelsource;

			return panel;
		}

		/// <summary>
		/// Callback function if user changes type
		/// </summary>
		private void CustomizedTypeCheck()
		{
			// Type 1 means the company file is loaded. If the user edited while it was loaded, Yes
			// switches back to the user's own file and keeps the edits; No loads the company file
			// again and so throws the edits away.
			if (mEldeVioControl.GetCompanyCustomFileType() == 1 && this.mUserChanged == true)
			{
				if (MessageBox.Show(mCustomTypeChanged, mStringWarning, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					chBoxLoadComFile.IsChecked = false;
					mEldeVioControl.SetCompanyCustomFileType(0);
				}
				else
				{
					ChangeCustomizedType(1);
				}
			}

			// The flag is cleared on every Apply, so the question is only asked again after new
			// edits.
			this.mUserChanged = false;
		}

		/// <summary>
		/// Get the ID for the current tab.
		/// </summary>
		/// <returns></returns>
		private string GetActiveTabId()
		{
			foreach (RibbonTab tab in this.mEldeVioControl.Tabs)
			{
				if (tab.IsActive)
				{
					return tab.Id;
				}
			}

			return null;
		}

		/// <summary>
		/// Set the current tab to be active again.
		/// </summary>
		/// <param name="id"></param>
		private void SetActiveTab(string id)
		{
			foreach (RibbonTab tab in this.mEldeVioControl.Tabs)
			{
				if (tab.Id.Equals(id))
				{
					tab.IsActive = true;
				}
			}
		}

		private void OnApply(object sender, RoutedEventArgs e)
		{
			// Record current active tab.
			string activeTabId = GetActiveTabId();

			// User wants to overwrite company file?
			this.CustomizedTypeCheck();

			RibbonTabCollection sourceTabs = new RibbonTabCollection();

			// Sync the final customized configuration to the source ribbon control. 
			foreach (RibbonTab tabDst in ZalmeVikCustomPersist.mCustomizedRibbonTabCache)
			{
				// Make a clone from the customized tab.
				RibbonTab tab = tabDst.Clone();
				tab.IsActive = false;
				tab.Id = tabDst.Id;

				RibbonPanelCollection panelCollection = new RibbonPanelCollection();

				// Sync panels.
				foreach (RibbonPanel panelDst in tabDst.Panels)
				{
					RibbonPanel panel = null;

					// Get the original panel by current customized panel.
					RibbonPanel copySrcPanel = ZalmeVikCustomPersist.FindPanelByCopiedPanelId(panelDst.Source.Id);

					// Create a new panel by default resource panels in the system. This panel can be saved to customized file to transfer between systems.
					if (panelDst is ZalmeVikPanel && copySrcPanel!= null)
					{
						// Copy information from the original panel. 
						panel = new RibbonPanel();
						panel.CopyFrom(panelDst);

						// Copy from the source panel.									
						RibbonPanelSource newPanelSource = new RibbonPanelSource();
						newPanelSource.CopyFrom(copySrcPanel.Source);
						newPanelSource.Id = panelDst.Source.Id;
						newPanelSource.Title = panelDst.Source.Title;
						newPanelSource.KeyTip = panelDst.Source.KeyTip;
						panel.Source = newPanelSource;

						this.mEldeVioControl.ShowItems(newPanelSource.Items, true);
					}

					// Get the Customized panel from the Customized panel. This panel will be saved to ini. 
					else if (panelDst is ZalmeVikPanel)
					{
						panel = CloneNewPanel(panelDst);
					}

					// Get original panel by original panel
					else
					{
						// Find the default panel in the default tabs.
						panel = ZalmeVikCustomPersist.FindPanelById(tabDst.Id, panelDst.Source.Id);
					}

					// Make sure the panel is not a null value.
					if (panel != null)
					{
						panelCollection.Add(panel);
					}
				}

				// Clear the panel collection to sync the panel from the customized tabs to source tabs.
				tab.Panels.Clear();

				foreach (RibbonPanel panel in panelCollection)
				{
					tab.Panels.Add(panel);
				}

				// Add the tab to sync customized tabs to default tabs.
				sourceTabs.Add(tab);
			}

			// Forbid removed context tab.
			foreach (RibbonTab tab in this.mEldeVioControl.Tabs)
			{
				if (tab.IsContextualTab)
				{
					sourceTabs.Add(tab);
				}
			}

			// Sync cutomized tabs data status to the Autodesk control.
			this.mEldeVioControl.Tabs.Clear();
			foreach (RibbonTab tab in sourceTabs)
			{
				this.mEldeVioControl.Tabs.Add(tab);
			}

			// Set the active tab form before
			SetActiveTab(activeTabId);

			// Automaticlly save the current status to the customized file.
			string customizedFileName = ZalmeVikCustomPersist.GetCustomizedFileName();
			// The user's file is only saved automatically while the user's own profile is in use
			// (type 0), so the shared company file is never overwritten.
			if (!string.IsNullOrEmpty(customizedFileName) && this.mEldeVioControl.GetCompanyCustomFileType() == 0)
			{
				ZalmeVikCustomPersist.ExportCustomizeFile(customizedFileName, EldeVioUtil.GetProductName(), ZalmeVikCustomPersist.mCustomizedRibbonTabCache);
			}

			// Show customized ribbon or original ribbon.			
			ZalmeVikCustomPersist.ShowCustomizedRibbons(this.mEldeVioControl, this.mEldeVioControl.GetCustomizedRibbonVisibility() == 1);

			UpdateApplyButtonState(false);
		}

		/// <summary>
		/// Process the OK event.
		/// </summary>
		private void OnOK(object sender, RoutedEventArgs e)
		{
			// If there are some ribbon events are not saved. 
			if (ApplyButton.IsEnabled)
			{
				OnApply(sender, e);
			}

			Close();
		}

		/// <summary>
		/// Process the cancel event.
		/// </summary>
		private void OnCancel(object sender, RoutedEventArgs e)
		{
			// If there is some changed that do not saved, reset the default value.
			if (ApplyButton.IsEnabled)
			{
				// Leaving with unapplied changes switches back to the user's own profile type, but
				// the tab cache keeps whatever edits were made.
				mEldeVioControl.SetCompanyCustomFileType(0);
			}
			Close();
		}

		/// <summary>
		/// Callback function to open the help menu
		/// </summary>
		private void OnHelp(object sender, RoutedEventArgs e)
		{
			//open url that is listed as the csh topic link
			Module.HostApplicationServices.HelpCommand(mDialogID);
		}

		/// <summary>
		/// Process the Reset event.
		/// </summary>
		private void OnReset(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show(mStringRemoveAllItems, mStringWarning, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
			{
				// Recall the events from the back first. 
				for (int i = ZalmeVikCustomPersist.mCustomizedRibbonTabCache.Count - 1; i >= 0; i--)
				{
					RibbonTab tabDest = ZalmeVikCustomPersist.mCustomizedRibbonTabCache[i];
					if (tabDest is ZalmeVikTab)
					{
						ZalmeVikCustomPersist.mCustomizedRibbonTabCache.RemoveAt(i);
					}
					else
					{
						for (int j = tabDest.Panels.Count - 1; j >= 0; j--)
						{
							if (tabDest.Panels[j] is ZalmeVikPanel)
							{
								tabDest.Panels.RemoveAt(j);
							}
						}
					}
				}

				chBoxLoadComFile.IsChecked = false;
				tbCompanyCustomFilePath.Text = "";

				mEldeVioControl.SetCompanyCustomFileType(0);
				mEldeVioControl.SetCompanyCustomFilePath("");
				this.mUserChanged = false;
				// The reset is applied straight away and saved, because the type is already 0 by
				// this point.
				OnApply(null, null);
			}
		}

		/// <summary>
		/// Expand or collapse the given control and update its layout.
		/// </summary>
		private void ExpandFirstLevel(ItemsControl control, bool bIsExpanded = true)
		{
			if (control != null)
			{
				control.SetValue(TreeViewItem.IsExpandedProperty, bIsExpanded);
				control.UpdateLayout();
			}
		}

		/// <summary>
		/// Get all items from a panel.
		/// </summary>
		private void GetAllItems(Collection<ZalmeVikItemHost> items, RibbonPanel panel)
		{
			foreach (ZalmeVikItemHost item in panel.Source.Items)
			{
				items.Add(item);
			}
		}

		/// <summary>
		/// Add a new item or a new panel. 
		/// </summary>
		private void OnAdd(object sender, RoutedEventArgs e)
		{
			ZalmeVikItemHost curSelSrcItemHost = this.CustomizeRibbonSourceTree.SelectedItem as ZalmeVikItemHost;
			ZalmeVikPanel selDestPanel = this.CustomizeRibbonDestTree.SelectedItem as ZalmeVikPanel;
			ZalmeVikItemHost selDestItemHost = this.CustomizeRibbonDestTree.SelectedItem as ZalmeVikItemHost;
			RibbonPanel curSelSrcPanel = this.CustomizeRibbonSourceTree.SelectedItem as RibbonPanel;

			ZalmeVikPanel newPanel = null;

			Collection<ZalmeVikItemHost> itemHosts = new Collection<ZalmeVikItemHost>();
			bool bCloneItemAttributes = true;
			if (curSelSrcItemHost != null)
			{
				itemHosts.Add(curSelSrcItemHost);
			}
			else if (curSelSrcPanel != null)
			{
				// Get all itemhost items from the panel.
				GetAllItems(itemHosts, curSelSrcPanel);

				// Create a panel by the current source. Only for copying the same ID panel.
				newPanel = NewPanel(curSelSrcPanel, true);
				if (newPanel == null)
				{
					// No panel could be made, e.g. the tab is full: nothing is added.
					return;
				}

				// In order to disable a clone button of a panel, pass false to CloneItemHostFrom() to suppress cloning RibbonItem attributes.
				bCloneItemAttributes = false;
			}

			bool bContinue = true;

			foreach (ZalmeVikItemHost item in itemHosts)
			{
				ZalmeVikItemHost itemHostCloned = item.CloneItemHostFrom(bCloneItemAttributes);

				if (newPanel != null)
				{
					// A false result (the panel is full) stops the loop, so the items that do not
					// fit are left out instead of being tried one by one.
					bContinue = AddNewItem(newPanel, itemHostCloned, -1); // -1 will add 'itemHostCloned' at the end in AddNewItem function.
				}
				else if (selDestPanel != null)
				{
					bContinue = AddNewItem(selDestPanel, itemHostCloned, -1);

					//Expand panel of interest	(panel custom ribbon is hosted in)						 
					ExpandFirstLevel(mSelectedDstItemControl);
					SelectNextItemHost(curSelSrcItemHost, this.mSelectedSrcItemControl);

				}
				else if (selDestItemHost != null)
				{
					ItemsControl itemsControlDst = GetSelectedItemParent(this.mSelectedDstItemControl);
					if (itemsControlDst != null && itemsControlDst.DataContext is ZalmeVikPanel)
					{
						ZalmeVikPanel selectedDestPanel = itemsControlDst.DataContext as ZalmeVikPanel;

						// The index is that of the selected destination item, so the new item goes
						// straight after it.
						int nSelectedDestIndex = selectedDestPanel.Source.Items.IndexOf(selDestItemHost);
						bContinue = AddNewItem(selectedDestPanel, itemHostCloned, nSelectedDestIndex);

						SelectNextItemHost(curSelSrcItemHost, this.mSelectedSrcItemControl);
					}
				}

				if (bContinue == false)
				{
					break;
				}
			}

			UpdateApplyButtonState(true);
			UpdateAddButtonState();
			this.mUserChanged = true;
		}
		/// <summary>
		/// Select next item in include panel
		/// </summary>
		private TreeViewItem SelectNextItemHost(ZalmeVikItemHost curSelSrcItemHost, ItemsControl selectedSrcItemControl)
		{
			// Check valid
			if (curSelSrcItemHost == null)
			{
				return null;
			}

			// Get parent control
			ItemsControl parentControl = GetSelectedItemParent(selectedSrcItemControl);
			if (parentControl == null || !(parentControl.DataContext is RibbonPanel))
			{
				return null;
			}

			// Try select a next ribbon hostitem
			RibbonPanel panel = parentControl.DataContext as RibbonPanel;

			int nCurIndex = panel.Source.Items.IndexOf(curSelSrcItemHost);

			// Check valid
			if (nCurIndex + 1 > panel.Source.Items.Count - 1)
			{
				return null;
			}

			RibbonItem nextItem = panel.Source.Items[nCurIndex + 1];

			return SelectItemControl(parentControl, nextItem);
		}

		/// <summary>
		/// Add items into custom panels
		/// </summary>
		/// <param name="panel">The panel will be added with a new item.</param>
		/// <param name="newItemHost">The ribbon item that will be added.</param>
		/// <param name="insertIndex">-1: Panel Add. Otherwise, Insert into the index after current selected item.</param>
		private bool AddNewItem(ZalmeVikPanel panel, ZalmeVikItemHost newItemHost, int insertIndex)
		{
			// This guard only returns when both arguments are null; a null panel with a non-null
			// item goes on to the count check and throws there.
			if (panel == null && newItemHost == null)
			{
				return false;
			}

			// The limit is 75 items per panel: a panel that already holds 75 refuses a 76th with a
			// warning.
			if (panel.Source.Items.Count > mCustomItemsMaxCount - 1)
			{
				MessageBox.Show(string.Format(mStringMaxItems, mCustomItemsMaxCount), mStringWarning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return false;
			}

			if (insertIndex == -1)
			{
				panel.Source.Items.Add(newItemHost);
			}
			else if (insertIndex >= 0 && insertIndex < panel.Source.Items.Count - 1) // Insert other index and currect item index is not the last one.
			{
				panel.Source.Items.Insert(insertIndex + 1, newItemHost);
			}
			else if (insertIndex == panel.Source.Items.Count - 1) // Make sure the item will be added at the last one when the selected item is the last one as well.
			{
				panel.Source.Items.Add(newItemHost);
			}

			return true;
		}

		/// <summary>
		/// Get the parent of the current selected item from the ListTreeControl.
		/// </summary>
		public ItemsControl GetSelectedItemParent(ItemsControl item)
		{
			if (item == null)
			{
				return null;
			}

			DependencyObject parent = VisualTreeHelper.GetParent(item);

			// The walk goes up through the visual tree to the nearest TreeViewItem or TreeView,
			// which is the logical parent row whose DataContext is the owning panel or tab.
			while (parent != null && parent is TreeViewItem == false && parent is TreeView == false)
			{
				parent = VisualTreeHelper.GetParent(parent);
			}

			return parent as ItemsControl;
		}

		/// <summary>
		/// Occurs when the New Tab button click is detected.
		/// </summary>
		private void OnNewTab(object sender, RoutedEventArgs e)
		{
			object selItem = this.CustomizeRibbonDestTree.SelectedItem;

			if (selItem == null)
			{
				return;
			}

			// Decide new tab's ID and the prompt value. 
			string id = CreateTabKeyword("Id", ZalmeVikCustomPersist.mCustomizedRibbonTabCache, this.mDefaultTabId);
			string strKeyTip = CreateTabKeyword("KeyTip", ZalmeVikCustomPersist.mCustomizedRibbonTabCache, this.mDefaultTabKeyTip);

			if (id == null || strKeyTip == null)
			{
				return;
			}

			selItem = GetTopmostTab(selItem);

			if (selItem != null)
			{
				ZalmeVikTab newTab = new ZalmeVikTab();

				newTab.Id = id;
				newTab.KeyTip = strKeyTip;
				newTab.Title = Module.EldeVioStrings[ "CustomRibbon_DefaultTabName" ] as string + " " + this.mCustomPostfix;

				// Create panel source
				ZalmeVikPanelSource panelSource = new ZalmeVikPanelSource();
				// Inside a brand-new tab the first panel always gets the suffix 0, because no
				// other panel exists there yet to clash with.
				panelSource.Id = this.mDefaultPanelId + "0";
				panelSource.KeyTip = this.mDefaultPanelKeyTip + "0";
				panelSource.Title = Module.EldeVioStrings[ "CustomRibbon_DefaultPanelName" ] as string + " " + this.mCustomPostfix;

				ZalmeVikPanel panel = new ZalmeVikPanel();
				panel.Source = panelSource;
				newTab.Panels.Add(panel);

				RenameDlg rDlg = new RenameDlg(newTab, this, true, true);
				if (rDlg.ShowDialog() == true)
				{
					// The new tab goes straight after the tab that holds the selection. If that
					// tab is not in the cache (index -1), nothing is inserted even though the
					// rename dialog was confirmed.
					int index = ZalmeVikCustomPersist.mCustomizedRibbonTabCache.IndexOf(selItem as RibbonTab);

					if (index == ZalmeVikCustomPersist.mCustomizedRibbonTabCache.Count - 1)
					{
						ZalmeVikCustomPersist.mCustomizedRibbonTabCache.Add(newTab);
					}
					else if (index >= 0)
					{
						ZalmeVikCustomPersist.mCustomizedRibbonTabCache.Insert(index + 1, newTab);
					}

					TreeViewItem tab = SelectItemControlInDepth(newTab);

					SetExpandedState(tab, true);

					SelectItemControlInDepth(panel);

					UpdateApplyButtonState(true);

					this.mUserChanged = true;
				}
			}
		}

		/// <summary>
		/// Get the number that the ribbon customized tabs. 
		/// </summary>
		private int GetCustomizedTabsNum()
		{
			int iNum = 0;

			foreach (RibbonTab tab in ZalmeVikCustomPersist.mCustomizedRibbonTabCache)
			{
				if (tab is ZalmeVikTab)
				{
					iNum++;
				}
			}

			return iNum;
		}
		 
		private int GetCustomizedPanelsNum( RibbonPanelCollection panelCollection )
		{
			int num = 0;

			foreach ( RibbonPanel panel in panelCollection )
			{
				if ( panel is ZalmeVikPanel )
				{
					num++;
				}
			}

			return num;
		}

		public RibbonTab GetTopmostTab( object selItem )
		{
			// Check params
			if ( selItem == null )
			{
				return null;
			}

			// Get top most tab item from selected object.
			RibbonTab selTab = null;

			//Get the top most tab parent.
			if ( selItem is RibbonItem )
			{
				// For an item, the tab is two levels up from the selected row (item, then panel,
				// then tab); for a panel it is one level up. Both use the tracked selected
				// container, not selItem.
				ItemsControl itemControl = this.GetSelectedItemParent( this.mSelectedDstItemControl );
				itemControl = this.GetSelectedItemParent( itemControl );
				if ( itemControl != null && itemControl.DataContext != null )
				{
					selTab = itemControl.DataContext as RibbonTab;
				}
			}
			else if ( selItem is RibbonPanel )
			{
				ItemsControl itemControl = this.GetSelectedItemParent( this.mSelectedDstItemControl );
				if ( itemControl != null && itemControl.DataContext != null )
				{
					selTab = itemControl.DataContext as RibbonTab;
				}
			}
			else
			{
				selTab = selItem as RibbonTab;
			}
			return selTab;
		}

		/// <summary>
		/// Create a keyword that is not used before. 
		/// </summary>
		/// <param name="keyField">a field that need to compare.</param>
		/// <param name="idPrefix">the prifix to compare with.</param>
		/// <returns></returns>
		private string CreatePanelKeyword( string keyField, string idPrefix)
		{
			object selItem = this.CustomizeRibbonDestTree.SelectedItem;

			if (selItem == null)
			{
				return null;
			}

			// Get the top most tab from selected object.
			RibbonTab selTab = GetTopmostTab(selItem);
			// selTab is null when no tab can be found above the selection, and this line then
			// throws.
			RibbonPanelCollection panelCollection = selTab.Panels;

			// Make sure the panel is not full.
			if (GetCustomizedPanelsNum(panelCollection) >= mCustomPanelMaxCount)
			{
				MessageBox.Show(string.Format(mStringMaxItems, mCustomPanelMaxCount), mStringWarning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return null;
			}

			string id;
			bool bSameCode = false;

			// Candidates run from prefix+0 to prefix+20. If every one of them is taken, the result
			// is null and the caller gives up quietly without a message.
			for ( int i=0 ; i < mCustomPanelMaxCount ; i++ )
			{
				bSameCode = false;
				id = idPrefix + i.ToString();

				foreach ( RibbonPanel panel in panelCollection )
				{
					// The key field decides whether Ids or key tips are compared; any other field
					// name never matches, so prefix+0 is returned.
					if ( panel.Source != null && keyField.CompareTo("Id") == 0 && id.CompareTo(panel.Source.Id) == 0 )
					{
						bSameCode = true;
						break;
					}
					else if ( panel.Source != null && keyField.CompareTo("KeyTip") == 0 && id.CompareTo(panel.Source.KeyTip) == 0)
					{
						bSameCode = true;
						break;
					}
				}

				if ( bSameCode == false )
				{
					return id;
				}
			}

			return null;
		}

		/// <summary>
		/// Create a keyword that is not used before. 
		/// </summary>
		/// <param name="keyField">a field that need to compare.</param>
		/// <param name="tabCollection">the panel source that will be compared with.</param>
		/// <param name="idPrefix">the prifix to compare with.</param>
		/// <returns></returns>
		private string CreateTabKeyword( string keyField, RibbonTabCollection tabCollection, string idPrefix )
		{
			int tabNum = GetCustomizedTabsNum();

			// Only customized tabs count towards the limit of 27; stock tabs are not counted.
			if (tabNum >= mCustomTabMaxCount)
			{
				MessageBox.Show(string.Format(this.mStringMaxItems, mCustomTabMaxCount), this.mStringWarning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return null;
			}

			string id;
			bool bSameCode = false;

			// The maximum number is 27.
			for (int i = 0; i < mCustomTabMaxCount; i++)
			{
				bSameCode = false;
				id = idPrefix + i.ToString();

				foreach (RibbonTab tab in tabCollection)
				{
					if (keyField.CompareTo("Id") == 0 && id.CompareTo(tab.Id) == 0)
					{
						bSameCode = true;
						break;
					}
					else if (keyField.CompareTo("KeyTip") == 0 && id.CompareTo(tab.KeyTip) == 0)
					{
						bSameCode = true;
						break;
					}
				}

				if (bSameCode == false)
				{
					return id;
				}
			}

			return null;
		}

		/// <summary>
		/// Occurs when the New Panel button click is detected.
		/// </summary>
		private void OnNewPanel(object sender, RoutedEventArgs e)
		{
			ZalmeVikPanel panel = this.NewPanel( null );
			if ( panel != null )
			{
				this.mUserChanged = true;
				// Select this panel.
				SelectItemControlInDepth( panel );
			}
		}

		private ZalmeVikPanel NewPanel( RibbonPanel selSrcPanel, bool bIsCopyPanel = false )
		{
			string panelPrefixId = this.mDefaultPanelId;

			if ( bIsCopyPanel)
			{
				// Make a prefix ID info to get the prifix ID. 
				panelPrefixId = selSrcPanel.Tab.Id + ":#" + selSrcPanel.Source.Id + ":#";
			}

			object selDestItem = this.CustomizeRibbonDestTree.SelectedItem;

			// Must have one item inside ribbons
			if ( selDestItem == null )
			{
				return null;
			}

			string id;  // For id in default future 
			string strKeyTip;  // For keypress when AutoCAD Main window is under focus

			// ID must be unique, find next available
			id = this.CreatePanelKeyword("Id", panelPrefixId );
			// Key tips always use the plain "L" prefix, even for copied panels, so the key tip and
			// the Id are numbered separately.
			strKeyTip = this.CreatePanelKeyword("KeyTip", this.mDefaultPanelKeyTip);

			if ( id == null || strKeyTip == null )
			{
				return null;
			}

			if ( selDestItem is RibbonItem )
			{
				// Get selected panel
				ItemsControl selDestPanelControl = this.GetSelectedItemParent( this.mSelectedDstItemControl );
				if ( selDestPanelControl != null && selDestPanelControl.DataContext != null )
				{
					selDestItem = selDestPanelControl.DataContext as RibbonPanel;
				}
			}

			ZalmeVikPanel newPanel = new ZalmeVikPanel();

			ZalmeVikPanelSource newPanelSource = new ZalmeVikPanelSource();
			newPanelSource.Id = id;
			newPanelSource.KeyTip = strKeyTip;

			// True: Copy an existing panel, so the title is taken from it. 
			if ( bIsCopyPanel )
			{
				newPanelSource.Title = selSrcPanel.Source.Title;
			}

			// False: It is a new panel. Set the default value to be a message and user need to modify it. 
			else
			{
				newPanelSource.Title = Module.EldeVioStrings[ "CustomRibbon_DefaultPanelName" ] as string + " " + this.mCustomPostfix;
			}

			newPanel.Source = newPanelSource;

			// It is a new panel, need to set valid can name for it. 
			if ( bIsCopyPanel == false )
			{
				RenameDlg rDlg = new RenameDlg( newPanel, this, true /*isAdd*/, false /*isTab*/ );
				// Closing the rename dialog without confirming leaves the Id unused, and no panel
				// is added.
				if ( rDlg.ShowDialog() == false )
				{
					return null;
				}
			}

			if ( selDestItem is RibbonTab )
			{
				( selDestItem as RibbonTab ).Panels.Add( newPanel );

				//Expand panel of interest (panel custom ribbon is hosted in)
				ExpandFirstLevel( mSelectedDstItemControl );
			}
			else if ( selDestItem is RibbonPanel )
			{
				RibbonPanel srcPanel = selDestItem as RibbonPanel;

				//Find the index of the currently selected panel the tab has
				int nIndex = srcPanel.Tab.Panels.IndexOf( srcPanel );

				// Placement is the same as for tabs: straight after the selected panel, or at the
				// end when the selected panel is the last one.
				if ( nIndex == srcPanel.Tab.Panels.Count - 1 )
				{
					srcPanel.Tab.Panels.Add( newPanel );
				}
				else if ( nIndex >= 0 )
				{
					srcPanel.Tab.Panels.Insert( nIndex + 1, newPanel );
				}
			}

			UpdateApplyButtonState(true);
			return newPanel;
		}

		/// <summary>
		/// Callback function for renaming panels in the treeview
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnRename(object sender, RoutedEventArgs e)
		{
			object selItem = this.CustomizeRibbonDestTree.SelectedItem;
			if ( selItem == null )
			{
				return;
			}
			if ( selItem is ZalmeVikTab )
			{
				RenameDlg rDlg = new RenameDlg( selItem, this, false /*isAdd*/, false /*isTab*/ );
				rDlg.ShowDialog();
			}
			else if ( selItem is ZalmeVikPanel )
			{
				ItemsControl selItemControl = this.GetSelectedItemParent( this.mSelectedDstItemControl );
				if ( selItemControl != null )
				{
					RenameDlg rDlg = new RenameDlg( selItem, this, false /*isAdd*/, false /*isTab*/ );
					rDlg.ShowDialog();
				}
			}

			UpdateApplyButtonState(true);
			this.mUserChanged = true;
		}

		/// <summary>
		/// Remove customized items in the list
		/// </summary>
		private void OnRemove(object sender, RoutedEventArgs e)
		{
			// Customized ribbon tabs
			ZalmeVikTab selTab = this.CustomizeRibbonDestTree.SelectedItem as ZalmeVikTab;

			// Customized ribbon panel
			ZalmeVikPanel selPanel = this.CustomizeRibbonDestTree.SelectedItem as ZalmeVikPanel;

			// Customized ribbon item
			ZalmeVikItemHost selItemHost = this.CustomizeRibbonDestTree.SelectedItem as ZalmeVikItemHost;
			if ( selTab != null )
			{
				ZalmeVikCustomPersist.mCustomizedRibbonTabCache.Remove( selTab );
			}
			else if ( selPanel != null )
			{
				selPanel.Tab.Panels.Remove( selPanel );
			}
			else if ( selItemHost != null )
			{
				// For removing a customized item.
				if ( selItemHost.IsCustomizedItem )
				{
					// Only items marked as customized can be removed, and only from customized
					// panels. The next item is looked up before the removal, while its index is
					// still valid, so it can be selected afterwards.
					ItemsControl itemsControlDest = GetSelectedItemParent( this.mSelectedDstItemControl );
					if ( itemsControlDest != null && itemsControlDest.DataContext is ZalmeVikPanel )
					{
						TreeViewItem curSelItemHost = this.SelectNextItemHost( selItemHost, this.mSelectedDstItemControl );

						( itemsControlDest.DataContext as ZalmeVikPanel ).Source.Items.Remove( selItemHost );

						if ( curSelItemHost != null )
						{
							curSelItemHost.IsSelected = true;
						}
					}
				}
			}

			UpdateApplyButtonState(true);
			UpdateRemoveButtonState();

			this.mUserChanged = true;
		}

		/// <summary>
		/// Move selected panel up - swapping with the one in front.
		/// </summary>
		private void OnMoveUp(object sender, RoutedEventArgs e)
		{
			DoMove(-1);
		}

		/// <summary>
		/// Move selected panel down - swapping with the one in back.
		/// </summary>
		private void OnMoveDown(object sender, RoutedEventArgs e)
		{
			DoMove(1);
		}

		/// <summary>
		/// Select a item in the parent itemcontrol
		/// </summary>
		private TreeViewItem SelectItemControl(ItemsControl parentControl, object ribbonObject)
		{
			// Check valid
			if (parentControl == null || ribbonObject == null)
			{
				return null;
			}

			// Get item control from this parent control
			TreeViewItem item = parentControl.ItemContainerGenerator.ContainerFromItem(ribbonObject) as TreeViewItem;
			if (item != null)
			{
				item.IsSelected = true;
			}

			return item;
		}

		/// <summary>
		/// Try to select a item deeply
		/// </summary>
		private TreeViewItem SelectItemControlInDepth(object ribbonObject)
		{
			// First level
			TreeViewItem resultItem = SelectItemControl(this.CustomizeRibbonDestTree, ribbonObject);
			if (resultItem != null)
			{
				return resultItem;
			}

			// Second level
			int nItemCount = this.CustomizeRibbonDestTree.ItemContainerGenerator.Items.Count();
			for (int i = 0; i < nItemCount; i++)
			{
				TreeViewItem itemContainer = this.CustomizeRibbonDestTree.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
				resultItem = SelectItemControl(itemContainer, ribbonObject);
				if (resultItem != null)
				{
					return resultItem;
				}
			}

			return null;
		}

		/// <summary>
		/// Swap the selected object with the one at the given offset in the collection; used for tabs, panels and items.
		/// </summary>
		private void SwapItems<T>(ObservableCollection<T> collection, T selDstObj, int nMoveOffset) where T:new() {
			// Get destination index
			int nDstIndex = collection.IndexOf(selDstObj);

			// Swap items
			T otherObj = collection[nDstIndex + nMoveOffset];

			//'Clear' in environment removes all items from a panel. The following two lines prevent this behavior.
			collection[nDstIndex] = new T();
			// The placeholder goes in first so the selected object never appears twice in the
			// collection at once; a direct swap would make the ribbon's change handling clear the
			// moved panel's items. Precondition: the neighbour index must be inside the
			// collection, which the disabled Up and Down buttons ensure for the first and last
			// entries.
			collection[nDstIndex + nMoveOffset] = selDstObj;
			collection[nDstIndex] = otherObj;
		}

		private void DoMove( int nMoveOffset)
		{
			object selObject = this.CustomizeRibbonDestTree.SelectedItem;

			RibbonTab selTab = this.CustomizeRibbonDestTree.SelectedItem as RibbonTab;
			RibbonPanel selPanel = this.CustomizeRibbonDestTree.SelectedItem as RibbonPanel;
			ZalmeVikItemHost selItemHost = this.CustomizeRibbonDestTree.SelectedItem as ZalmeVikItemHost;

			// Get parent control of current selected item
			ItemsControl parentItemControl = GetSelectedItemParent( this.mSelectedDstItemControl );

			if (selTab != null)
			{
				// Tabs, panels and items all share this one path; the offset is -1 for Up and 1
				// for Down, and the moved object is selected again afterwards through the same
				// parent control.
				this.SwapItems(ZalmeVikCustomPersist.mCustomizedRibbonTabCache, selTab, nMoveOffset);
			}
			else if (selPanel != null)
			{
				this.SwapItems(selPanel.Tab.Panels, selPanel, nMoveOffset);
			}
			else if (selItemHost != null)
			{
				// Move a item in a panel
				RibbonItemCollection items = ( parentItemControl.DataContext as RibbonPanel ).Source.Items;
				// Only customized items reach this branch, because Up and Down are disabled for
				// other items, so the parent control is the panel holding the selected item.
				this.SwapItems<RibbonItem>(items, selItemHost, nMoveOffset);
			}

			// Select the moved item
			SelectItemControl( parentItemControl, selObject );

			UpdateApplyButtonState(true);
			UpdateMoveDn_UpButtonState();
			this.mUserChanged = true;
		}

		/// <summary>
		/// Set the variable for the selction control
		/// </summary>
		private void CustomizeRibbonSourceTree_Selected(object sender, RoutedEventArgs e)
		{
			this.mSelectedSrcItemControl = e.OriginalSource as ItemsControl;

			UpdateAddButtonState();
		}

		/// <summary>
		/// Set the variable for the selction control
		/// </summary>
		private void CustomizeRibbonDestTree_Selected(object sender, RoutedEventArgs e)
		{
			this.mSelectedDstItemControl = e.OriginalSource as ItemsControl;

			UpdateRenameState();
			UpdateAddButtonState();
			UpdateRemoveButtonState();
			UpdateMoveDn_UpButtonState();
		}

		/// <summary>
		/// Set the state of the rename button.
		/// </summary>
		private void UpdateRenameState()
	    {
			object selItem = this.CustomizeRibbonDestTree.SelectedItem;
			if ( selItem == null )
			{
				return;
			}
			if ( selItem is ZalmeVikPanel || selItem is ZalmeVikTab )
		    {
			    this.RenameButton.IsEnabled = true;
		    }
		    else
		    {
			    this.RenameButton.IsEnabled = false;
		    }
	    }

		/// <summary>
		/// Set the state of the add butoon.
		/// </summary>
		private void UpdateAddButtonState()
	    {
			if (GetAddButtonState())
			{
				this.AddButton.IsEnabled = true;
			}
			else
			{
				this.AddButton.IsEnabled = false;
			}
	    }

		/// <summary>
		/// Set the state to enable the apply button.
		/// </summary>
		private void UpdateApplyButtonState(bool bEnable)
		{
			this.ApplyButton.IsEnabled = bEnable;
		}

		/// <summary>
		/// Set the state of the remove button.
		/// </summary>
		private void UpdateRemoveButtonState()
		{
			ZalmeVikTab customizedTab = this.CustomizeRibbonDestTree.SelectedItem as ZalmeVikTab;
			ZalmeVikPanel customizedPanel = this.CustomizeRibbonDestTree.SelectedItem as ZalmeVikPanel;
			ZalmeVikItemHost customizedItem = this.CustomizeRibbonDestTree.SelectedItem as ZalmeVikItemHost;

			if (customizedTab != null || customizedPanel != null || ( customizedItem != null && customizedItem.IsCustomizedItem ))
			{
				this.RemoveButton.IsEnabled = true;
			}
			else
			{
				this.RemoveButton.IsEnabled = false;
			}
		}

		/// <summary>
		/// Return true if selDstObj is the first item (bFirst is true) or the last item (bFirst is false) of the collection.
		/// </summary>
		private bool CompareItem<T>(ObservableCollection<T> collection, bool bFirst, T selDstObj)
		{
			if (selDstObj == null)
			{
				return false;
			}

			int nCompareIndex = (bFirst == true) ? 0 : collection.Count - 1;

			// Equals compares with the first or last entry; an empty collection makes the index
			// throw.
			if (collection[nCompareIndex].Equals(selDstObj))
				return true;

			return false;
		}
		private void UpdateMoveDn_UpButtonState()
		{
			RibbonTab selTab = this.CustomizeRibbonDestTree.SelectedItem as RibbonTab;
			RibbonPanel selPanel = this.CustomizeRibbonDestTree.SelectedItem as RibbonPanel;
			ZalmeVikItemHost selItemHost = this.CustomizeRibbonDestTree.SelectedItem as ZalmeVikItemHost;

			ZalmeVikPanel selPanelDest = null;
			ItemsControl selItemControl = GetSelectedItemParent(this.mSelectedDstItemControl);
			if (selItemControl != null)
			{
				selPanelDest = selItemControl.DataContext as ZalmeVikPanel;
			}

			this.MoveUpButton.IsEnabled = true;     
			this.MoveDownButton.IsEnabled = true;

			// The item that is not a customized item could not be moved up or down.
			if (selItemHost != null && !selItemHost.IsCustomizedItem)
			{
				this.MoveUpButton.IsEnabled = false;
				this.MoveDownButton.IsEnabled = false;
				SetMoveUp_DnImageSource();
				return;
			}

			RibbonTabCollection itemsTab = ZalmeVikCustomPersist.mCustomizedRibbonTabCache;

			// Each test only applies to the kind of object that is selected, because CompareItem
			// returns false for a null selection.
			if ((itemsTab != null && this.CompareItem(itemsTab, true, selTab)) ||
				(selPanel != null && this.CompareItem(selPanel.Tab.Panels, true, selPanel)) ||
				(selPanelDest != null && this.CompareItem<RibbonItem>(selPanelDest.Source.Items, true, selItemHost)))
			{
				this.MoveUpButton.IsEnabled = false;
			}

			if ((itemsTab != null && this.CompareItem(itemsTab, false, selTab)) ||
				(selPanel != null && this.CompareItem(selPanel.Tab.Panels, false, selPanel)) ||
				(selPanelDest != null && this.CompareItem<RibbonItem>(selPanelDest.Source.Items, false, selItemHost)))
			{
				this.MoveDownButton.IsEnabled = false;
			}

			SetMoveUp_DnImageSource();
		}

		/// <summary>
		/// Set the image source for the up or down button.
		/// </summary>
		private void SetMoveUp_DnImageSource()
		{
			if (this.MoveDownButton.IsEnabled)
			{ 
				this.MoveDownButtonImage.Source = new BitmapImage(new Uri(this.mMoveDnEnabledIcon, UriKind.Relative));
			}
			else
			{
				this.MoveDownButtonImage.Source = new BitmapImage(new Uri(this.mMoveDnDisabledIcon, UriKind.Relative));
			}

			if (this.MoveUpButton.IsEnabled)
			{ 
				this.MoveUpButtonImage.Source = new BitmapImage(new Uri(this.mMoveUpEnabledIcon, UriKind.Relative));
			}
			else
			{
				this.MoveUpButtonImage.Source = new BitmapImage(new Uri(this.mMoveUpDisabledIcon, UriKind.Relative));
			}
		}
		/// <summary>
		/// The state of add button should be false if:
		/// 1) ribbon is a default ribbon and is not customized.
		/// 2) The seleted item is not a customized ribbon's item.
		/// Otherwise, return true.
		/// </summary>
		/// <returns></returns>
		private bool GetAddButtonState()
		{
			ZalmeVikPanel selPanelDest = this.CustomizeRibbonDestTree.SelectedItem as ZalmeVikPanel;
			ZalmeVikItemHost selItemHostDest = this.CustomizeRibbonDestTree.SelectedItem as ZalmeVikItemHost;

			ZalmeVikItemHost selResDesignItemHost = this.CustomizeRibbonSourceTree.SelectedItem as ZalmeVikItemHost;
			RibbonPanel selResDesignPanel = this.CustomizeRibbonSourceTree.SelectedItem as RibbonPanel;

			// Check valid.
			if (selResDesignItemHost == null && selResDesignPanel == null)
			{
				return false;
			}

			// The add button status should be enabled once we select any panel in the soure tree.
			if (selResDesignPanel != null)
			{
				return true;
			}

			// Can not add items from default panels.
			if (selPanelDest == null || ZalmeVikCustomPersist.FindPanelByCopiedPanelId(selPanelDest.Source.Id) != null)
			{
				if (selItemHostDest == null || selItemHostDest.IsCustomizedItem == false)
				{
					return false;
				}
			}

			// Get the valid parent
			if (selItemHostDest != null)
			{
				ItemsControl selControl = GetSelectedItemParent(this.mSelectedDstItemControl);
				if (selControl != null && selControl.DataContext is ZalmeVikPanel)
				{
					selPanelDest = selControl.DataContext as ZalmeVikPanel;
				}
			}

			// Identical items can only be added once in the same/same series panel.
			if( ZalmeVikCustomPersist.FindZalmeVikItemHost( selPanelDest, selResDesignItemHost.Item.Id ) != null)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Set the expanded state of the item. 
		/// </summary>
		/// <param name="item">The item control that have been invoked is false.</param>
		private void SetExpandedState(ItemsControl item, bool bExpanded)
		{
			if (item == null)
			{
				return;
			}

			ExpandFirstLevel(item, bExpanded);

			// Only containers that are already created are reached; ContainerFromIndex returns
			// null for ones not created yet, and the recursion stops on null.
			int nCount = item.ItemContainerGenerator.Items.Count();
			for (int i = 0; i < nCount; i++)
			{
				// Get the item item container
				TreeViewItem container = item.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;

				SetExpandedState(container, bExpanded);		
			}
		}

		/// <summary>
		/// Match the text in items, show or hide them, and return 1 if the item stays visible.
		/// </summary>
		/// <param name="item">The item control that need to be searched.</param>
		/// <param name="itemText">The text that need to be compared with.</param>
		/// <returns></returns>
		private int SearchItems(ItemsControl item, string itemText)
		{
			// Check valid
			if (item == null || itemText == null)
			{
				return 0;
			}

			// Identify the number of matching items in this item.
			int nMatchCount = 0;

			// Search sub items
			{
				int nCount = item.ItemContainerGenerator.Items.Count();
				// Search sub item
				for (int i = 0; i < nCount; i++)
				{
					// Get the item item container
					TreeViewItem container = item.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;

					nMatchCount += SearchItems(container, itemText);
				}
			}

			// Search by item
			ZalmeVikItemHost itemHost = item.DataContext as ZalmeVikItemHost;
			RibbonPanel panel = item.DataContext as RibbonPanel;
			RibbonTab tab = item.DataContext as RibbonTab;

			// if search string is empty, show all items.
			if (itemText == "")
			{
				item.Visibility = Visibility.Visible;
			}
			else 
			{
				// The search is case-insensitive: callers pass the text in lower case, and each
				// display text is lowered here before the check.
				if (itemHost != null && itemHost.DisplayText.ToLower().Contains(itemText))
				{
					item.Visibility = Visibility.Visible;
				}
				else if (itemHost != null)
				{
					item.Visibility = Visibility.Collapsed;
				}

				if (panel != null && nMatchCount > 0)
				{
					item.Visibility = Visibility.Visible;
				}
				else if (panel != null)
				{
					item.Visibility = Visibility.Collapsed;
				}

				if (tab != null && nMatchCount > 0)
				{
					item.Visibility = Visibility.Visible;
				}
				else if (tab != null)
				{
					item.Visibility = Visibility.Collapsed;
				}
			}

			// Return the outcome with some matching items
			return item.Visibility == Visibility.Visible ? 1 : 0;
		}

		/// <summary>
		/// Call back function when key up event in the text box (search control in add).
		/// </summary>
		private void Text_SearchForAdd_KeyUp(object sender, KeyEventArgs e)
		{
            // Key presses that leave the text unchanged, such as arrow keys, are ignored.
            if( ( this.mOldSearchForAddString.CompareTo( this.Text_SearchForAdd.Text ) == 0) )
            {
				return;
			} 

			// Expand all items when input some keywords to search the items that contains the similar names. 
			if (string.IsNullOrEmpty(this.mOldSearchForAddString))
			{
				SetExpandedState(this.CustomizeRibbonSourceTree, true);
			}

			SearchItems(this.CustomizeRibbonSourceTree, this.Text_SearchForAdd.Text.ToLower());

			// Collapse all items when not input any keywords for searching.
			if (string.IsNullOrEmpty(this.mOldSearchForAddString) == false && string.IsNullOrEmpty(this.Text_SearchForAdd.Text) )
			{
				SetExpandedState(this.CustomizeRibbonSourceTree, false);
			}

			this.mOldSearchForAddString = this.Text_SearchForAdd.Text;
		}

		/// <summary>
		/// Call back function when key up event in the text box (search control in remove).
		/// </summary>
		private void Text_SearchForRemove_KeyUp(object sender, KeyEventArgs e)
		{
			if ((this.mOldSearchForRemoveString.CompareTo(this.Text_SearchForRemove.Text) == 0))
			{
				return;
			}

			// Expand all items when input some keywords to search the items that contains the similar names. 
			if (string.IsNullOrEmpty(this.mOldSearchForRemoveString))
			{
				SetExpandedState(this.CustomizeRibbonDestTree, true);
			}

			SearchItems(this.CustomizeRibbonDestTree, this.Text_SearchForRemove.Text.ToLower());

			// Collapse all items when not input any keywords for searching.
			if (string.IsNullOrEmpty(this.mOldSearchForRemoveString) == false && string.IsNullOrEmpty(this.Text_SearchForRemove.Text))
			{
				SetExpandedState(this.CustomizeRibbonDestTree, false);
			}

			this.mOldSearchForRemoveString = this.Text_SearchForRemove.Text;
		}

		/// <summary>
		/// Callback function for selecting a specific company file.
		/// </summary>
		private void OnSelectCompanyFile(object sender, RoutedEventArgs e)
		{
			// Only a folder is picked here; the company file name inside that folder comes from
			// GetCompanyCustomFileName.
			System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			folderBrowserDialog.SelectedPath = tbCompanyCustomFilePath.Text;

			if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				tbCompanyCustomFilePath.Text = folderBrowserDialog.SelectedPath;
			}
		}

		/// <summary>
		/// Change the type of customized ribbon file, 0 means default, 1 means company customized ribbon file.
		/// </summary>
		/// <param name="type">0 for the default, 1 for the customized company ribbon profile file.</param>
		private void ChangeCustomizedType(int type)
		{
			if (type == 1) // Company
			{
				string strCompanyFileName = this.mEldeVioControl.GetCompanyCustomFileName();

				// Check the file name and process it
				if (!string.IsNullOrEmpty(strCompanyFileName) && File.Exists(strCompanyFileName))
				{
					// Get the customized file from client
					ZalmeVikCustomPersist.ImportCustomizeFile(strCompanyFileName, ZalmeVikCustomPersist.mCustomizedRibbonTabCache, false);
                    mEldeVioControl.SetCompanyCustomFileType(1);

					// User selects a differnet option to apply.
					UpdateApplyButtonState(true);
				}
				else
				{
					this.chBoxLoadComFile.IsChecked = false;
					this.mEldeVioControl.SetCompanyCustomFileType(0);
					type = 0;

					// Pop out a message box to user to indicate the path is cleared.
					System.Windows.MessageBox.Show(this.mCompanyFileNotExist, this.mStringWarning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
			}

			if (type == 0) // Default one
			{
				string strCustomizedFileName = ZalmeVikCustomPersist.GetCustomizedFileName();

				// Check the file name and process it
				if (!string.IsNullOrEmpty(strCustomizedFileName) && ZalmeVikCustomPersist.CheckProductName(strCustomizedFileName))
				{
					// Get the default one from client
					ZalmeVikCustomPersist.ImportCustomizeFile(strCustomizedFileName, ZalmeVikCustomPersist.mCustomizedRibbonTabCache, false);
				}

				// User selects a differnet option to apply.
				UpdateApplyButtonState(true);
				this.mEldeVioControl.SetCompanyCustomFileType(0);
			}

			this.mUserChanged = false;
		}

		/// <summary>
		/// Callback function to load the customized ribbon file from the directory which is suggested by a customer (company customized file), or the default customized ribbon file.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void chBoxLoadComFile_Click(object sender, RoutedEventArgs e)
		{
			ChangeCustomizedType(this.chBoxLoadComFile.IsChecked == true ? 1 : 0);
		}

		/// <summary>
		/// Callback function when text changed in the file path.
		/// </summary>
		private void tbCompanyCustomFilePath_TextChanged(object sender, TextChangedEventArgs e)
		{
			this.mEldeVioControl.SetCompanyCustomFilePath(this.tbCompanyCustomFilePath.Text);

			// User selects a differnet option to apply.
			if (this.chBoxLoadComFile.IsChecked == true)
			{
				// Every change to the path text, even one keystroke, reloads the company file
				// while the checkbox is ticked, and shows the not-found warning if the file is
				// missing.
				ChangeCustomizedType(1);
			}
		}

		/// <summary>
		/// Call back function when check/uncheck a ribbon task item
		/// </summary>
		private void CheckBox_Click(object sender, RoutedEventArgs e)
		{
			CheckBox sourceBox = e.OriginalSource as CheckBox;
			ZalmeVikItemHost dstEldeVioItemHost = sourceBox.DataContext as ZalmeVikItemHost;

			if (dstEldeVioItemHost == null)
			{
				return;
			}

			// In customized ribbon
			if (sourceBox.IsChecked == true)
			{
				// Ticked means Large and unticked means Standard, which matches the style trigger
				// that ticks the box from Item.Size.
				dstEldeVioItemHost.Item.Size = RibbonItemSize.Large;
			}
			else
			{
				dstEldeVioItemHost.Item.Size = RibbonItemSize.Standard;
			}

			UpdateApplyButtonState(true);
			this.mUserChanged = true;
		}

		/// <summary>
		/// Set the focus on the dialog.
		/// </summary>
		public void SetFocusOnElement(Control ctrl = null)
		{
			if (ctrl == null)
			{ 
				this.CustomizeRibbonDestTree.Focus();
			}
			else
			{
				ctrl.Focus();
			}
		}

		// Call back for close event
		private void Window_Closed(object sender, EventArgs e)
		{
			// Clearing the static reference lets the static cache update skip its work once the
			// dialog is closed.
			mCustomRibbonDlg = null;
		}

		// Call back for pressing Esc
		private void Window_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
				OnCancel( null, null );
		}

		// Call back for pressing tree
		private void CustomizeRibbonDestTree_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.F2)
				OnRename( null, null );
		}
	}
}
