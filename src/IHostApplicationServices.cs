/*
 * Declares the services a host application provides to a ribbon user interface, including running,
 * helping with and enabling or checking commands by string id, native window controls, combo box
 * contents, images and icons, worksheet and recent-project lists, and product identity strings.
 * Methods that return lists write them into collections passed by the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZalmeVik
{
  public interface IHostApplicationServices
  {
        bool HandleCommand(string id);
        bool HelpCommand(string id);
        /// <summary>
        /// Overload that takes a numeric command id; isRibbonCommand is false when the caller omits
        /// it.
        /// </summary>
        bool HelpCommand(uint cmdId, bool isRibbonCommand = false);
        /// <summary>
        /// Both states come back through the ref parameters, so callers must pass already-assigned
        /// variables.
        /// </summary>
        bool EnableAndCheckCommand(string id, nint hwnd, ref bool aEnabled, ref bool aChecked);
        bool EnableCommand(string id, nint hwnd);
        bool CheckCommand(string id, nint hwnd);
        nint CreateHwndControl(string ctrlName, string id, nint hwnd);
        void DestroyHwndControl(nint hwnd);
        Autodesk.Internal.Windows.RibbonDock RibbonLocation { get; set; }
        bool LockStudyTabsState { get; set; }
        int GetComboItemCount(string id);
        bool ShouldUpdate(string id);
        Autodesk.Windows.RibbonItem GetComboItem(string id, int aPos);
        string GetSelectedItem(string id);
        void SetSelectedItem(string id, string aValue);
        Autodesk.Windows.RibbonToggleButton GetComboExItem(string id, int aPos);
        nint GetImage(string aFilename, int aWidth, int aHeight);
        nint GetIcon(string aFilename, int aWidth, int aHeight);
        string GetLockInfo(string aFilename);
        /// <summary>
        /// The collection is passed by ref, so an implementation may fill it or replace it.
        /// </summary>
        void GetWorksheetNames(ref Collection<string> aDocuments);
        void GetWorksheetIcons(ref Collection<nint> aIcons, List<int> aIndexes, int aSize);
        nint GetWorksheetScreenShot(int aIndex);
        void RemoveFromRecentProjectsList(int aIndex);
        void GetRecentProjectsList(ref Collection<string> aProjList);
        string GetMacroTooltip(string aCommandId);
        string GetRelease();
        string GetRevision();
        string GetProductName();
        void GetPairedParts(ref Collection<string> aDocuments);
  }
}
