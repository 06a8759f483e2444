/*
 * Builds and maintains the host's application menu: on each opening it picks custom or default
 * menu content, fills the recent-project and open-worksheet lists, registers a matching searcher
 * and restores saved menu state once; on closing it writes that state back. Custom content is read
 * from a resource file, first as compiled BAML and then as loose XAML. Recent entries come from
 * the host's recent-projects list; unreachable servers, missing files and empty names are pruned
 * from that list as they are met. Pin flags and worksheet icons are kept in static dictionaries
 * that outlive the document items, which are rebuilt on every opening.
 */
using System.Drawing;
using System;
using System.Net.NetworkInformation;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Xml;

using Autodesk.Internal.Windows;
using Autodesk.Windows;

namespace ZalmeVik
{
	public static class MenuServices
	{
		/// <summary>
		/// Pin state per recent-project path, case-insensitive, so paths that differ only in case
		/// share one flag; it survives the rebuilding of items on each menu opening.
		/// </summary>
		private static Dictionary<string, bool> mPinProperties = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

		// Properties
		//--------------------------------------------------------------------------
		public static bool IsSearchEnabled
		{
			get
			{
				return mbIsSearchEnabled;
			}
			set
			{
				mbIsSearchEnabled = value;
			}
		}
		//--------------------------------------------------------------------------
		public static bool IsShowSurvey
		{
			get
			{
				return mbShowSurvey;
			}
			set
			{
				mbShowSurvey = value;
			}
		}
		//--------------------------------------------------------------------------
		public static bool ShowDefaultMenuContent
		{
			get
			{
				return mbShowDefaultMenuContent;
			}
			set
			{
				mbShowDefaultMenuContent = value;
			}
		}
		//--------------------------------------------------------------------------
		public static bool UseCustomSearchTemplate
		{
			get
			{
				return mbUseCustomSearchTemplate;
			}
			set
			{
				mbUseCustomSearchTemplate = value;
			}
		}
		//--------------------------------------------------------------------------
		static public void ClearOpenDocumentIcons()
		{
			// Emptying the cache makes the next opening ask the host for every worksheet icon
			// again.
			mFileImages.Clear();
		}
		//--------------------------------------------------------------------------
		static public string[] ActivateSheetCommandIds
		{
			get { return mActivateSheetCommandIds; }
		}
		//--------------------------------------------------------------------------
		static public string[] PartPairCommandIds
		{
			get { return mPartPairCommandIds; }
		}
		//--------------------------------------------------------------------------
		static internal void Initialize()
		{
			// Must run before the menu is first opened; calling it twice would attach each handler
			// twice.
			ComponentManager.ApplicationMenu.Opening += new EventHandler<EventArgs>(ApplicationMenu_Opening);
			ComponentManager.ApplicationMenu.Closing += new EventHandler<EventArgs>(ApplicationMenu_Closing);
		}
		//--------------------------------------------------------------------------
		static private void ApplicationMenu_Closing(object sender, EventArgs e)
		{
			SaveState();
		}
		//--------------------------------------------------------------------------
		static private void ApplicationMenu_Opening(object sender, EventArgs e)
		{
			InitializeMenu();

			// Command availability is evaluated after InitializeMenu has swapped in the content,
			// so it applies to the items actually shown.
			RibbonItemCollection items = ComponentManager.ApplicationMenu.MenuContent.Items;
			(ComponentManager.CommandHandler as GlobalCommandHandler).CanExecuteAppMenuSplitItems(items);
		}
		//--------------------------------------------------------------------------
		static internal void LoadState()
		{
			// Loading happens at most once; the flag is set even when reading fails, so a broken
			// state node is not retried on every opening.
			if (mbMenuStateLoaded)
				return;
			try
			{
				XmlNode node = AirSynManager.UIState.GetMenuState(false);
				if (node != null)
					ComponentManager.ApplicationMenu.LoadState(node.InnerXml);
			}
			catch (System.Exception)
			{
			}
			mbMenuStateLoaded = true;
		}
		//--------------------------------------------------------------------------
		static internal void SaveState()
		{
			// Skipping until state has been loaded keeps the menu's current state from overwriting
			// the stored state before it was ever applied; an empty save also leaves the stored
			// node untouched.
			if (!mbMenuStateLoaded)
				return;
			string strState = ComponentManager.ApplicationMenu.SaveState();
			if (string.IsNullOrEmpty(strState))
				return;
			XmlNode node = AirSynManager.UIState.GetMenuState(true);
			if (node != null)
				node.InnerXml = strState;
		}
		//--------------------------------------------------------------------------
		static private void InitializeMenu()
		{
			// The host's own content is captured on the first opening, before any replacement, so
			// it can be restored later.
			ApplicationMenu appMenu = ComponentManager.ApplicationMenu;
			if (mDefaultMenuContent == null)
				mDefaultMenuContent = appMenu.MenuContent;
			// Custom content is loaded only once; if loading fails the default flag is set, so
			// later openings show the default content and never retry. On later openings the
			// already loaded content only has its document lists refreshed, because the first load
			// already filled them inside LoadMenuContent.
			if (mMenuContent == null && !mbShowDefaultMenuContent)
			{
				mMenuContent = LoadMenuContent(Module.HostApplicationMenuFilename);
				if (mMenuContent == null)
					mbShowDefaultMenuContent = true;
			}
			else if (mMenuContent != null)
				FillDocuments(mMenuContent, 10);

			appMenu.MenuContent = mbShowDefaultMenuContent ? mDefaultMenuContent : mMenuContent;
			appMenu.OptionsButton.Text = (string)Module.EldeVioStrings["ApplicationMenuOptionsButtonText"];
			// The localized exit text is a format string whose {0} receives the host's short name.
			appMenu.ExitButton.Text = string.Format((string)Module.EldeVioStrings["ApplicationMenuExitButtonText"], Module.HostApplicationNameShort);

			appMenu.IsSearchEnabled = mbIsSearchEnabled;

			// we register different searchers depending on whether or not we are using
			// the default menu content or our custom one
			if (mbShowDefaultMenuContent)
			{
				// Only the searcher for the visible content stays registered: it is created
				// lazily, added if absent, and the other searcher is removed so results never come
				// from hidden content.
				if (mDefaultMenuSearcher == null ||
					appMenu.SearchableContents.IndexOf(mDefaultMenuSearcher) < 0)
				{
					if (mDefaultMenuSearcher == null)
						mDefaultMenuSearcher = new MenuSearcher(mDefaultMenuContent);
					appMenu.SearchableContents.Add(mDefaultMenuSearcher);
				}
				if (mMenuSearcher != null)
					appMenu.SearchableContents.Remove(mMenuSearcher);
			}
			else
			{
				if (mMenuSearcher == null ||
					appMenu.SearchableContents.IndexOf(mMenuSearcher) < 0)
				{
					if (mMenuSearcher == null)
						mMenuSearcher = new MenuSearcher(mMenuContent);
					appMenu.SearchableContents.Add(mMenuSearcher);
				}
				if (mDefaultMenuSearcher != null)
					appMenu.SearchableContents.Remove(mDefaultMenuSearcher);
			}

			if (UseCustomSearchTemplate)
			{
				// The `as` cast yields null if the resource is missing or not a DataTemplate,
				// which gives the same result as the default branch.
				appMenu.SearchResultItemTemplate = AirSynManager.Resources["AirSynSearchResultItemTemplate"] as System.Windows.DataTemplate;
			}
			else
			{
				appMenu.SearchResultItemTemplate = null;
			}

			// Called after the content is assigned so the stored state is applied to the menu
			// actually shown.
			if (!mbMenuStateLoaded)
				LoadState();
		}
		//--------------------------------------------------------------------------
		/// <summary>
		/// Find the MenuContent of an application menu in the resource file
		/// pointed by sFileName
		/// </summary>
		static private MenuContent LoadMenuContent(string sFile)
		{
			object objRoot = null;
			try
			{
				//Try to read as blend generated baml
				try
				{
					// The file name is resolved as a pack resource; any failure here, including a
					// missing resource, leaves objRoot null and falls through to the loose-file
					// parse.
					System.Windows.Baml2006.Baml2006Reader bamlReader = new System.Windows.Baml2006.Baml2006Reader(System.Windows.Application.GetResourceStream(new Uri(sFile, UriKind.RelativeOrAbsolute)).Stream);
					System.Xaml.XamlObjectWriter writer = new System.Xaml.XamlObjectWriter(bamlReader.SchemaContext);
					while (bamlReader.Read())
					{
						try
						{
							// Individual node failures are swallowed so the rest of the graph is
							// still built, which means the result can be a partially populated
							// object.
							writer.WriteNode(bamlReader);
						}
						catch (Exception)
						{
							//Ignore exceptions in writer, this happens with some xaml xml nodes
						}
					}
					bamlReader.Close();
					writer.Close();
					objRoot = writer.Result;
				}
				catch (Exception)
				{
					//If exception, this is not a valid baml file, ignore it
				}
				//Try to parse xml file
				if (objRoot == null)
				{
					using (XmlTextReader reader = new XmlTextReader(sFile))
					{
						// With no resolver, the parser does not fetch external DTDs or entities
						// referenced by the file.
						reader.XmlResolver = null;
						objRoot = XamlReader.Load(reader);
					}
				}
			}
			catch (Exception ex)
			{
				// Either parse path failing ends here with a message box and null, which makes
				// InitializeMenu fall back to the default content.
				MessageBox.Show(string.Format("MenuContent LoadMenuContent(string sFile): Unable to load menu from file {0}\n{1}",
					sFile, ex.Message));
				return null;
			}
			// A root that is not a dictionary gives an empty one, so every key lookup below
			// returns null and only a MenuContent root can succeed.
			ResourceDictionary resourceDictionary = objRoot as ResourceDictionary ?? new ResourceDictionary();
			MenuContent menu = objRoot as MenuContent;
			// Keys are tried in a fixed order; the first one holding a MenuContent wins.
			if (menu == null)
				menu = resourceDictionary["Adviser_Menu"] as MenuContent;
			if (menu == null)
				menu = resourceDictionary["Synergy_Menu"] as MenuContent;
			if (menu == null)
				menu = resourceDictionary["AmiWs_Menu"] as MenuContent;
			if (menu == null)
				menu = resourceDictionary["MFResView_Menu"] as MenuContent;
			if (menu == null)
				menu = resourceDictionary["Scandium_Menu"] as MenuContent;
			if (menu == null)
				menu = resourceDictionary["AME_Menu"] as MenuContent;

			if (menu == null)
			{
				MessageBox.Show("MenuContent LoadMenuContent(string sFile): Unknown object at root node. The root object must be MenuContent.");
				return null;
			}

			FillDocuments(menu, 10);
			return menu;
		}
		//--------------------------------------------------------------------------
		static private void FillDocuments(MenuContent menu, int maxCount)
		{
			// Both lists are rebuilt from scratch on every call, so new items are created and old
			// ones dropped each time the menu opens.
			menu.RecentDocuments.Clear();
			menu.OpenDocuments.Clear();
			Collection<string> projectNames = new Collection<string>();
			Module.HostApplicationServices.GetRecentProjectsList(ref projectNames);
			if (projectNames.Count > 0)
			{
				// The counter tracks the host-list position of the current entry, less entries
				// already removed, and also counts the items shown.
				int recentProjectCounter = 0;
				Collection<int> indicesToRemove = new Collection<int>();
				foreach (string str in projectNames)
				{
					if (string.IsNullOrEmpty(str))
					{
						// Empty names are only recorded here and removed once a non-empty name
						// follows. Each removal shifts later entries down, hence
						// indicesToRemove[i] - i: for ["", "", "a.prj"] the indices 0 and 1 become
						// removals at 0 and 0, and the counter drops back from 2 to 0.
						indicesToRemove.Add(recentProjectCounter++);
						continue;
					}
					if (indicesToRemove.Count > 0)
					{
						for (int i = 0; i < indicesToRemove.Count; i++)
						{
							Module.HostApplicationServices.RemoveFromRecentProjectsList(indicesToRemove[i] - i);
							recentProjectCounter--;
						}
						indicesToRemove.Clear();
					}
					bool bFileIsValid = true;
					if (str.StartsWith("\\\\"))
					{
						// For "\\srv\share\a.prj", Substring(2) gives "srv\share\a.prj" and the
						// first segment is "srv".
						string strServer = str.Substring(2).Split('\\')[0];
						try
						{
							// Ping server to make sure that server exists
							using (Ping p = new Ping())
							{
								// A 2000 ms ping, or any exception from it, marks the entry
								// invalid, so File.Exists is never called on an unreachable share.
								if (p.Send(strServer, 2000).Status != IPStatus.Success)
									bFileIsValid = false;
							}
						}
						catch (Exception)
						{
							bFileIsValid = false;
						}
					}
					if (bFileIsValid && File.Exists(str))
					{
						// The counter is incremented before the check, so with maxCount 10 the
						// eleventh valid file stops the scan; maxCount must not exceed the ten
						// recent-project command ids used below.
						if (++recentProjectCounter > maxCount)
							break;
						AirSynDocumentItem recentProject = new AirSynDocumentItem();
						recentProject.FullName = str;
						recentProject.Text = Path.GetFileName(str);
						recentProject.LastWriteTime = System.IO.File.GetLastWriteTime(str);
						recentProject.LastAccessTime = System.IO.File.GetLastAccessTime(str);
						FileInfo fInfo = new FileInfo(str);
						recentProject.FileSize = (ulong) fInfo.Length;
						// The first lookup of a path records it as unpinned; the handler attached
						// next keeps the dictionary in step when the user toggles the pin.
						recentProject.IsPinned = IsPinned(str);
						recentProject.CurrentlyOpenBy = Module.HostApplicationServices.GetLockInfo(str);
						recentProject.PropertyChanged += new PropertyChangedEventHandler(DocumentItem_PropertyChanged);

						recentProject.Image = EldeVioUtil.GetFileImage(str, false);
						recentProject.LargeImage = EldeVioUtil.GetFileImage(str, true);
						// The counter is already incremented, so the first valid file gets index
						// 0, the first recent-project id.
						recentProject.Id = mRecentProjectCommandIds[recentProjectCounter - 1];

						menu.RecentDocuments.Add(recentProject);
					}
					else
					{
						// The counter is not advanced for an invalid entry, so it still points at
						// this entry's position in the host list, and the entries after it move
						// into that slot.
						Module.HostApplicationServices.RemoveFromRecentProjectsList(recentProjectCounter);
					}
				}
			}

			Collection<string> openDocumentNames = new Collection<string>();
			Module.HostApplicationServices.GetWorksheetNames(ref openDocumentNames);

			if (openDocumentNames != null && openDocumentNames.Count > 0)
			{
				List<int> missingImageIndices = new List<int>();

				// At most as many worksheets as there are activate-sheet ids, ten, are listed.
				for (int i = 0; i < Math.Min(openDocumentNames.Count, mActivateSheetCommandIds.Length); i++)
				{
					OpenDocumentItem openDocument = new OpenDocumentItem();
					openDocument.Text = (i + 1).ToString() + " - " + openDocumentNames[i];
					// FullName holds the numbered display text, not a path, so this item's preview
					// is looked up by OpenDocumentIndex instead.
					openDocument.FullName = openDocument.Text;
					openDocument.Id = mActivateSheetCommandIds[i];
					openDocument.OpenDocumentIndex = i;
					ImageSource imgSource = null;
					// Cache keys are the worksheet name plus "false" for the small icon or "true"
					// for the large one, such as "Sheet1false" and "Sheet1true".
					if (mFileImages.TryGetValue(openDocumentNames[i] + "false", out imgSource))
					{
						openDocument.Image = imgSource;
						mFileImages.TryGetValue(openDocumentNames[i] + "true", out imgSource);
						openDocument.LargeImage = imgSource;
					}
					else
					{
						missingImageIndices.Add(i);
					}
					menu.OpenDocuments.Add(openDocument);
				}

				if (missingImageIndices.Count > 0)
				{
					Collection<IntPtr> hIcons = new Collection<IntPtr>();
					// The host returns two handles per requested index, small then large, so index
					// i of missingImageIndices uses slots 2i and 2i+1.
					Module.HostApplicationServices.GetWorksheetIcons(ref hIcons, missingImageIndices, missingImageIndices.Count);
					for (int i = 0; i < missingImageIndices.Count; i++)
					{
						IntPtr hIcon = hIcons[i * 2];
						IntPtr hIconLarge = hIcons[i * 2 + 1];
						// A pair with either handle missing is skipped and that item keeps no
						// image; nothing is cached for it, so it is requested again on the next
						// opening.
						if (hIcon == IntPtr.Zero || hIconLarge == IntPtr.Zero)
							continue;
						BitmapSource source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(hIcon,
						      Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
						BitmapSource sourceLarge = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(hIconLarge,
						      Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
						if (source != null && sourceLarge != null)
						{
							// Indices in missingImageIndices are positions in openDocumentNames
							// and also in menu.OpenDocuments, because one item was added per name
							// in the same order.
							mFileImages[openDocumentNames[missingImageIndices[i]] + "false"] = source;
							mFileImages[openDocumentNames[missingImageIndices[i]] + "true"] = sourceLarge;
							menu.OpenDocuments[missingImageIndices[i]].Image = source;
							menu.OpenDocuments[missingImageIndices[i]].LargeImage = sourceLarge;
						}
					}
				}
			}
		}
		//-------------------------------------------------------------------------
		static private bool IsPinned(string aDocName)
		{
			// Unknown paths are added as false, so the dictionary gains an entry for every recent
			// project ever shown.
			if (mPinProperties.ContainsKey(aDocName))
				return mPinProperties[aDocName];
			else
			{
				mPinProperties.Add(aDocName, false);
				return false;
			}
		}
		//--------------------------------------------------------------------------
		static private void DocumentItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only pin changes are stored; keyed by FullName, which for recent projects is the
			// file path used by IsPinned.
			if (e.PropertyName == DocumentItem.IsPinnedPropertyName)
			{
				AirSynDocumentItem doc = sender as AirSynDocumentItem;
				if (doc != null)
					mPinProperties[doc.FullName] = doc.IsPinned;
			}
		}

		static bool mbIsSearchEnabled = true;
		static bool mbShowSurvey = true;
		/// <summary>
		/// Icons of open worksheets, keyed by worksheet name plus "true" or "false"; entries
		/// persist until ClearOpenDocumentIcons is called.
		/// </summary>
		static Dictionary<string, ImageSource> mFileImages = new Dictionary<string, ImageSource>();
		/// <summary>
		/// Indexed by recent-project position, so it sets the upper limit of ten recent entries
		/// that FillDocuments can label.
		/// </summary>
		static string[] mRecentProjectCommandIds = new string[] { "ID_FileMruProject1", "ID_FileMruProject2", "ID_FileMruProject3", 
															"ID_FileMruProject4", "ID_FileMruProject5", "ID_FileMruProject6", 
															"ID_FileMruProject7", "ID_FileMruProject8", "ID_FileMruProject9", 
															"ID_FileMruProject10", };
		/// <summary>
		/// Also caps the number of open worksheets FillDocuments lists, since the loop stops at
		/// this array's length.
		/// </summary>
		static string[] mActivateSheetCommandIds = new string[] { "ID_ActivateSheet1", "ID_ActivateSheet2", "ID_ActivateSheet3", 
															"ID_ActivateSheet4", "ID_ActivateSheet5", "ID_ActivateSheet6", 
															"ID_ActivateSheet7", "ID_ActivateSheet8", "ID_ActivateSheet9", 
															"ID_ActivateSheet10" };
		static string[] mPartPairCommandIds = new string[] { "ID_PartPair1", "ID_PartPair2", "ID_PartPair3", 
															"ID_PartPair4", "ID_PartPair5", "ID_PartPair6", 
															"ID_PartPair7", "ID_PartPair8", "ID_PartPair9", 
															"ID_PartPair10", };
		/// <summary>
		/// Shared by LoadState and SaveState so that saving only happens after state has been
		/// applied once.
		/// </summary>
		static bool mbMenuStateLoaded = false;
		static MenuContent mMenuContent = null;
		static MenuContent mDefaultMenuContent = null;
		static MenuSearcher mDefaultMenuSearcher = null;
		static MenuSearcher mMenuSearcher = null;
		static bool mbShowDefaultMenuContent = false;
		static bool mbUseCustomSearchTemplate = false;
	}
	//-------------------------------------------------------------------------
	internal class AirSynDocumentItem : DocumentItem
	{
		private int mRecentProjectsIndex = 0;

		// Private Methods
		//----------------------------------------------------------------------
		private string GetResource(string aKey)
		{
			// The resource dictionary is loaded again on every call; the value is cast to string,
			// so the key must name a string resource.
			return (string)((ResourceDictionary)Application.LoadComponent(new Uri("/AdWindows;component/Resources/Resource.xaml", UriKind.Relative)))[aKey];
		}

		// Public
		//----------------------------------------------------------------------
		public override object ToolTipOverride
		{
			get
			{
				// The tooltip is built on first request and then cached in ToolTip, so later
				// changes to the item's properties do not appear in it.
				if (ToolTip == null)
				{
					Autodesk.Windows.PreviewToolTip tip = new Autodesk.Windows.PreviewToolTip();
					tip.Image = PreviewImageOverride;
					tip.Title = FullName;
					tip.Items.Add(new Autodesk.Windows.PropertyValuePair(GetResource("DocPropDateModified"), LastWriteTime));
					if (CurrentlyOpenBy.Equals(""))
					{
						CurrentlyOpenBy = "";
					}
					// The currently-open-by row is omitted when the host's short name equals one
					// particular value.
					if (!Module.HostApplicationNameShort.Equals("Communicator"))
					{
						tip.Items.Add(new Autodesk.Windows.PropertyValuePair(GetResource("DocPropCurrentlyOpenBy"), CurrentlyOpenBy));
					}

					ToolTip = tip;
				}
				return ToolTip;
			}

		}
		//----------------------------------------------------------------------
		public override ImageSource PreviewImageOverride
		{
			get
			{
				if (PreviewImage == null)
				{
					// Image files are shown directly; any other file gets a 256-pixel preview from
					// the utility. Freezing the result makes it immutable, so it can be shared and
					// rendered without change notifications.
					if (EldeVioUtil.IsImageFile(FullName))
						PreviewImage = new BitmapImage(new Uri(FullName));
					else
						PreviewImage = EldeVioUtil.GetPreview(FullName, 256);
					
					if (PreviewImage != null && PreviewImage.CanFreeze)
						PreviewImage.Freeze();
				}
				return PreviewImage;
			}
		}
		//----------------------------------------------------------------------
		public int RecentProjectsIndex
		{
			get
			{
				return mRecentProjectsIndex;
			}
			set
			{
				mRecentProjectsIndex = value;
			}
		}
	}
	/// <summary>
	/// Item for an open worksheet; unlike recent projects, its FullName is display text, so its
	/// preview is fetched by worksheet index.
	/// </summary>
	internal class OpenDocumentItem : DocumentItem
	{
		int mOpenDocumentIndex;

		// Private Methods
		//----------------------------------------------------------------------
		private string GetResource(string aKey)
		{
			return (string)((ResourceDictionary)Application.LoadComponent(new Uri("/AdWindows;component/Resources/Resource.xaml", UriKind.Relative)))[aKey];
		}

		// Public
		//----------------------------------------------------------------------
		public override object ToolTipOverride
		{
			get
			{
				if (ToolTip == null)
				{
					Autodesk.Windows.PreviewToolTip tip = new Autodesk.Windows.PreviewToolTip();
					tip.Image = PreviewImageOverride;
					tip.Title = FullName;
					// IsProgressive is turned off for open-worksheet tooltips, unlike the
					// recent-project tooltip, which leaves the default.
					tip.IsProgressive = false;
					ToolTip = tip;
				}
				return ToolTip;
			}

		}
		//----------------------------------------------------------------------
		public override ImageSource PreviewImageOverride
		{
			get
			{
				if (PreviewImage == null)
				{
					if (EldeVioUtil.IsImageFile(FullName))
						PreviewImage = new BitmapImage(new Uri(FullName));
					else
						PreviewImage = EldeVioUtil.GetOpenDocumentPreview(mOpenDocumentIndex, 256);

					if (PreviewImage != null && PreviewImage.CanFreeze)
						PreviewImage.Freeze();
				}
				return PreviewImage;
			}
		}
		//----------------------------------------------------------------------
		public int OpenDocumentIndex
		{
			get
			{
				return mOpenDocumentIndex;
			}
			set
			{
				mOpenDocumentIndex = value;
			}
		}
	}
	//-------------------------------------------------------------------------
	internal class AirSynSearchResult : SearchResult
	{
		// Variables
		private SearchResultSource mnSearchResultSource;

		// Public
		//----------------------------------------------------------------------
		public SearchResultSource SearchResultSource
		{
			// Holds where the search result came from; the value is stored and returned without
			// checks.
			get
			{
				return mnSearchResultSource;
			}
			set
			{
				mnSearchResultSource = value;
			}
		}
	}
}
