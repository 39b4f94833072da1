/*
 * Hosts one step panel at a time between a fixed header (the wizard caption and the step's
 * caption) and a bottom bar with "Vorige" and "Sluiten". The form itself never decides which step
 * comes next: "Vorige" only raises PreviousClicked, and the owner answers by assigning a new
 * CurrentPanel. Assigning CurrentPanel takes the old step off the form, then sizes the new step to
 * fill the space between the header and the button bar and gives it focus.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Norlania.GUI;

namespace ZenvaVex.Forms
{
    /// <summary>
    /// The window of a path wizard: a caption, the current step's panel, and a "Vorige" button
    /// that raises PreviousClicked. The steps move on themselves (their OkClicked).
    /// </summary>
    internal class PathWizardForm : UriosForm
    {
        private readonly Panel _panelHead = new Panel { Dock = DockStyle.Top };
        private readonly Label _labelHead = new Label { AutoSize = true, Font = MetroFonts.Header };
        private readonly Label _labelStep = new Label { AutoSize = true };
        private readonly Panel _panelButtons = new Panel { Dock = DockStyle.Bottom };
        private readonly Button _buttonPrevious, _buttonClose;
        private PathWizardPanel _currentPanel;

        public event EventHandler PreviousClicked;

        public PathWizardForm()
        {
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            // ClientSize must be set before the close button below is created, because that
            // button's x position is taken from ClientSize.Width.
            ClientSize = new Size(_x500 + _x100, DpiAwareY(500));
            Icon = Properties.Resources.zenvavex;
            ShowIcon = false;

            // Leaves room for the header label at _y5 and for the step label, which starts at 2 *
            // _y25 + _y2.
            _panelHead.Height = 2 * _y25 + _y20;
            _labelHead.Location = new Point(_x5, _y5);
            _labelStep.Location = new Point(_x10, 2 * _y25 + _y2);
            _panelHead.Controls.AddRange(new Control[] { _labelHead, _labelStep });

            _panelButtons.Height = _y25 + _y20;
            _buttonPrevious = GuiMethods.CreateButton("Vorige", _x10, _y10);
            _buttonPrevious.Click += (sender, e) => PreviousClicked?.Invoke(this, e);
            // Placed _x10 from the right edge; the right anchor keeps it there when the window is
            // resized.
            _buttonClose = GuiMethods.CreateButton("Sluiten", ClientSize.Width - _x100 - _x10, _y10, Properties.Resources.cross);
            _buttonClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _buttonClose.Click += (sender, e) => Close();
            _panelButtons.Controls.AddRange(new Control[] { _buttonPrevious, _buttonClose });
            // Escape acts as the close button.
            CancelButton = _buttonClose;

            Controls.Add(_panelButtons);
            Controls.Add(_panelHead);
        }

        public string Caption
        {
            get => _labelHead.Text;
            // Sets the window title and the header label together.
            set => Text = _labelHead.Text = value;
        }

        public Color CaptionColor
        {
            get => _panelHead.BackColor;
            // The header bar and the button bar always share one colour.
            set => _panelHead.BackColor = _panelButtons.BackColor = value;
        }

        public bool PreviousButtonEnabled
        {
            get => _buttonPrevious.Enabled;
            set => _buttonPrevious.Enabled = value;
        }

        /// <summary>The step shown; the one before is only taken off the form (the wizard may show it again).</summary>
        public PathWizardPanel CurrentPanel
        {
            get => _currentPanel;
            set
            {
                // Re-assigning the step that is already shown skips the removal and only lays it
                // out again.
                if (_currentPanel != null && _currentPanel != value) Controls.Remove(_currentPanel);
                _currentPanel = value;
                // The value is stored before it is used here, so a null panel must never be
                // assigned.
                _labelStep.Text = value.Caption;
                // The step sits _x20 in from each side and _y10 below the header; the _y20 taken
                // off the height is that _y10 plus an equal gap above the button bar.
                value.SetBounds(_x20, _panelHead.Height + _y10, ClientSize.Width - 2 * _x20, ClientSize.Height - _panelHead.Height - _panelButtons.Height - _y20);
                value.Anchor = UriosControl.AllAnchorStyles();
                value.Visible = true;
                Controls.Add(value);
                // The step is not docked, so it is brought in front of the docked bars it may
                // overlap.
                value.BringToFront();
                value.FocusFirstControl();
            }
        }
    }
}
