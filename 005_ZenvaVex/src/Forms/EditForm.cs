/*
 * Edit dialog for one business object, with a coloured header, an optional warning, tabs and a
 * bottom row of buttons. AddTab reads the object into each panel at once, so BusinessObject must
 * be set before any tab is added. Saving collects the validation of every panel and writes all
 * panels only once the messages are accepted, then saves and closes with OK. Delete does no work
 * of its own: it raises DeleteButtonClicked, and the form closes only when a handler sets
 * IsDeleted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer;

namespace ZenvaVex.Forms
{
    /// <summary>
    /// Edits one business object on one or more tabs. Each tab's panel reads the object when it is
    /// added; "Opslaan" validates every panel, writes them all back and saves the object. In
    /// wizard mode the panels share their changes while the user moves between tabs: the panel left
    /// writes into the object and the panel entered reads it again.
    /// </summary>
    internal class EditForm : UriosForm
    {
        /// <summary>
        /// Handlers receive the object's id and report back through IsDeleted.
        /// </summary>
        public delegate void DeleteClickedEventHandler(object sender, DeleteClickedEventArgs e);

        public class DeleteClickedEventArgs : EventArgs
        {
            /// <summary>
            /// The id is Guid.Empty when the object is not a BusinessObject.
            /// </summary>
            public DeleteClickedEventArgs(Guid id) { Id = id; }

            public Guid Id { get; }

            /// <summary>Set by the handler when the object was deleted; the form then closes.</summary>
            public bool IsDeleted { get; set; }
        }

        private readonly Panel _panelHead = new Panel { Dock = DockStyle.Top };
        private readonly Label _labelHead = new Label { AutoSize = true, Font = MetroFonts.Header };
        /// <summary>
        /// Stays hidden until AddEditWarning gives it text.
        /// </summary>
        private readonly Label _labelWarning = new Label { AutoSize = true, ForeColor = Color.DarkRed, Visible = false };
        private readonly Panel _panelButtons = new Panel { Dock = DockStyle.Bottom };
        /// <summary>
        /// Cancel sits at the right and Save to its left; Delete stays at the left and is hidden
        /// unless ShowDeleteButton is set.
        /// </summary>
        private readonly Button _buttonDelete, _buttonSave, _buttonCancel;
        /// <summary>
        /// Kept in the order the tabs were added, which is also the order of validation and
        /// writing.
        /// </summary>
        private readonly List<WizardPanel> _panels = new List<WizardPanel>();

        public event DeleteClickedEventHandler DeleteButtonClicked;

        public EditForm()
        {
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            ClientSize = new Size(_x500 + _x100, DpiAwareY(450));

            _panelHead.Height = 2 * _y25;
            _labelHead.Location = new Point(_x5, _y5);
            _panelHead.Controls.Add(_labelHead);
            // The warning sits just below the header; the tabs move down only when a warning is
            // added.
            _labelWarning.Location = new Point(_x10, _panelHead.Height + _y2);

            _panelButtons.Height = _y25 + _y20;
            _buttonDelete = GuiMethods.CreateButton("Verwijderen", _x10, _y10, _x150, Properties.Resources.delete);
            _buttonDelete.Visible = false;
            _buttonDelete.Click += OnDeleteClick;
            _buttonSave = GuiMethods.CreateButton("Opslaan", 0, _y10, Properties.Resources.disk);
            _buttonSave.Click += OnSaveClick;
            _buttonCancel = GuiMethods.CreateButton("Annuleren", 0, _y10, Properties.Resources.cross);
            _buttonCancel.DialogResult = DialogResult.Cancel;
            // The form is mostly shown without blocking (GuiMethods.ShowForm), where a dialog result alone does not close it.
            _buttonCancel.Click += (sender, e) => Close();
            // Anchored to the right, so both buttons stay in the corner when the form is resized.
            _buttonSave.Anchor = _buttonCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _panelButtons.Width = ClientSize.Width;
            _buttonCancel.Left = ClientSize.Width - _buttonCancel.Width - _x10;
            _buttonSave.Left = _buttonCancel.Left - _buttonSave.Width - _x10;
            _panelButtons.Controls.AddRange(new Control[] { _buttonDelete, _buttonSave, _buttonCancel });
            // Escape triggers the Cancel button.
            CancelButton = _buttonCancel;

            Tab = new NorlaniaTab();
            // The tabs fill the space between the header and the button row, with a margin of _x10
            // on each side.
            Tab.SetBounds(_x10, _panelHead.Height + _y10, ClientSize.Width - 2 * _x10, ClientSize.Height - _panelHead.Height - _panelButtons.Height - _y20);
            Tab.Anchor = UriosControl.AllAnchorStyles();
            Tab.TabChangedEvent += OnTabChanged;

            Controls.AddRange(new Control[] { Tab, _labelWarning, _panelButtons, _panelHead });
        }

        /// <summary>The tabs of the form.</summary>
        public NorlaniaTab Tab { get; }

        public int TabWidth
        {
            get => Tab.TabWidth;
            set => Tab.TabWidth = value;
        }

        /// <summary>The object edited; set it before the tabs are added.</summary>
        public IBusinessObject BusinessObject { get; set; }

        /// <summary>
        /// False by default: panels are then read only in AddTab and written only on save.
        /// </summary>
        public bool InWizardMode { get; set; }

        public string Caption
        {
            get => _labelHead.Text;
            // Sets the window title and the header text together.
            set => Text = _labelHead.Text = value;
        }

        public Color CaptionColor
        {
            get => _panelHead.BackColor;
            // The header and the button row always share one colour.
            set => _panelHead.BackColor = _panelButtons.BackColor = value;
        }

        public string CaptionDeleteButton
        {
            get => _buttonDelete.Text.Trim();
            // The leading space separates the text from the button's icon; the getter trims it off
            // again.
            set => _buttonDelete.Text = " " + value;
        }

        public bool ShowDeleteButton
        {
            get => _buttonDelete.Visible;
            set => _buttonDelete.Visible = value;
        }

        public void AddTab(string caption, WizardPanel panel)
        {
            _panels.Add(panel);
            panel.ReadProperties(BusinessObject);
            Tab.AddTab(new TabItem(caption, panel));
        }

        /// <summary>Shows a warning above the tabs, e.g. that editing this object is unusual.</summary>
        public void AddEditWarning(string warning)
        {
            // A second warning is added on a new line rather than replacing the first.
            _labelWarning.Text = string.IsNullOrEmpty(_labelWarning.Text) ? warning : _labelWarning.Text + Environment.NewLine + warning;
            // The width limit makes the auto-sized label wrap; a height of 0 leaves its height
            // free.
            _labelWarning.MaximumSize = new Size(ClientSize.Width - 2 * _x10, 0);
            _labelWarning.Visible = true;
            int shift = _labelWarning.PreferredHeight + _y5;
            // The tabs move down by the warning's height plus _y5. Their height is then recomputed
            // so the bottom stays _y10 above the button row.
            Tab.Top = _panelHead.Height + _y10 + shift;
            Tab.Height = ClientSize.Height - Tab.Top - _panelButtons.Height - _y10;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            (Tab.GetPanel(Tab.SelectedTab) as WizardPanel)?.FocusFirstControl();
        }

        private void OnTabChanged(object sender, TabChangedEventArgs e)
        {
            // The panel left writes first and the panel entered reads after, so changes on one tab
            // show on the next.
            if (!InWizardMode) return;
            (Tab.GetPanel(e.PreviousTab) as WizardPanel)?.WriteProperties(BusinessObject);
            (Tab.GetPanel(e.SelectedTab) as WizardPanel)?.ReadProperties(BusinessObject);
        }

        private void OnSaveClick(object sender, EventArgs e)
        {
            var validation = new DataValidation();
            // Every panel is checked before any message is shown, so all problems appear in one
            // report.
            foreach (WizardPanel panel in _panels)
                validation.AddDataValidation(panel.ValidateUserInput());
            if (!validation.ShowMessages()) return;

            // Panels are written only after every check passes, so a refused save leaves the
            // object untouched.
            foreach (WizardPanel panel in _panels)
                panel.WriteProperties(BusinessObject);
            BusinessObject.Save();
            // Closing is explicit, because the form can be shown without blocking.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void OnDeleteClick(object sender, EventArgs e)
        {
            var args = new DeleteClickedEventArgs((BusinessObject as BusinessObject)?.Id ?? Guid.Empty);
            DeleteButtonClicked?.Invoke(this, args);
            // With no handler attached, IsDeleted stays false and the form stays open.
            if (!args.IsDeleted) return;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
