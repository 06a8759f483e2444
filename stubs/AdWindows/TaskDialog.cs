// Stand-in for the host's ribbon library (AdWindows): task dialogs shown as plain windows,
// the hideable dialog settings that they keep, and the plain windows that the ribbon's users open.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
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
    /// A task dialog. The stand-in shows its instruction, its content and its buttons in a plain
    /// window.
    /// </summary>
    public class TaskDialog
    {
        private const int mIdOk = 1;
        private const int mIdCancel = 2;

        // The id that Show returns for each common button, in the order they are shown.
        private static readonly Dictionary<TaskDialogCommonButtons, int> mCommonButtonIds = new Dictionary<TaskDialogCommonButtons, int>
        {
            { TaskDialogCommonButtons.Ok, mIdOk },
            { TaskDialogCommonButtons.Yes, 6 },
            { TaskDialogCommonButtons.No, 7 },
            { TaskDialogCommonButtons.Cancel, mIdCancel },
        };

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
        /// Shows the dialog with a button for each own button (the first line of its text) and
        /// each common button, or OK without any, and returns the id of the button pressed;
        /// closing the window returns Cancel's id.
        /// </summary>
        public int Show(IntPtr aOwner)
        {
            int result = mIdCancel;
            Window window = new Window { Title = this.WindowTitle ?? string.Empty, SizeToContent = SizeToContent.WidthAndHeight, MaxWidth = 600 };
            new WindowInteropHelper(window).Owner = aOwner;
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            void AddButton(int aId, string aText)
            {
                Button button = new Button { Content = aText, IsDefault = aId == this.DefaultButton, Margin = new Thickness(4), Padding = new Thickness(8, 2, 8, 2) };
                button.Click += (sender, e) => { result = aId; window.Close(); };
                buttons.Children.Add(button);
            }

            foreach (TaskDialogButton ownButton in this.mButtons)
            {
                AddButton(ownButton.ButtonId, (ownButton.ButtonText ?? string.Empty).Split('\n')[0]);
            }

            foreach (KeyValuePair<TaskDialogCommonButtons, int> common in mCommonButtonIds.Where(pair => this.CommonButtons.HasFlag(pair.Key)))
            {
                AddButton(common.Value, common.Key.ToString());
            }

            if (buttons.Children.Count == 0)
            {
                AddButton(mIdOk, TaskDialogCommonButtons.Ok.ToString());
            }

            string text = string.Join("\n\n", new string[] { this.MainInstruction, this.ContentText }.Where(part => !string.IsNullOrEmpty(part)));
            StackPanel content = new StackPanel { Margin = new Thickness(8) };
            content.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4) });
            content.Children.Add(buttons);
            window.Content = content;
            window.ShowDialog();
            return result;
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
