// Stand-in for Ookii.Dialogs.WinForms: the task dialog (instruction, text, radio buttons, command buttons) as a WinForms form.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Ookii.Dialogs.WinForms
{
    public enum ButtonType { Custom, Ok, Yes, No, Cancel, Retry, Close }

    public enum TaskDialogButtonStyle { Standard, CommandLinks, CommandLinksNoIcon }

    public abstract class TaskDialogItem
    {
        private bool _enabled = true;

        internal Control Control { get; set; }

        public string Text { get; set; }

        /// <summary>May change while the dialog is shown.</summary>
        public bool Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                if (Control != null) Control.Enabled = value;
            }
        }
    }

    public class TaskDialogButton : TaskDialogItem
    {
        public TaskDialogButton() : this(ButtonType.Custom) { }

        public TaskDialogButton(string text) : this(ButtonType.Custom)
        {
            Text = text;
        }

        public TaskDialogButton(ButtonType type)
        {
            ButtonType = type;
            Text = StandardText(type);
        }

        public ButtonType ButtonType { get; }

        /// <summary>
        /// This stub gives the standard buttons fixed Dutch texts. The real task dialog leaves the
        /// text of standard buttons to Windows, in the system's language.
        /// </summary>
        private static string StandardText(ButtonType type)
        {
            switch (type)
            {
                case ButtonType.Ok: return "OK";
                case ButtonType.Yes: return "Ja";
                case ButtonType.No: return "Nee";
                case ButtonType.Cancel: return "Annuleren";
                case ButtonType.Retry: return "Opnieuw";
                case ButtonType.Close: return "Sluiten";
                default: return string.Empty;
            }
        }
    }

    public class TaskDialogRadioButton : TaskDialogItem
    {
        private bool _checked;

        public bool Checked
        {
            get => _checked;
            set
            {
                _checked = value;
                if (Control is RadioButton radio) radio.Checked = value;
            }
        }
    }

    public class TaskDialogItemClickedEventArgs : CancelEventArgs
    {
        public TaskDialogItemClickedEventArgs(TaskDialogItem item)
        {
            Item = item;
        }

        public TaskDialogItem Item { get; }
    }

    /// <summary>
    /// ShowDialog returns the button the user clicked. Closing the window without a click returns
    /// the Cancel button when there is one, otherwise null.
    /// </summary>
    public class TaskDialog : Component
    {
        public Collection<TaskDialogButton> Buttons { get; } = new Collection<TaskDialogButton>();
        public Collection<TaskDialogRadioButton> RadioButtons { get; } = new Collection<TaskDialogRadioButton>();
        public TaskDialogButtonStyle ButtonStyle { get; set; }
        public string WindowTitle { get; set; }
        public string MainInstruction { get; set; }
        public string Content { get; set; }

        public event EventHandler<TaskDialogItemClickedEventArgs> RadioButtonClicked;

        public TaskDialogButton ShowDialog() => ShowDialog(null);

        public TaskDialogButton ShowDialog(IWin32Window owner)
        {
            if (Buttons.Count == 0) throw new InvalidOperationException("A task dialog needs at least one button.");
            TaskDialogButton result = null;
            using (Form form = CreateForm(button => result = button))
            {
                try
                {
                    if (owner == null) form.ShowDialog(); else form.ShowDialog(owner);
                }
                finally
                {
                    foreach (TaskDialogItem item in Buttons.Cast<TaskDialogItem>().Concat(RadioButtons)) item.Control = null;
                }
            }
            return result ?? Buttons.FirstOrDefault(b => b.ButtonType == ButtonType.Cancel);
        }

        private Form CreateForm(Action<TaskDialogButton> setResult)
        {
            bool commandLinks = ButtonStyle != TaskDialogButtonStyle.Standard;
            var form = new Form
            {
                Text = WindowTitle ?? string.Empty,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MinimizeBox = false,
                MaximizeBox = false,
                ShowInTaskbar = false,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(12),
            };
            var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, WrapContents = false, Dock = DockStyle.Fill };
            const int width = 460;

            if (!string.IsNullOrEmpty(MainInstruction))
            {
                panel.Controls.Add(new Label
                {
                    Text = MainInstruction, AutoSize = true, MaximumSize = new Size(width, 0), UseMnemonic = false,
                    ForeColor = Color.FromArgb(0, 51, 153), Font = new Font(form.Font.FontFamily, 12f), Margin = new Padding(0, 0, 0, 8),
                });
            }
            if (!string.IsNullOrEmpty(Content))
            {
                panel.Controls.Add(new Label { Text = Content, AutoSize = true, MaximumSize = new Size(width, 0), UseMnemonic = false, Margin = new Padding(0, 0, 0, 8) });
            }
            foreach (TaskDialogRadioButton radioButton in RadioButtons)
            {
                var radio = new RadioButton { Text = radioButton.Text, Checked = radioButton.Checked, Enabled = radioButton.Enabled, AutoSize = true, UseMnemonic = false };
                TaskDialogRadioButton item = radioButton;
                radio.CheckedChanged += (sender, e) =>
                {
                    item.Checked = radio.Checked;
                    if (radio.Checked) RadioButtonClicked?.Invoke(this, new TaskDialogItemClickedEventArgs(item));
                };
                radioButton.Control = radio;
                panel.Controls.Add(radio);
            }

            var buttonPanel = new FlowLayoutPanel
            {
                FlowDirection = commandLinks ? FlowDirection.TopDown : FlowDirection.RightToLeft,
                AutoSize = true, WrapContents = false, Margin = new Padding(0, 8, 0, 0),
                MinimumSize = commandLinks ? Size.Empty : new Size(width, 0),
            };
            var buttons = commandLinks ? Buttons.ToList() : Buttons.Reverse().ToList();
            foreach (TaskDialogButton taskDialogButton in buttons)
            {
                var button = new Button { Text = taskDialogButton.Text, Enabled = taskDialogButton.Enabled, AutoSize = true, UseMnemonic = false };
                // This stub imitates command links with flat buttons that start with an arrow. The
                // real task dialog shows the native Windows command-link buttons.
                if (commandLinks)
                {
                    button.Text = "\u2192  " + taskDialogButton.Text;
                    button.TextAlign = ContentAlignment.MiddleLeft;
                    button.FlatStyle = FlatStyle.Flat;
                    button.FlatAppearance.BorderSize = 0;
                    button.MinimumSize = new Size(width, 36);
                    button.ForeColor = Color.FromArgb(0, 51, 153);
                }
                TaskDialogButton item = taskDialogButton;
                button.Click += (sender, e) =>
                {
                    setResult(item);
                    form.DialogResult = DialogResult.OK;
                };
                taskDialogButton.Control = button;
                buttonPanel.Controls.Add(button);
                if (item.ButtonType == ButtonType.Cancel) form.CancelButton = button;
            }
            panel.Controls.Add(buttonPanel);
            form.Controls.Add(panel);
            return form;
        }
    }
}
