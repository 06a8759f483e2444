/*
 * Shows sample Autodesk.Windows task dialogs, built either in code or from named entries of a
 * TaskDialogs.xaml resource. Each dialog is modal over a native owner window handle, and the id of
 * the pressed button is reported through EldeVioUtil.ShowMessage. InternetConnection wraps the
 * WinInet connection-state call.
 */
using System;
using Autodesk.Windows;

namespace ZalmeVik
{
    public static class TaskDialogs
    {
        /// <summary>
        /// Ids given to the two command-link buttons; ShowResult displays whichever id Show
        /// returns, so these tell the two choices apart.
        /// </summary>
        private const int ReplaceSheetsButtonId = 1001;
        private const int AppendSheetsButtonId = 1002;

        // An example that shows how to use the TaskDialog class that creates and shows a task dialog
        // by using code.
        public static void ShowUsingCode(IntPtr owner)
        {
            TaskDialog taskDialog = new TaskDialog()
            {
                MainInstruction = "One or more sheets are currently in the sheet list. What do you want to do? ",
                CommonButtons = TaskDialogCommonButtons.Cancel,
                DefaultButton = ReplaceSheetsButtonId,
                WindowTitle = "Publish - Load Sheet List",
                WidthInXP = 500,
                AllowDialogCancellation = true,
                MainIcon = TaskDialogIcon.Warning,
                FooterIcon = TaskDialogIcon.Error,
                EnableHyperlinks = true,
                ExpandedControlText = "Hide details",
                UseCommandLinks = true,
                CollapsedControlText = "Show details"
            };

            // With UseCommandLinks set, the text after the line break appears as the link's
            // explanatory second line.
            TaskDialogButton button = new TaskDialogButton { ButtonId = ReplaceSheetsButtonId, ButtonText = "Replace all sheets in the list\nThe sheets in the selected file will replace the sheets in the list." };
            taskDialog.Buttons.Add(button);

            button = new TaskDialogButton { ButtonId = AppendSheetsButtonId, ButtonText = "Append sheets\nThe sheets in the selected file will be added to the sheets in the list." };
            taskDialog.Buttons.Add(button);

            ShowResult(taskDialog.Show(owner));
        }

        // This example uses a resource dictionary to create the task dialog.
        public static void ShowUsingResources(IntPtr owner)
        {
            // we need to replace the resource placeholders with fraction and tolerance
            System.Collections.Generic.Dictionary<string, string> si18nTerms = new System.Collections.Generic.Dictionary<string, string>();
            si18nTerms.Add("ItemType1", "fractions");
            si18nTerms.Add("ItemType2", "tolerances");

            // The second argument selects the dialog entry in the resource file by key, and the
            // term dictionary supplies the words for its placeholders.
            TaskDialog taskDialog = TaskDialog.CreateFromFile(new Uri("/ZalmeVik;component/Resources/i18n/enu/TaskDialogs.xaml", UriKind.RelativeOrAbsolute), "AutoStackProperties", si18nTerms);

            // The callback receives notifications, such as hyperlink clicks, while the dialog is
            // open.
            taskDialog.Callback = new TaskDialogCallback(TaskDialogCallback);

            ShowResult(taskDialog.Show(owner));
        }

        public static void ShowHideableDialog1(IntPtr owner)
        {
            TaskDialog taskDialog = TaskDialog.CreateFromFile(
                new Uri("/ZalmeVik;component/Resources/i18n/enu/TaskDialogs.xaml", UriKind.RelativeOrAbsolute),
                "OpenHatchBoundary");

            ShowResult(taskDialog.Show(owner));
        }

        public static void ShowHideableDialog2(IntPtr owner)
        {
            TaskDialog taskDialog = TaskDialog.CreateFromFile(
                new Uri("/ZalmeVik;component/Resources/i18n/enu/TaskDialogs.xaml", UriKind.RelativeOrAbsolute),
                "UnsavedChanges");

            ShowResult(taskDialog.Show(owner));
        }

        public static void ShowHideableDialog3(IntPtr owner)
        {
            System.Collections.Generic.Dictionary<string, string> si18nTerms = new System.Collections.Generic.Dictionary<string, string>();
            si18nTerms.Add("ColorBookName", "PANTONE");

            TaskDialog taskDialog = TaskDialog.CreateFromFile(
                new Uri("/ZalmeVik;component/Resources/i18n/enu/TaskDialogs.xaml", UriKind.RelativeOrAbsolute),
                "MissingColorBook", si18nTerms);

            ShowResult(taskDialog.Show(owner));
        }

        public static void ShowHideableDialogSettingsDialog(IntPtr owner)
        {
            // this one is different, like showing a modal dialog
            HideableSettingsDialog hideableSettingsDialog = new HideableSettingsDialog();
            // The helper attaches the native owner handle to the WPF window before ShowDialog, so
            // the dialog stays above that host window.
            System.Windows.Interop.WindowInteropHelper windowInteropHelper = new System.Windows.Interop.WindowInteropHelper(hideableSettingsDialog);
            windowInteropHelper.Owner = owner;
            hideableSettingsDialog.ShowDialog();
        }

        // Shows the custom dialog result as integer in the UI
        private static void ShowResult(int nId)
        {
            EldeVioUtil.ShowMessage($"Task dialog result: Button Id: {nId}");
        }

        // Custom implementation of a callback function that reports clicked hyperlinks.
        private static bool TaskDialogCallback(ActiveTaskDialog dlg, TaskDialogCallbackArgs args, object obj)
        {
            // Only hyperlink clicks are reported, and every notification returns false.
            switch (args.Notification)
            {
                case TaskDialogNotification.HyperlinkClicked:
                    EldeVioUtil.ShowMessage("Hyperlink clicked");
                    break;
            }
            return false;
        }
    }

    public static class InternetConnection
    {
        /// <summary>
        /// WinInet export; the flags written to the out parameter are discarded and only the
        /// boolean result is used.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("WinInet.dll")]
        private static extern bool InternetGetConnectedState(out int aDescription, int aReservedValue);

        public static bool IsConnected()
        {
            int desc;
            return InternetGetConnectedState(out desc, 0);
        }
    }
}
