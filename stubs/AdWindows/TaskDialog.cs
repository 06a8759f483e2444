// Stand-in for the host's ribbon library (AdWindows): task dialogs shown as plain message boxes,
// the hideable dialog settings that they keep, and the plain windows that the ribbon's users open.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Autodesk.Windows
{
    public enum TaskDialogIcon
    {
        None,
        Information,
        Warning,
        Error,
    }

    [Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
    }

    public enum TaskDialogNotification
    {
        ButtonClicked,
        HyperlinkClicked,
    }

    /// <summary>
    /// A button of the dialog's own, with the id that Show returns when it is pressed.
    /// </summary>
    public class TaskDialogButton
    {
        public int ButtonId { get; set; }
        public string ButtonText { get; set; }
    }

    public class ActiveTaskDialog
    {
    }

    public class TaskDialogCallbackArgs
    {
        public TaskDialogNotification Notification { get; set; }
    }

    public delegate bool TaskDialogCallback(ActiveTaskDialog dialog, TaskDialogCallbackArgs args, object callbackData);

    /// <summary>
    /// The settings of dialogs that the user chose not to see again: each dialog's id and the
    /// button id it answers with. Save and Load write and read them as XML.
    /// </summary>
    public class HideableDialogSettings : Dictionary<string, int>
    {
        public string Save()
        {
            XElement state = new XElement("Dialogs", this.Select(pair => new XElement("Dialog", new XAttribute("Id", pair.Key), new XAttribute("Result", pair.Value))));
            return state.ToString(SaveOptions.DisableFormatting);
        }

        public void Load(string aState)
        {
            this.Clear();
            if (string.IsNullOrEmpty(aState))
            {
                return;
            }

            foreach (XElement node in XElement.Parse(aState).Elements("Dialog"))
            {
                this[(string)node.Attribute("Id")] = (int)node.Attribute("Result");
            }
        }
    }

    /// <summary>
    /// A task dialog. The stand-in shows its instruction and content in a message box.
    /// </summary>
    public class TaskDialog
    {
        private const int mIdOk = 1;
        private const int mIdCancel = 2;
        private static readonly HideableDialogSettings mHideableDialogSettings = new HideableDialogSettings();
        private readonly List<TaskDialogButton> mButtons = new List<TaskDialogButton>();

        public string WindowTitle { get; set; }
        public string MainInstruction { get; set; }
        public string ContentText { get; set; }
        public TaskDialogIcon MainIcon { get; set; }
        public TaskDialogIcon FooterIcon { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public int DefaultButton { get; set; }
        public bool AllowDialogCancellation { get; set; }
        public bool EnableHyperlinks { get; set; }
        public string ExpandedControlText { get; set; }
        public string CollapsedControlText { get; set; }
        public bool UseCommandLinks { get; set; }
        public int WidthInXP { get; set; }
        public List<TaskDialogButton> Buttons { get { return this.mButtons; } }
        public TaskDialogCallback Callback { get; set; }

        public static HideableDialogSettings HideableDialogSettingsDictionary { get { return mHideableDialogSettings; } }

        /// <summary>
        /// Shows the dialog and returns the id of the button pressed: Cancel's id when cancelled,
        /// else the default button, the first own button, or OK's id.
        /// </summary>
        public int Show(IntPtr aOwner)
        {
            string text = string.Join("\n\n", new string[] { this.MainInstruction, this.ContentText }.Where(part => !string.IsNullOrEmpty(part)));
            bool bCanCancel = this.AllowDialogCancellation || this.CommonButtons.HasFlag(TaskDialogCommonButtons.Cancel);
            if (MessageBox.Show(text, this.WindowTitle ?? string.Empty, bCanCancel ? MessageBoxButton.OKCancel : MessageBoxButton.OK) == MessageBoxResult.Cancel)
            {
                return mIdCancel;
            }

            if (this.DefaultButton != 0)
            {
                return this.DefaultButton;
            }

            return this.mButtons.Count > 0 ? this.mButtons[0].ButtonId : mIdOk;
        }

        public static TaskDialog CreateFromFile(Uri aUri, string aKey)
        {
            return CreateFromFile(aUri, aKey, null);
        }

        /// <summary>
        /// The dialog under aKey in the resource dictionary at aUri, with each %Name% in its title,
        /// instruction and content replaced by the term of that name.
        /// </summary>
        public static TaskDialog CreateFromFile(Uri aUri, string aKey, Dictionary<string, string> aTerms)
        {
            ResourceDictionary dialogs = new ResourceDictionary();
            dialogs.Source = aUri;
            TaskDialog dialog = (TaskDialog)dialogs[aKey];
            if (aTerms != null)
            {
                foreach (KeyValuePair<string, string> term in aTerms)
                {
                    string placeholder = "%" + term.Key + "%";
                    dialog.WindowTitle = dialog.WindowTitle?.Replace(placeholder, term.Value);
                    dialog.MainInstruction = dialog.MainInstruction?.Replace(placeholder, term.Value);
                    dialog.ContentText = dialog.ContentText?.Replace(placeholder, term.Value);
                }
            }

            return dialog;
        }
    }

    /// <summary>
    /// Lists the dialogs that the user chose not to see again.
    /// </summary>
    public class HideableSettingsDialog : Window
    {
        public HideableSettingsDialog()
        {
            ListBox list = new ListBox();
            list.ItemsSource = TaskDialog.HideableDialogSettingsDictionary.Keys;
            this.Title = "Hideable Dialogs";
            this.Content = list;
        }
    }

    /// <summary>
    /// Shows a panel source outside the ribbon; the stand-in draws nothing of it.
    /// </summary>
    public class PanelPreview : Control
    {
        public RibbonPanelSource Source { get; set; }
    }

    /// <summary>
    /// A floating frame window for ribbon panels.
    /// </summary>
    public class CustomFloatingFrame : Window
    {
        public void ShowWindow()
        {
            this.Show();
        }
    }
}
