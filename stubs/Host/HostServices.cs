// Stand-in for the native desktop host's services: every command is enabled and writes its id to
// the console, and combos and recent projects come from small tables of its own.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Autodesk.Internal.Windows;
using Autodesk.Windows;

namespace ZalmeVik.Host
{
    internal class HostServices : IHostApplicationServices
    {
        private static readonly Dictionary<string, string[]> mComboEntries = new Dictionary<string, string[]>
        {
            { "ID_ViewDirection", new string[] { "Top", "Front", "Right", "Isometric" } },
            { "ID_Units", new string[] { "Metric", "English" } },
        };

        private readonly Dictionary<string, bool> mChecked = new Dictionary<string, bool>();
        private readonly Dictionary<string, string> mSelected = new Dictionary<string, string>();
        private readonly List<string> mRecentProjects;
        private readonly AssemblyName mAssemblyName = Assembly.GetExecutingAssembly().GetName();

        public HostServices(IEnumerable<string> aRecentProjects)
        {
            this.mRecentProjects = new List<string>(aRecentProjects);
        }

        public RibbonDock RibbonLocation { get; set; }

        public bool LockStudyTabsState { get; set; }

        /// <summary>
        /// Writes the command to the console; each run flips the command's checked state.
        /// </summary>
        public bool HandleCommand(string id)
        {
            Console.WriteLine(id);
            this.mChecked[id] = !this.CheckCommand(id, IntPtr.Zero);
            return true;
        }

        public bool HelpCommand(string id)
        {
            Console.WriteLine("Help: " + id);
            return true;
        }

        public bool HelpCommand(uint cmdId, bool isRibbonCommand = false)
        {
            Console.WriteLine("Help: " + cmdId);
            return true;
        }

        public bool EnableAndCheckCommand(string id, nint hwnd, ref bool aEnabled, ref bool aChecked)
        {
            aEnabled = this.EnableCommand(id, hwnd);
            aChecked = this.CheckCommand(id, hwnd);
            return true;
        }

        public bool EnableCommand(string id, nint hwnd)
        {
            return true;
        }

        public bool CheckCommand(string id, nint hwnd)
        {
            bool bChecked;
            return this.mChecked.TryGetValue(id, out bChecked) && bChecked;
        }

        public nint CreateHwndControl(string ctrlName, string id, nint hwnd)
        {
            return IntPtr.Zero;
        }

        public void DestroyHwndControl(nint hwnd)
        {
        }

        public int GetComboItemCount(string id)
        {
            string[] entries;
            return mComboEntries.TryGetValue(id, out entries) ? entries.Length : 0;
        }

        public bool ShouldUpdate(string id)
        {
            return mComboEntries.ContainsKey(id);
        }

        public RibbonItem GetComboItem(string id, int aPos)
        {
            RibbonButton button = new RibbonButton();
            button.Id = id;
            button.Text = mComboEntries[id][aPos];
            return button;
        }

        public RibbonToggleButton GetComboExItem(string id, int aPos)
        {
            RibbonToggleButton button = new RibbonToggleButton();
            button.Id = id;
            button.Text = mComboEntries[id][aPos];
            button.IsChecked = button.Text == this.GetSelectedItem(id);
            return button;
        }

        /// <summary>
        /// What SetSelectedItem last set for the combo, or an empty string.
        /// </summary>
        public string GetSelectedItem(string id)
        {
            string selected;
            return this.mSelected.TryGetValue(id, out selected) ? selected : string.Empty;
        }

        public void SetSelectedItem(string id, string aValue)
        {
            this.mSelected[id] = aValue;
        }

        public nint GetImage(string aFilename, int aWidth, int aHeight)
        {
            return IntPtr.Zero;
        }

        public nint GetIcon(string aFilename, int aWidth, int aHeight)
        {
            return IntPtr.Zero;
        }

        public string GetLockInfo(string aFilename)
        {
            return string.Empty;
        }

        public void GetWorksheetNames(ref Collection<string> aDocuments)
        {
        }

        public void GetWorksheetIcons(ref Collection<nint> aIcons, List<int> aIndexes, int aSize)
        {
        }

        public nint GetWorksheetScreenShot(int aIndex)
        {
            return IntPtr.Zero;
        }

        public void RemoveFromRecentProjectsList(int aIndex)
        {
            this.mRecentProjects.RemoveAt(aIndex);
        }

        public void GetRecentProjectsList(ref Collection<string> aProjList)
        {
            foreach (string project in this.mRecentProjects)
            {
                aProjList.Add(project);
            }
        }

        public string GetMacroTooltip(string aCommandId)
        {
            return string.Empty;
        }

        public string GetRelease()
        {
            return this.mAssemblyName.Version.ToString(2);
        }

        public string GetRevision()
        {
            return this.mAssemblyName.Version.ToString();
        }

        public string GetProductName()
        {
            return Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyProductAttribute>().Product;
        }

        public void GetPairedParts(ref Collection<string> aDocuments)
        {
        }
    }
}
