/*
 * Holds the application's ribbon UI state as a static service. Initialize installs global
 * ComponentManager handlers and the language map. LoadState reads an XML state file and restores
 * application frame and hideable-dialog settings, and SaveState collects the same settings back
 * into XML and writes it. AirSynState owns the XmlDocument, where each section is a direct child
 * of the root element, found by name and created on demand when asked. A saved file is reused only
 * when its build element matches the build passed in, and tooltip and QAT events customise items
 * by Id and track items the user added.
 */
using System;
using System.IO;
using System.Windows;
using System.Threading;
using System.Windows.Markup;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;
using Autodesk.Windows;

namespace ZalmeVik
{
	public static class AirSynManager
	{
		/// <summary>
		/// Cached answer of IsVaultExplorerInstalled; it is meaningful only once
		/// mCheckedIsVaultExplorerInstalled is true.
		/// </summary>
		private static bool mIsVaultExplorerInstalled;
		private static bool mCheckedIsVaultExplorerInstalled;
		private static bool mbTestMode;
		private static bool mGetStartedTabVisible;

		/// <summary>
		/// Shared by LoadState, SaveState and the private frame-state helpers through the UIState
		/// property; replacing it through the setter discards any loaded XML.
		/// </summary>
		private static AirSynState mUIState = new AirSynState();

		/// <summary>
		/// Items added to the QAT since startup, kept in step by the added, removal-validation and
		/// clear handlers hooked up in Initialize.
		/// </summary>
		private static System.Collections.Generic.List<Autodesk.Windows.RibbonItem> mItemsAddedToQAT = new System.Collections.Generic.List<Autodesk.Windows.RibbonItem>();

		/// <summary>
		/// Maps lower-case three-letter Windows language names to locale IDs; it stays empty until
		/// InitializeLanguageMap runs.
		/// </summary>
		private static System.Collections.Generic.Dictionary<string,int> mSupportedLanguages = new System.Collections.Generic.Dictionary<string,int>();

		public static bool TestMode
		{
			get{return mbTestMode;}
			set{mbTestMode=value;}
		}
		public static bool GetStartedTabVisible
		{
			get{return mGetStartedTabVisible;}
			set{mGetStartedTabVisible=value;}
		}

		/// <summary>
		/// The name is lower-cased so it matches the map keys and can be passed straight back to
		/// SetCurrentLanguage.
		/// </summary>
		public static string GetCurrentLanguage()
		{
			if (System.Threading.Thread.CurrentThread.CurrentUICulture != null)
			{
				return System.Threading.Thread.CurrentThread.CurrentUICulture.ThreeLetterWindowsLanguageName.ToLower();
			}
			return null;
		}

		public static void SetCurrentLanguage(string languageName)
		{
			try
			{
				// The lookup is lower-cased, so "ENU" and "enu" both give 1033. An unknown or null
				// name, or an empty map before Initialize, throws inside the try and is swallowed,
				// leaving the calling thread's UI culture unchanged.
				int localeId = mSupportedLanguages[languageName.ToLower()];
				System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(localeId);
			}
			catch(System.Exception){}
		}

		public static System.Collections.ObjectModel.Collection<CultureInfo> GetInstalledLanguages()
		{
			// Fills the map on demand so this can be called before Initialize.
			if (mSupportedLanguages.Count == 0)
				InitializeLanguageMap();

			// Language packs are looked for as subdirectories next to the executing assembly.
			string dir = System.Reflection.Assembly.GetExecutingAssembly().Location;
			dir = System.IO.Path.GetDirectoryName(dir);
			if ( !System.IO.Directory.Exists(dir) ) return null;

			string[] directories = System.IO.Directory.GetDirectories(dir);
			// Null here means there is nothing to scan, while an empty collection later means
			// subdirectories exist but none names a supported language.
			if (directories == null || directories.Length < 1) return null;
		
			System.Collections.ObjectModel.Collection<CultureInfo> installedLangs = new System.Collections.ObjectModel.Collection<CultureInfo>();
		
			foreach(string dirName in directories)
			{
				try
				{
					// Get the appropriate locale number for the current langCode
					string langCode = System.IO.Path.GetFileName(dirName).ToLower();
					int localeId = 0;
					// For example, subfolders "ENU", "jpn" and "bin" give "enu" and "jpn" (locales
					// 1033 and 1041), and "bin" is skipped.
					bool isSupported = mSupportedLanguages.TryGetValue(langCode, out localeId);
					if (!isSupported) continue;
						
					CultureInfo culture = System.Globalization.CultureInfo.GetCultureInfo(localeId);
					installedLangs.Add(culture);
				}
				catch(System.Exception){}
			}
			return installedLangs;
		}

		/// <summary>
		/// Installs the global command and host services, registers the optional tooltip source,
		/// hooks the tooltip and QAT events and fills the language map. A second call subscribes
		/// each handler again.
		/// </summary>
		internal static void Initialize()
		{
			Autodesk.Windows.ComponentManager.CommandHandler = new GlobalCommandHandler();
			Autodesk.Windows.ComponentManager.HostService = new ComponentHostService();

			// Configure the location of the AdditionalToolTips file
			if (!string.IsNullOrEmpty(EldeVioUtil.SupportDirectory))
			{
				string additionalToolTipsFile = System.IO.Path.Combine(EldeVioUtil.SupportDirectory, "AdditionalToolTips.xml");
				// The extra tooltip content source is registered only if the file exists in the
				// support directory; a missing file is skipped without notice.
				if (System.IO.File.Exists(additionalToolTipsFile))
					Autodesk.Windows.ComponentManager.ToolTipSettings.ContentSources.Add(new System.Uri(additionalToolTipsFile, System.UriKind.Absolute));
			}

			MenuServices.Initialize();

			Autodesk.Windows.ComponentManager.ToolTipOpened += new EventHandler(ComponentManager_ToolTipOpened);
			Autodesk.Windows.ComponentManager.ToolTipClosed += new EventHandler(ComponentManager_ToolTipClosed);
			Autodesk.Windows.ComponentManager.ItemAddedToQuickAccessToolBar += new EventHandler<Autodesk.Internal.Windows.RibbonItemAddedToQuickAccessToolBarEventArgs>(ComponentManager_ItemAddedToQAT);
			
			Autodesk.Windows.ComponentManager.QuickAccessToolBar.Items.CanRemoveItemEvent += new EventHandler<Autodesk.Windows.ToolBars.ValidateItemEventArgs>(QAT_ItemRemovedFromQAT);
			Autodesk.Windows.ComponentManager.QuickAccessToolBar.Items.CanClearItemsEvent += new EventHandler<Autodesk.Windows.ToolBars.ValidateItemEventArgs>(QAT_ItemsClearedInQAT);

			Autodesk.Windows.ComponentManager.ForceAutomationIdAsAutomationName = true;

			InitializeLanguageMap();
		}

		/// <summary>
		/// Restores state saved by SaveState. When Load returns false (no build element, or a
		/// different build), nothing is restored and the document already held is not replaced.
		/// </summary>
		public static void LoadState(string file, string build)
		{
			if (!mUIState.Load(file, build)) return;

			LoadApplicationFrameState();

			// Load hideable dialog settings
			XmlNode hideableDialogState = mUIState.GetHideableDialogState(false);
			// A missing HideableDialogs section leaves the task-dialog settings untouched.
			if (hideableDialogState != null)
				Autodesk.Windows.TaskDialog.HideableDialogSettingsDictionary.Load(hideableDialogState.InnerXml);
		}

		public static bool IsVaultExplorerInstalled()
		{
			// The flag is set only once a ribbon exists, so a call made before the ribbon is
			// created answers false and the check runs again later.
			if (!mCheckedIsVaultExplorerInstalled)
			{
				// The check is only made once the ribbon exists; the result is cached after the first call.
				if (Autodesk.Windows.ComponentManager.Ribbon != null)
				{
					ZalmeVikControl ribbon = Autodesk.Windows.ComponentManager.Ribbon as ZalmeVikControl;
					if (ribbon != null)
					{
						mIsVaultExplorerInstalled = ribbon.IsVaultExplorerInstalled();
					}
					else
					{
						// Any other ribbon type counts as not installed, and that answer is cached
						// as well.
						mIsVaultExplorerInstalled = false;
					}
					mCheckedIsVaultExplorerInstalled = true;
				}
			}
			return mIsVaultExplorerInstalled;
		}

		/// <summary>
		/// Gathers each in-memory setting into the XML document before mUIState.Save writes it, so
		/// the write must stay last. The create flags add any missing sections, so after a rejected
		/// or absent load a fresh document is built and written with the current build.
		/// </summary>
		public static void SaveState(string file, string build)
		{
			if (Autodesk.Windows.ComponentManager.Ribbon != null)
			{
				ZalmeVikControl ribbon = Autodesk.Windows.ComponentManager.Ribbon as ZalmeVikControl;
				if (ribbon != null)
				{
					// Save the current ribbon state before the state file is written.
					ribbon.SaveCurrentState();
				}
			}

			// Save application and application frame state information
			SaveApplicationFrameState();

			MenuServices.SaveState();

			// Save hideable dialog settings
			XmlNode hideableDialogState = mUIState.GetHideableDialogState(true);
			if (hideableDialogState != null)
				hideableDialogState.InnerXml = Autodesk.Windows.TaskDialog.HideableDialogSettingsDictionary.Save();

			mUIState.Save(file, build);
		}

		private static void SaveApplicationFrameState()
		{
			string state = Autodesk.Windows.ComponentManager.SaveState();
			// An empty frame state leaves any stored section as it was instead of creating an
			// empty one.
			if (string.IsNullOrEmpty(state)) return;

			XmlNode applicationFrameState = UIState.GetApplicationFrameState(true);
			if (applicationFrameState != null)
				applicationFrameState.InnerXml = state;
		}

		private static void LoadApplicationFrameState()
		{
			// Passing false avoids adding an empty section while loading.
			XmlNode applicationFrameState = UIState.GetApplicationFrameState(false);
			if (applicationFrameState != null)
				Autodesk.Windows.ComponentManager.LoadState(applicationFrameState.InnerXml);
		}

		internal static AirSynState UIState
		{
			get{return mUIState;}
			set{mUIState=value;}
		}

		private static System.Windows.ResourceDictionary mResourceDictionary;
		public static System.Windows.ResourceDictionary Resources
		{
			get
			{
				// Loaded once from the assembly's Resource.xaml on first access and reused after
				// that.
				if (mResourceDictionary==null)
				{
					Uri uri = new Uri("/ZalmeVik;component/Resources/Resource.xaml", System.UriKind.Relative);
					mResourceDictionary = (ResourceDictionary)Application.LoadComponent(uri);
				}
				return mResourceDictionary;
			}
		}


		public static System.Collections.Generic.List<Autodesk.Windows.RibbonItem> ItemsAddedToQAT
		{
			get{return mItemsAddedToQAT;}
		}

		private static void ComponentManager_ToolTipOpened(object sender, System.EventArgs e)
		{
			// Each opening is matched against item Ids in order, and the first matching branch
			// wins. Branches that assign a new tooltip check IsFirstTime, so the tooltip is built
			// on the first opening only and reused afterwards.
			Autodesk.Windows.RibbonItemToolTipEventArgs ea = e as Autodesk.Windows.RibbonItemToolTipEventArgs;
			if (ea == null) return;
			if (ea.Item==null) return;
			// These guards let the Id comparisons below run without further null checks.
			if (ea.Item.Id == null) return;

			// This title is rewritten on every opening, so it shows when the tooltip was last
			// opened.
			if (ea.Item.ToolTip != null && ea.Item.Id == "Id_SingleLevelToolTip")
			{
				// You can also set a custom ToolTip to the Id_SingleLevelToolTip item
				Autodesk.Windows.RibbonToolTip toolTip = ea.Item.ToolTip as Autodesk.Windows.RibbonToolTip;
				if (toolTip != null)
					toolTip.Title = "ToolTip At " + System.DateTime.Now.ToString(); // Use the tool tip creation time
			}
			else if (ea.Item.Id.Equals("Id_DynamicTextToolTip") && ea.IsFirstTime)
			{
				// On the fly tooltip creation using plain string
				ea.Item.ToolTip = "This tooltip is a plain string set dynamically in code in ComponentManager.ToolTipOpened event handler.";
			}
			else if (ea.Item.Id.Equals("Id_DynamicRibbonToolTip") && ea.IsFirstTime)
			{
				// On the fly tooltip creation using a RibbonToolTip
				Autodesk.Windows.RibbonToolTip toolTip = new Autodesk.Windows.RibbonToolTip();
				toolTip.Title = "Dynamic ToolTip";
				toolTip.Content = "This tooltip is a sample of RibbonToolTip dynamically created in code in ComponentManager.ToolTipOpened event handler.";

				string imgPath = System.IO.Path.Combine(EldeVioUtil.SupportDirectory, @"ToolTip\Images\tooltips-rectangle_01.gif");
				if (System.IO.File.Exists(imgPath))
				{
					toolTip.Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(imgPath));
				}
				if (toolTip.Image != null)
				{
					// Freezing makes the bitmap read-only, which WPF requires before a frozen
					// resource can be shared across threads.
					if (toolTip.Image.CanFreeze)
						toolTip.Image.Freeze();
				}
				ea.Item.ToolTip = toolTip;
			}
			else if (ea.Item.Id.Equals("Id_DynamicUriToolTip") && ea.IsFirstTime)
			{
				// On the fly tooltip creation using a UriKey. In this case, we are using the additionaltooltips.xml
				string filename = System.IO.Path.Combine(EldeVioUtil.SupportDirectory, "AdditionalToolTips.xml");
				ea.Item.ToolTip = new Autodesk.Windows.UriKey(new System.Uri(filename, System.UriKind.Absolute), "DynamicToolTipUsingUriKey");
				// ResolveToolTip is asked to turn the UriKey into tooltip content. The shortcut is
				// set only if that leaves a RibbonToolTip.
				ea.Item.ResolveToolTip();
				// Modify tooltip shortcut key info
				Autodesk.Windows.RibbonToolTip toolTip = ea.Item.ToolTip as Autodesk.Windows.RibbonToolTip;
				if (toolTip != null)
					toolTip.Shortcut = "Ctrl+D";
			}
			else if (ea.Item.Id.Equals("ID_Save") || ea.Item.Id.Equals("ID_SaveStudy") || ea.Item.Id.Equals("ID_SaveAllStudies") || ea.Item.Id.Equals("ID_SaveStudyAs") || ea.Item.Id.Equals("ID_Undo") || ea.Item.Id.Equals("ID_Redo") || ea.Item.Id.Equals("ID_Print") || ea.Item.Id.Equals("ID_ActionHistory") || ea.Item.Id.Equals("ID_PositionQATCommand") || ea.Item.Id.Equals("QAT_Sep1") || ea.Item.Id.Equals("ID_QATCapture") || ea.Item.Id.Equals("ID_CaptureOptions"))
			{
				// Turn off the help button from being displayed on the ToolTip for application button, QAT and status bar entries
				((Autodesk.Windows.RibbonToolTip)ea.Item.ToolTip).IsHelpEnabled = false;
			}
			else
			{
				// Handle tooltips for the macro buttons on the Tools tab
				RibbonMacroButton macro = ea.Item as RibbonMacroButton;
				// Disabled macro buttons keep their existing tooltip content.
				if ((macro != null) && macro.IsEnabled)
					HandleTooltipMacroButtons(macro);
			}
		}



		/// <summary>
		/// Used to update the tool tip description from content stored in text files
		/// </summary>
		private static void HandleTooltipMacroButtons(RibbonItem aItem)
		{
			// Only RibbonToolTip content is replaced with the text looked up by the item's Id;
			// tooltips of any other type are left as they are.
			var tt = aItem.ToolTip as RibbonToolTip;
			if (tt != null)
			{
				tt.Content = EldeVioUtil.GetMacroTooltip(aItem.Id);
			}
		}



		private static void ComponentManager_ToolTipClosed(object sender, System.EventArgs e)
		{
		}

		private static void ComponentManager_ItemAddedToQAT(object sender, Autodesk.Internal.Windows.RibbonItemAddedToQuickAccessToolBarEventArgs e)
		{
			// Null items are ignored. The same item added twice is stored twice.
			if (e.Item != null)
				mItemsAddedToQAT.Add(e.Item);
		}

		private static void QAT_ItemRemovedFromQAT(object sender, Autodesk.Windows.ToolBars.ValidateItemEventArgs e)
		{
			Autodesk.Windows.RibbonItem item = e.Item as Autodesk.Windows.RibbonItem;
			// Toolbar items that are not ribbon items are ignored, and a removal drops one
			// occurrence of the item.
			if (item != null)
			{
				if (mItemsAddedToQAT.Contains(item))
					mItemsAddedToQAT.Remove(item);
			}
		}

		private static void QAT_ItemsClearedInQAT(object sender, Autodesk.Windows.ToolBars.ValidateItemEventArgs e)
		{
			// Clearing the QAT empties the whole list, whatever items the event carries.
			mItemsAddedToQAT.Clear();
		}

		private static void ComponentManager_ItemExecuted(object sender, System.EventArgs e)
		{
		}

		private static void InitializeLanguageMap()
		{
			// Build the dictionary of supported languages mapped to their LocaleIDs
			mSupportedLanguages.Clear();
			// Keys follow the lower-case three-letter format that GetCurrentLanguage returns. The
			// Clear above prevents Add from throwing on duplicate keys when Initialize runs after
			// GetInstalledLanguages has already filled the map.
			mSupportedLanguages.Add("enu", 1033);
			mSupportedLanguages.Add("jpn", 1041);
			mSupportedLanguages.Add("chs", 2052);
			mSupportedLanguages.Add("cht", 1028);
			mSupportedLanguages.Add("fra", 1036);
			mSupportedLanguages.Add("deu", 1031);
			mSupportedLanguages.Add("esn", 3082);
			mSupportedLanguages.Add("ita", 1040);
			mSupportedLanguages.Add("kor", 1042);
			mSupportedLanguages.Add("ptg", 2070);
			mSupportedLanguages.Add("ptb", 1046);
			mSupportedLanguages.Add("rus", 1049);
		}

		/// <summary>
		/// Returns the directory of the last file given to Load, including the trailing backslash.
		/// For example, "C:\a\state.xml" gives LastIndexOf 4 and Substring(0, 5) = "C:\a\". A name
		/// with no backslash, or one only at index 0, yields an empty string, as does an empty or
		/// unset file.
		/// </summary>
		public static string GetAirSynStateFilePath()
		{
			String sAirSynStateFilePath = "";
			if (!String.IsNullOrEmpty(AirSynManager.UIState.msFile))
			{
				int fnPos = AirSynManager.UIState.msFile.LastIndexOf('\\');
				if (fnPos > 0)
				{
					sAirSynStateFilePath = AirSynManager.UIState.msFile.Substring(0, fnPos + 1);
				}
			}
			return sAirSynStateFilePath;
		}
	}

	/// <summary>
	/// Wraps one XmlDocument whose root holds named sections such as ApplicationFrame, Menu,
	/// HideableDialogs, Ribbons, QuickAccessToolBars and build. msFile records the path last passed
	/// to Load.
	/// </summary>
	internal class AirSynState
	{
		private System.Xml.XmlDocument mXmlDocument;
		internal string msFile;
		/// <summary>
		/// Finds the child of the Ribbons section whose ContentFile attribute equals ribbonFile,
		/// ignoring case; the first match wins. A node without the attribute compares as null and
		/// matches only a null ribbonFile. With create true, both the section and the entry are
		/// added when missing.
		/// </summary>
		internal System.Xml.XmlNode GetRibbonState(string ribbonFile, bool create)
		{
			System.Xml.XmlNode ribbons = GetNode("Ribbons", create);
			if (ribbons==null) return null;

			System.Xml.XmlNode retVal = null;
			System.Collections.IEnumerator ienum = ribbons.ChildNodes.GetEnumerator();
			while (ienum.MoveNext())
			{
				System.Xml.XmlNode node = (System.Xml.XmlNode)ienum.Current;
				string nodeFile = null;
				if (node.Attributes != null)
				{
					System.Xml.XmlAttribute attrib = node.Attributes["ContentFile"];
					if (attrib != null) nodeFile = attrib.Value;
				}

				if (string.Compare(ribbonFile, nodeFile, true) == 0)
				{
					retVal = node;
					break;
				}
			}

			if ((retVal == null) & create)
			{
				retVal = mXmlDocument.CreateNode(System.Xml.XmlNodeType.Element, "Ribbon", null);
				System.Xml.XmlAttribute attrib = mXmlDocument.CreateAttribute("ContentFile");
				attrib.Value = ribbonFile;
				retVal.Attributes.Append(attrib);
				ribbons.AppendChild(retVal);
			}


			return retVal;
		}

		/// <summary>
		/// Same lookup as GetRibbonState, but under QuickAccessToolBars with QuickAccessToolBar
		/// entries.
		/// </summary>
		internal System.Xml.XmlNode GetQuickAccessToolbarState(string ribbonFile, bool create)
		{
			System.Xml.XmlNode toolbars = GetNode("QuickAccessToolBars", create);
			if (toolbars==null) return null;

			System.Xml.XmlNode retVal = null;
			System.Collections.IEnumerator ienum = toolbars.ChildNodes.GetEnumerator();
			while (ienum.MoveNext())
			{
				System.Xml.XmlNode node = (System.Xml.XmlNode)ienum.Current;
				string nodeFile = null;
				if (node.Attributes != null)
				{
					System.Xml.XmlAttribute attrib = node.Attributes["ContentFile"];
					if (attrib != null) nodeFile = attrib.Value;
				}

				if (string.Compare(ribbonFile, nodeFile, true) == 0)
				{
					retVal = node;
					break;
				}
			}

			if ((retVal == null) & create)
			{
				retVal = mXmlDocument.CreateNode(System.Xml.XmlNodeType.Element, "QuickAccessToolBar", null);
				System.Xml.XmlAttribute attrib = mXmlDocument.CreateAttribute("ContentFile");
				attrib.Value = ribbonFile;
				retVal.Attributes.Append(attrib);
				toolbars.AppendChild(retVal);
			}

			return retVal;
		}

		internal System.Xml.XmlNode GetApplicationFrameState(bool create)
		{
			return GetNode(ApplicationFrameNodeName, create);
		}

		internal System.Xml.XmlNode GetMenuState(bool create)
		{
			return GetNode("Menu", create);
		}

		internal System.Xml.XmlNode GetHideableDialogState(bool create)
		{
			return GetNode("HideableDialogs", create);
		}

		internal System.Xml.XmlNode GetQuickAccessToolBarItemsState(bool create)
		{
			return GetNode("QuickAccessToolBarItems", create);
		}

		/// <summary>
		/// Read-only counterpart of GetMenuState(false); it never creates the section.
		/// </summary>
		internal System.Xml.XmlNode MenuState
		{
			get{return GetNode(mXmlDocument, "Menu");}
		}

		internal System.Xml.XmlNode ApplicationFrameState
		{
			get{return GetNode(mXmlDocument, ApplicationFrameNodeName);}
		}

		internal string ApplicationFrameNodeName
		{
			get{return "ApplicationFrame";}
		}

		internal System.Xml.XmlNode GetQuickAccessToolBarItemsState()
		{
			return GetNode(mXmlDocument, "QuickAccessToolBarItems");
		}

		/// <summary>
		/// Returns true both when a matching file is read and when no file exists. In the second
		/// case a fresh, empty document replaces the old one. A build mismatch returns false and
		/// keeps the old document, and a malformed file makes doc.Load throw to the caller.
		/// </summary>
		internal bool Load(string file, string build)
		{
			msFile = file;
			if (!string.IsNullOrEmpty(msFile) && System.IO.File.Exists(file))
			{
				System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
				doc.Load(msFile);
				System.Xml.XmlNode node = GetNode(doc, "build");
				if (node == null) return false;
				// Exact, case-sensitive comparison of the whole build text.
				if (node.InnerText != build) return false;
				mXmlDocument = doc;
			}
			else
			{
				CreateXmlDocument();
			}
			return true;
		}

		internal void Save(string file, string build)
		{
			if (string.IsNullOrEmpty(file)) return;
			if (mXmlDocument == null) return;

			// The build element is written on every save, so the next Load with the same build
			// accepts the file.
			System.Xml.XmlNode node = GetNode(mXmlDocument, "build");
			if (node == null)
			{
				System.Xml.XmlElement newNode = mXmlDocument.CreateElement("build");
				mXmlDocument.DocumentElement.AppendChild(newNode);
				node = newNode;
			}
			node.InnerText = build;
			bool isNewMutex;
			// A named mutex serialises writes to the state file between processes. When this call
			// creates the mutex, initiallyOwned already gives ownership; otherwise WaitOne blocks
			// until the holder releases it.
			System.Threading.Mutex mutex = new System.Threading.Mutex(true, "Synergy-3FCC93A7-FE00-41D4-B8FC-40C7E1712C07", out isNewMutex);
			if (isNewMutex == false)
			{
				mutex.WaitOne();
			}
			try
			{
				mXmlDocument.Save(file);
			}
			catch (Exception ex)
			{
				// A failed write is only reported to the console and is not rethrown; the
				// in-memory document keeps its contents.
				Console.WriteLine(ex.Message);
			}
			finally
			{
				mutex.ReleaseMutex();
				mutex.Dispose();
			}

		}

		private void CreateXmlDocument()
		{
			mXmlDocument = new System.Xml.XmlDocument();
			System.Xml.XmlNode rootNode = mXmlDocument.CreateElement("AirSynState");
			mXmlDocument.AppendChild(rootNode);
		}

		/// <summary>
		/// Searches only the direct children of the root, by exact case-sensitive name, and returns
		/// the first match. It returns null when there is no document or no root.
		/// </summary>
		private System.Xml.XmlNode GetNode(System.Xml.XmlDocument xmlDoc, string nodeName)
		{
			if (xmlDoc == null) return null;
			System.Xml.XmlNode root = xmlDoc.DocumentElement;
			if (root == null) return null;

			System.Collections.IEnumerator ienum = root.ChildNodes.GetEnumerator();
			while (ienum.MoveNext())
			{
				System.Xml.XmlNode node = (System.Xml.XmlNode)ienum.Current;
				if (node.Name == nodeName) return node;
			}
			return null;
		}
		/// <summary>
		/// With create true, a missing document is built first and the section is appended to the
		/// root, so callers get a node unless creation fails.
		/// </summary>
		private System.Xml.XmlNode GetNode(string nodeName, bool create)
		{
			System.Xml.XmlNode node = GetNode(mXmlDocument, nodeName);
			if (node == null)
			{
				if (create == false) return null;
				if (mXmlDocument == null)
				{
					CreateXmlDocument();
					if (mXmlDocument == null) return null;
				}

				node = mXmlDocument.CreateNode(System.Xml.XmlNodeType.Element, nodeName, null);
				mXmlDocument.DocumentElement.AppendChild(node);
			}
			return node;
		}
	}

}
