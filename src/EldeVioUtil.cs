/*
 * Collects static helpers for a ribbon plug-in. They cover locale-aware assembly resolution,
 * reading packed XML and BAML resources, shaping label text, message boxes, finding support
 * folders, fetching images and icons, and thin wrappers over Module.HostApplicationServices.
 * Initialize stores the locale and hooks AppDomain.AssemblyResolve, and that locale later steers
 * OnAssemblyResolve, SupportDirectory and CurrentUserLocaleSupportDirectory, so it should run
 * before those are used. GetPreview and GetFileImage share one static image cache but build their
 * keys differently. Host-backed members return null or an empty string when no host services are
 * set, and Snoop.dll is found lazily through InitSnoop and driven only by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Baml2006;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Autodesk.Windows;
using System.Windows.Controls;
using System.Xaml;
using System.Globalization;
using System.Drawing;
using System.Threading;

namespace ZalmeVik
{
    public static class EldeVioUtil
    {
        /// <summary>
        /// Compared case-insensitively by IsImageFile, so ".PNG" and ".png" both match; each entry
        /// carries the leading dot that Path.GetExtension returns.
        /// </summary>
        private static readonly string[] mImageFileExtensions = new string[] { ".jpg", ".bmp", ".ico", ".png", ".gif" };
        /// <summary>
        /// Empty means no explicit locale; it is set at most once by Initialize and is used as a
        /// subfolder name for satellite assemblies and support directories.
        /// </summary>
        static string mLocale = "";
        static bool mInitialized = false;
        /// <summary>
        /// Shared cache: GetPreview keys it by the file string passed in, and GetFileImage by
        /// extension plus size flag (for example ".txt_True"), so the two key forms differ.
        /// </summary>
        static Dictionary<string, ImageSource> mFileImages =
            new Dictionary<string, ImageSource>();
        /// <summary>
        /// Null until InitSnoop has tried to load Snoop.dll; after that it holds true or false.
        /// </summary>
        static bool? mbHasSnoop = null;
        static Assembly mSnoopAssembly = null;
        /// <summary>
        /// Cached result of SupportDirectory; it stays null when none of the probed folders exists,
        /// so the probing repeats on each access.
        /// </summary>
        static string msSupportDir;

        /// <summary>
        /// Only the first call has any effect: later calls neither change the locale nor add a
        /// second AssemblyResolve handler. An empty aLocale leaves mLocale empty, so resolution
        /// then starts from the thread culture.
        /// </summary>
        public static void Initialize(string aLocale)
        {
            if (!mInitialized)
            {
                if (aLocale != "") mLocale = aLocale;
                AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
                mInitialized = true;
            }
        }

        private static Assembly i18nLoadAssembly(string aPath, string aLocale, string aDll)
        {
            try
            {
                string assemblyLocation;

                // With a locale the file is looked up in a culture subfolder, e.g. aPath "<dir>",
                // locale "fra" and aDll "Foo" give "<dir>\fra\Foo.dll"; without one the path is
                // "<dir>\Foo.dll".
                if (aLocale != "") assemblyLocation = System.IO.Path.Combine(aPath + "\\" + aLocale + "\\", aDll + ".dll");
                else assemblyLocation = System.IO.Path.Combine(aPath, aDll + ".dll");

                // Checking existence first, and swallowing load errors, lets a missing candidate
                // return null quietly so the caller can move on to its next fallback.
                if (System.IO.File.Exists(assemblyLocation))
                {
                    Assembly a = Assembly.LoadFrom(assemblyLocation);
                    if (a != null) return a;
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// When set, this replaces the executing assembly's folder as the root searched by
        /// OnAssemblyResolve.
        /// </summary>
        public static string OptionalRelativePath { get; set; }

        /// <summary>
        /// The following assumes that translated resources are parked off the plugin path, e.g.
        /// ZalmeVik1.dll & "\fra\ZalmeVik1.resources.dll". Note that the dll name doesn't
        /// change, and only the culture path echos that used by the .net framework.
        /// In .net a path simply returns a culture name, but here I chose ENU instead.
        /// </summary>
        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // The first comma-separated token is the simple assembly name, e.g.
            // "ZalmeVik1.resources" from "ZalmeVik1.resources, Version=..., Culture=fr-FR".
            string[] parts = args.Name.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string path = String.IsNullOrEmpty(OptionalRelativePath)
                        ? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
                        : OptionalRelativePath;

            try
            {
                Assembly asm = null;

                // Probe order is the explicit locale, then the current thread culture's
                // three-letter Windows name, then ENU, then the plain folder. The first assembly
                // found wins, and null is returned when all four miss.
                if (mLocale != "")
                {
                    asm = i18nLoadAssembly(path, mLocale, parts[0]);
                    if (asm != null) return asm;
                }

                asm = i18nLoadAssembly(path, Thread.CurrentThread.CurrentCulture.ThreeLetterWindowsLanguageName, parts[0]);
                if (asm != null) return asm;

                asm = i18nLoadAssembly(path, "ENU", parts[0]);
                if (asm != null) return asm;

                asm = i18nLoadAssembly(path,"", parts[0]);
                if (asm != null) return asm;
            }
            catch (Exception) { }
            return null;
        }

        public static string ReadXmlResource(string aXml, string aLocale)
        {
            try
            {
                // Called here so that reading a resource also sets up the locale and resolver if
                // nothing did so earlier; the locale argument is ignored if Initialize already
                // ran.
                Initialize(aLocale);
                // Application.GetResourceStream resolves the relative or pack URI against the
                // application's resources; a missing resource ends in an exception, which the
                // catch turns into an empty string.
                using (System.IO.StreamReader iStreamReader = new System.IO.StreamReader(Application.GetResourceStream(new Uri(aXml, UriKind.RelativeOrAbsolute)).Stream))
                {
                    return iStreamReader.ReadToEnd();
                }
            }
            catch (Exception) { }
            return "";
        }

        public static string ReadXamlResource(string aXml, string aLocale)
        {
            try
            {
                Initialize(aLocale);
                // The resource is read as compiled BAML and replayed node by node into a
                // XamlObjectWriter, which builds the object graph.
                Baml2006Reader iBamlReader = new Baml2006Reader(Application.GetResourceStream(new Uri(aXml, UriKind.RelativeOrAbsolute)).Stream);
                XamlObjectWriter iXamlWriter = new XamlObjectWriter(iBamlReader.SchemaContext);
                // Nodes that the writer rejects are skipped one at a time, so a partly built
                // object can still be returned.
                while (iBamlReader.Read())
                {
                    // this seemingly fails on a lot of resources
                    try { iXamlWriter.WriteNode(iBamlReader); }
                    catch (Exception) { }
                }
                iBamlReader.Close();
                iXamlWriter.Close();

                // Returns the root object's ToString(), not XAML text; any failure before this
                // point yields an empty string.
                return iXamlWriter.Result.ToString();
            }
            catch (Exception) { }
            return "";
        }

        /// <summary>
        /// Strips line breaks, hyphens, round and square brackets, both slashes and spaces, e.g.
        /// "Save (As)-New" becomes "SaveAsNew"; null or empty input gives an empty string.
        /// </summary>
        public static string SanitizeUILabel(string aText)
        {
            string sanitized = String.Empty;
            if (!String.IsNullOrEmpty(aText))
            {
                sanitized = aText.Replace("\r", "");
                sanitized = sanitized.Replace("\n", "");
                sanitized = sanitized.Replace("-", "");
                sanitized = sanitized.Replace("(", "");
                sanitized = sanitized.Replace(")", "");
                sanitized = sanitized.Replace("[", "");
                sanitized = sanitized.Replace("]", "");
                sanitized = sanitized.Replace(@"\", "");
                sanitized = sanitized.Replace("/", "");
                sanitized = sanitized.Replace(" ", "");
            }
            return sanitized;
        }

        /// <summary>
        /// Puts a line break after the first word and rejoins the rest with single spaces: "Open
        /// File Now" gives "Open\nFile Now", a single word comes back unchanged, and a doubled
        /// space leaves an empty item, so "A  B" gives "A\n B".
        /// </summary>
        public static string SplitInTwoLines(string aText)
        {
            if (String.IsNullOrEmpty(aText)) return "";

            string[] items = aText.Split(' ');
            string sLabeltext = items[0];// only one item
            if (items.Length > 1)// more then one
                sLabeltext += "\n";
            for (int i = 1; i < items.Length; i++)
            {
                sLabeltext += items[i];
                if (items.Length > i + 1)
                    sLabeltext += " ";
            }
            return sLabeltext;
        }

        public static void ShowMessage(string aMessage)
        {
            ShowMessage(aMessage, null);
        }

        /// <summary>
        /// Shows a modal information task dialog over the main application window, titled with the
        /// host application name; mainInstruction may be null, which is what the one-argument
        /// overload passes.
        /// </summary>
        public static void ShowMessage(string message, string mainInstruction)
        {
            Autodesk.Windows.TaskDialog taskDialog = new Autodesk.Windows.TaskDialog()
            {
                MainIcon = TaskDialogIcon.Information,
                WindowTitle = Module.HostApplicationName,
                MainInstruction = mainInstruction,
                ContentText = message,
                DefaultButton = 1,
                AllowDialogCancellation = true
            };
            taskDialog.Show(ComponentManager.ApplicationWindow);
        }

        /// <summary>
        /// Resolved once and then cached. The Support folder next to the assembly is preferred,
        /// then two development layouts three levels up, and the first existing folder is used.
        /// </summary>
        public static string SupportDirectory
        {
            get
            {
                if (String.IsNullOrEmpty(msSupportDir))
                {
                    string path = Assembly.GetExecutingAssembly().Location;
                    path = Path.GetDirectoryName(path);

                    // first try if a support dir can be found in the install directory
                    string ssDir = Path.Combine(path, "Support");
                    if (Directory.Exists(ssDir))
                    {
                        msSupportDir = ssDir;
                    }
                    else
                    {
                        // for dev layout this is the support dir containing the dll 
                        ssDir = Path.Combine(path, @"..\..\..\source\apps\EldeVio\Support");
                        ssDir = Path.GetFullPath(ssDir);
                        if (Directory.Exists(ssDir))
                        {
                            msSupportDir = ssDir;
                        }
                        else
                        {
                            // for dev support in samples
                            ssDir = Path.Combine(path, @"..\..\..\samples\EldeVio\Support");
                            ssDir = Path.GetFullPath(ssDir);
                            if (Directory.Exists(ssDir))
                            {
                                msSupportDir = ssDir;
                            }
                        }
                    }

                    // If a locale is set and a matching subfolder exists, that subfolder replaces
                    // the base. Because the result is cached, a locale set after the first access
                    // does not change it.
                    if (mLocale != "" && msSupportDir != null)
                    {
                        string localeDir = Path.Combine(msSupportDir, mLocale);
                        if (Directory.Exists(localeDir)) msSupportDir = localeDir;
                    }
                }

                return msSupportDir;
            }
        }

        /// <summary>
        /// Localized data saved into user folder with read-write permissions, e.g.
        /// %APPDATA%\Autodesk\&lt;product line&gt;\Support
        /// </summary>
        public static string CurrentUserLocaleSupportDirectory(string aProductLine)
        {
            // Directory.CreateDirectory creates every missing level and does nothing when the
            // folder already exists, so the returned path exists after a successful call; with a
            // locale set, the locale subfolder is created and returned instead.
            string userSupportPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            userSupportPath = Path.Combine(userSupportPath, "Autodesk");
            userSupportPath = Path.Combine(userSupportPath, aProductLine);
            userSupportPath = Path.Combine(userSupportPath, "Support");
            Directory.CreateDirectory(userSupportPath);
            if (mLocale != "")
            {
                var localeUserSupportPath = Path.Combine(userSupportPath, mLocale);
                Directory.CreateDirectory(localeUserSupportPath);
                userSupportPath = localeUserSupportPath;
            }
            return userSupportPath;
        }

        /// <summary>
        /// Checks whether the file extension indicates that the file is an image.
        /// Currently only BMP, JPG, PNG, GIF and ICO are supported.
        /// </summary>
        public static bool IsImageFile(string file)
        {
            try
            {
                // Path.GetExtension includes the dot and gives an empty string for names without
                // one, so "photo.PNG" matches while "photo" matches nothing; any exception is
                // reported as false.
                string ext = Path.GetExtension(file);
                foreach (string supported in mImageFileExtensions)
                {
                    if (String.Compare(ext, supported, true) == 0)
                        return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Indicates whether the Snoop assembly could be loaded from the
        /// directory of this assembly.
        /// </summary>
        public static bool HasSnoop
        {
            get
            {
                // The first read triggers the load attempt. InitSnoop catches only
                // FileNotFoundException, so other load errors reach the caller.
                if (!mbHasSnoop.HasValue) InitSnoop();
                return mbHasSnoop.Value;
            }
        }

        public static void Snoop(FrameworkElement elem)
        {
            try
            {
                // InitSnoop returns at once when the flag already has a value, so repeated calls
                // cost nothing.
                InitSnoop();
                if (!HasSnoop) return;

                // An instance of Snoop.SnoopUI is created by reflection and its Inspect method is
                // invoked with the element; any exception is shown to the user as a message.
                object snoop = mSnoopAssembly.CreateInstance("Snoop.SnoopUI");
                if (snoop != null)
                {
                    snoop.GetType().InvokeMember(
                        "Inspect",
                        BindingFlags.InvokeMethod,
                        null,
                        snoop,
                        new object[] { elem });
                }
            }
            catch (Exception e) { ShowMessage(e.Message); }
        }

        /// <summary>
        /// Used for debugging purposes, save the image as a bitmap file
        /// in the root of drive C:. The name is derived from the aTag parameter.
        /// </summary>
        public static void SaveImage(ImageSource aImage, string aTag)
        {
            BmpBitmapEncoder iEncoder = new BmpBitmapEncoder();
            // aImage is expected to be a BitmapSource, since any other ImageSource type is passed
            // on as null.
            BitmapFrame iFrame = BitmapFrame.Create(aImage as BitmapSource);
            iEncoder.Frames.Add(iFrame);
            using (FileStream iFileStream = File.Create(@"c:\out_" + aTag + ".bmp"))
            {
                iEncoder.Save(iFileStream);
                iFileStream.Close();
            }
        }
        public static ImageSource GetPreview(string aFile, int aSize)
        {
            ImageSource iBitmapSource = null;
            // A cached image is reused only when its Width and Height both equal aSize; otherwise
            // a new one is requested from the host and overwrites the cache entry.
            if (mFileImages.TryGetValue(aFile, out iBitmapSource))
            {
                if (iBitmapSource.Width == aSize && iBitmapSource.Height == aSize)
                {
                    return iBitmapSource;
                }
            }
            if (Module.HostApplicationServices != null)
            {
                IntPtr ptr = Module.HostApplicationServices.GetImage(aFile, aSize, aSize);
                if (ptr != IntPtr.Zero)
                {
                    // The host's HBITMAP is copied into a WPF BitmapSource, and the native handle
                    // is then deleted.
                    iBitmapSource = Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    if (iBitmapSource != null)
                    {
                        NativeMethods.DeleteObject(ptr);
                        BitmapSource iNative = iBitmapSource as BitmapSource;
                        if (iNative != null)
                        {
                            // Converted to Bgr32, which drops any alpha channel, and frozen so the
                            // shared cached instance is read-only.
                            FormatConvertedBitmap newBitmap = new FormatConvertedBitmap(iNative, PixelFormats.Bgr32, null, 0);
                            if (newBitmap != null)
                            {
                                iBitmapSource = newBitmap;
                                iBitmapSource.Freeze();
                                mFileImages[aFile] = iBitmapSource;
                                return iBitmapSource;
                            }
                        }
                    }
                }
            }
            return null;
        }
        public static ImageSource GetOpenDocumentPreview(int aIndex, int aSize)
        {
            if (Module.HostApplicationServices != null)
            {
                // aIndex selects the open worksheet; unlike GetPreview, the result is not cached.
                IntPtr ptr = Module.HostApplicationServices.GetWorksheetScreenShot(aIndex);
                if (ptr != IntPtr.Zero)
                {
                    // One System.Drawing image is taken from the handle and copied; the copy's
                    // own HBITMAP is deleted once the BitmapSource has copied its pixels.
                    System.Drawing.Image image = System.Drawing.Image.FromHbitmap(ptr);
                    Bitmap bitmap = new Bitmap(image, image.Width, image.Height);
                    image.Dispose();
                    IntPtr hBitmap = bitmap.GetHbitmap();
                    bitmap.Dispose();

                    // FromWidthAndHeight scales the screenshot to exactly aSize by aSize, e.g. a
                    // 1024x768 capture becomes 128x128 for aSize 128, so the aspect ratio is not
                    // kept.
                    ImageSource iBitmapSource = Imaging.CreateBitmapSourceFromHBitmap(
                                                                hBitmap,
                                                                IntPtr.Zero,
                                                                Int32Rect.Empty,
                                                                BitmapSizeOptions.FromWidthAndHeight(aSize, aSize));
                    NativeMethods.DeleteObject(hBitmap);
                    if (iBitmapSource != null)
                    {
                        // The host's original handle is released here, separately from the
                        // intermediate bitmap handle.
                        NativeMethods.DeleteObject(ptr);
                        BitmapSource iNative = iBitmapSource as BitmapSource;
                        if (iNative != null)
                        {
                            FormatConvertedBitmap newBitmap = new FormatConvertedBitmap(iNative, PixelFormats.Bgr32, null, 0);
                            if (newBitmap != null)
                            {
                                iBitmapSource = newBitmap;
                                iBitmapSource.Freeze();
                                return iBitmapSource;
                            }
                        }
                    }
                }
            }
            return null;
        }

        // System.Windows.Interop.IconHelper leaves icons behind!
        public static BitmapSource GetIcon(string aFile, int aSize)
        {
            if (Module.HostApplicationServices != null)
            {
                IntPtr ptr = Module.HostApplicationServices.GetIcon(aFile, aSize, aSize);
                if (ptr != IntPtr.Zero)
                {
                    // CreateBitmapSourceFromHIcon copies the icon, so the HICON can be destroyed
                    // straight afterwards; freezing makes the returned bitmap read-only.
                    BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(ptr, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    if (bitmapSource != null)
                    {
                        bitmapSource.Freeze();
                        NativeMethods.DestroyIcon(ptr);
                        return bitmapSource;
                    }
                }
            }
            return null;
        }

        public static ImageSource GetFileImage(string file, bool bLarge)
        {
            ImageSource iBitmapSource = null;
            // The cache key joins extension and size, e.g. "report.txt" with bLarge true gives
            // ".txt_True", so every file of one type shares one icon per size.
            string sKey = Path.GetExtension(file) + "_" + bLarge.ToString();
            if (mFileImages.TryGetValue(sKey, out iBitmapSource))
            {
                return iBitmapSource;
            }

            // Large means 32 pixels and small means 16; the host icon is tried first and the
            // Windows shell icon is only a fallback.
            iBitmapSource = GetIcon(file, bLarge ? 32 : 16);
            if (iBitmapSource != null)
            {
                mFileImages[sKey] = iBitmapSource;
            }
            else
            {
                SHFILEINFO fileInfo = new SHFILEINFO();
                // SHGetFileInfo fills hIcon with the shell icon for the file's type at the
                // requested size; the handle is destroyed once it has been copied into a
                // BitmapSource.
                NativeMethods.SHGetFileInfo(file, 0, ref fileInfo, (uint)Marshal.SizeOf(fileInfo), bLarge ? NativeMethods.SHGFI_ICON | NativeMethods.SHGFI_LARGEICON : NativeMethods.SHGFI_ICON | NativeMethods.SHGFI_SMALLICON);

                if (fileInfo.hIcon != IntPtr.Zero)
                {
                    iBitmapSource = Imaging.CreateBitmapSourceFromHIcon(fileInfo.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    NativeMethods.DestroyIcon(fileInfo.hIcon);
                    if (iBitmapSource != null)
                    {
                        mFileImages[sKey] = iBitmapSource;
                    }
                }
            }

            // Null when neither source produced an icon; nothing is cached in that case, so the
            // next call tries again.
            return iBitmapSource;
        }

        private static void InitSnoop()
        {
            // The load is attempted once; if Snoop.dll is missing from this assembly's folder,
            // false is recorded.
            if (!mbHasSnoop.HasValue)
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                if (assembly == null)
                    return;
                try
                {
                    mSnoopAssembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(assembly.Location), "Snoop.dll"));
                    mbHasSnoop = mSnoopAssembly != null;
                }
                catch (FileNotFoundException) { mbHasSnoop = false; }
            }
        }

        /// <summary>
        /// Depth-first search that checks the item itself before its children and returns the first
        /// match. Tags are compared case-insensitively under the current culture, children that are
        /// not MenuItems (such as separators) are skipped, and null means no match.
        /// </summary>
        public static MenuItem FindMenuItemByTag(MenuItem menuItem, string sTag)
        {
            // finds all menu items that are flagged with the specified tag value. e.g. search in contextmenu for thumbnail picker
            // this item itself is flagged
            string sItemTag = menuItem.Tag as string;
            if (sItemTag != null && String.Compare(sItemTag, sTag, true, CultureInfo.CurrentCulture) == 0)
            {
                return menuItem;
            }

            // search in children
            foreach (var item in menuItem.Items)
            {
                MenuItem menuSubItem = item as MenuItem;
                if (menuSubItem != null)
                {
                    MenuItem found = FindMenuItemByTag(menuSubItem, sTag);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Like the release, revision and product-name getters below, this returns an empty string
        /// without calling the host when Module.HostApplicationServices is null.
        /// </summary>
        public static string GetMacroTooltip(string aCommandId)
        {
            string tooltip = String.Empty;
            if (Module.HostApplicationServices != null)
            {
                tooltip = Module.HostApplicationServices.GetMacroTooltip(aCommandId);
            }

            return tooltip;
        }

        /// <summary>
        /// Obtains the Release part of the EldeVio version from the host application
        /// </summary>
        public static string GetRelease()
        {
            string release = String.Empty;
            if (Module.HostApplicationServices != null)
            {
                release = Module.HostApplicationServices.GetRelease();
            }

            return release;
        }

        public static string GetRevision()
        {
            string revision = String.Empty;
            if (Module.HostApplicationServices != null)
            {
                revision = Module.HostApplicationServices.GetRevision();
            }

            return revision;
        }

        public static string GetProductName()
        {
            string sName = String.Empty;
            if (Module.HostApplicationServices != null)
            {
                sName = Module.HostApplicationServices.GetProductName();
            }

            return sName;
        }
    }
}
