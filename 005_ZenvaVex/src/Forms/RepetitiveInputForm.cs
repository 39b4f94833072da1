/*
 * Runs a dialog that hosts one input panel and lets the user save entries one after another. The
 * constructor lays out a header strip at the top and a button strip at the bottom. The Panel
 * setter places the given panel between them and adds the save button to its Enter-key list, and
 * OnShown focuses the panel's first control. Each save validates, saves, counts, clears and
 * refocuses. The setter and the save handler cast the panel to IRepetitiveInputPanel directly,
 * while OnShown only tries the cast.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Norlania.GUI;

namespace ZenvaVex.Forms
{
    /// <summary>
    /// Enters new items one after another with one panel: "Opslaan" validates and saves the entry,
    /// then clears the panel for the next one; "Sluiten" ends the input. The panel is a
    /// WizardPanel that implements IRepetitiveInputPanel.
    /// </summary>
    internal class RepetitiveInputForm : UriosForm
    {
        private readonly Panel _panelHead = new Panel { Dock = DockStyle.Top };
        private readonly Label _labelHead = new Label { AutoSize = true, Font = MetroFonts.Header };
        private readonly Label _labelSaved = new Label { AutoSize = true };
        private readonly Panel _panelButtons = new Panel { Dock = DockStyle.Bottom };
        private readonly Button _buttonSave, _buttonClose;
        private WizardPanel _panel;
        private int _savedCount;

        public RepetitiveInputForm()
        {
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            ClientSize = new Size(_x500 + _x50, DpiAwareY(400));

            _panelHead.Height = 2 * _y25;
            _labelHead.Location = new Point(_x5, _y5);
            _panelHead.Controls.Add(_labelHead);

            _panelButtons.Height = _y25 + _y20;
            _panelButtons.Width = ClientSize.Width;
            _labelSaved.Location = new Point(_x10, _y10 + _y5);
            _buttonClose = GuiMethods.CreateButton("Sluiten", 0, _y10, Properties.Resources.cross);
            // Close is put against the right edge and Save to its left; both are anchored right,
            // so they stay there when the form is resized.
            _buttonClose.Left = ClientSize.Width - _buttonClose.Width - _x10;
            _buttonClose.Click += (sender, e) => Close();
            _buttonSave = GuiMethods.CreateButton("Opslaan", 0, _y10, Properties.Resources.disk);
            _buttonSave.Left = _buttonClose.Left - _buttonSave.Width - _x10;
            _buttonSave.Click += OnSaveClick;
            _buttonSave.Anchor = _buttonClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _panelButtons.Controls.AddRange(new Control[] { _labelSaved, _buttonSave, _buttonClose });
            // Setting CancelButton lets Escape close the form too.
            CancelButton = _buttonClose;

            Controls.Add(_panelButtons);
            Controls.Add(_panelHead);

            // In read-only mode (expired licence) nothing new may be entered.
            if (MainForm.Instance.ReadOnlyMode)
            {
                MessageBox.Show("Uw licentie is verlopen. U kunt geen nieuwe gegevens invoeren in Urios.", "Licentie is verlopen");
                _buttonSave.Enabled = false;
            }
        }

        public string Caption
        {
            get => _labelHead.Text;
            // Sets the window title and the header label to the same text.
            set => Text = _labelHead.Text = value;
        }

        public Color CaptionColor
        {
            get => _panelHead.BackColor;
            // Colours both the header and the button strips.
            set => _panelHead.BackColor = _panelButtons.BackColor = value;
        }

        public WizardPanel Panel
        {
            get => _panel;
            set
            {
                // Only the earlier panel is taken out of the form's controls before the new one is
                // placed.
                if (_panel != null) Controls.Remove(_panel);
                _panel = value;
                // The panel fills the space between the two strips, with _x20 side margins and
                // _y10 space below the header; anchoring on all sides lets it stretch with the
                // form.
                _panel.SetBounds(_x20, _panelHead.Height + _y10, ClientSize.Width - 2 * _x20, ClientSize.Height - _panelHead.Height - _panelButtons.Height - _y20);
                _panel.Anchor = UriosControl.AllAnchorStyles();
                ((IRepetitiveInputPanel)_panel).AddToEnterControlList(_buttonSave);
                Controls.Add(_panel);
                // Puts the panel on top of the docked strips in z-order.
                _panel.BringToFront();
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            (_panel as IRepetitiveInputPanel)?.FocusFirstControl();
        }

        private void OnSaveClick(object sender, EventArgs e)
        {
            var input = (IRepetitiveInputPanel)_panel;
            // Short-circuits: when ShowMessages returns false, Save is never called; when Save
            // returns false, the count and the panel's contents stay as they are so the user can
            // correct the entry.
            if (!input.ValidateUserInput().ShowMessages() || !input.Save()) return;

            _savedCount++;
            // For example, 1 gives "1 item opgeslagen" and 3 gives "3 items opgeslagen"; the count
            // lasts for the life of the form.
            _labelSaved.Text = _savedCount == 1 ? "1 item opgeslagen" : _savedCount + " items opgeslagen";
            input.Clean();
            input.FocusFirstControl();
        }
    }
}
