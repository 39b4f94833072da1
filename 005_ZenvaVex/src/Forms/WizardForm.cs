/*
 * Frame for a step-by-step wizard: a coloured header with the caption at the top, a bar with
 * previous, next and save buttons at the bottom, and one WizardPanel at a time between them.
 * Clicks on the bar are passed on as the form's own events, so the caller advances steps and sets
 * CurrentPanel. The button-enabled properties let the caller switch the bar's buttons per step.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Norlania.GUI;

namespace ZenvaVex.Forms
{
    internal class WizardForm : UriosForm
    {
        private Label _labelHead;
        private Panel _panelHead;
        private NorlaniaWizardBar _wizardBar;
        private WizardPanel _currentPanel;

        /// <summary>
        /// Makes the first-control focus in OnActivated happen only on the first activation.
        /// </summary>
        private bool _activated;

        /// <summary>
        /// In read-only mode, shows the licence message and closes. Save and previous start
        /// disabled, while InitializeComponent enables all three buttons.
        /// </summary>
        public WizardForm()
        {
        	InitializeComponent();
            if (MainForm.Instance.ReadOnlyMode) {
                MessageBox.Show(
                    "Uw licentie is verlopen. U kunt geen nieuwe gegevens invoeren in Urios.",
                    "Licentie is verlopen");
            	Close(); 
            }
            _wizardBar.SaveButtonEnabled = false;
            _wizardBar.PreviousButtonEnabled = false;			
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (_currentPanel!=null && !_activated)
            {
                _currentPanel.FocusFirstControl();
                _activated = true;
            }
        }

        public string Caption
        {
            get => _labelHead.Text;
            set
            {
                _labelHead.Text = value;
                Text = value;
            }
        }

        public Color CaptionColor
        {
            get => _panelHead.BackColor;
            // One colour is applied to both the header and the bar; the getter reads the header.
            set => _panelHead.BackColor = _wizardBar.BackColor = value;
        }

        /// <summary>
        /// Swaps the visible step: removes the old panel and fills the space between header and bar
        /// with the new one. Its height is client height minus bar height, minus its own top
        /// (header bottom plus 10 scaled), minus 10 scaled. Anchoring on all sides keeps that fit
        /// when the form resizes.
        /// </summary>
        public WizardPanel CurrentPanel
        {
            get => _currentPanel;
            set
            {
                Controls.Remove(_currentPanel);
                _currentPanel = value;
                _currentPanel.Top = _panelHead.Bottom + DpiAwareX(10);
                _currentPanel.Left = DpiAwareX(20);
                _currentPanel.Width = ClientSize.Width - DpiAwareX(40);
                _currentPanel.Height = ClientSize.Height - _wizardBar.Height - _currentPanel.Top - DpiAwareY(10);
                _currentPanel.Visible = true;
                _currentPanel.Anchor = AnchorStyles.Top| AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                _currentPanel.AddToEnterControlList(_wizardBar);
                Controls.Add(_currentPanel);
                _currentPanel.FocusFirstControl();
            }
        }

        public bool SaveButtonEnabled
        {
            get => _wizardBar.SaveButtonEnabled;
            set => _wizardBar.SaveButtonEnabled = value;
        }
        public bool NextButtonEnabled
        {
            get => _wizardBar.NextButtonEnabled;
            set => _wizardBar.NextButtonEnabled = value;
        }
        public bool PreviousButtonEnabled
        {
            get => _wizardBar.PreviousButtonEnabled;
            set => _wizardBar.PreviousButtonEnabled = value;
        }
        
        public event EventHandler PreviousClickedEvent;
        public event EventHandler NextClickedEvent;
        public event EventHandler SaveClickedEvent;

        private void PreviousClicked(object sender, EventArgs e)
        {
            PreviousClickedEvent?.Invoke(sender, e);
        }

        private void SaveClicked(object sender, EventArgs e)
        {
            SaveClickedEvent?.Invoke(sender, e);
        }


        private void NextClicked(object sender, EventArgs e)
        {
            FireNextClick();
        }

        /// <summary>
        /// Lets code trigger the next step without a click. It sends this form and null args, while
        /// previous and save forward the bar's sender and args.
        /// </summary>
        public void FireNextClick()
        {
            NextClickedEvent?.Invoke(this, null);
        }

        private void InitializeComponent()
        {
            this._labelHead = new Label();
            this._panelHead = new Panel();
            this._wizardBar = new NorlaniaWizardBar();
            this._panelHead.SuspendLayout();
            this.SuspendLayout();
            // 
            // _labelHead
            // 
            this._labelHead.AutoSize = true;
            this._labelHead.Font = MetroFonts.Header; 
            this._labelHead.Location = new System.Drawing.Point(_x5, _y5);
            this._labelHead.Name = "_labelHead";
            this._labelHead.TabIndex = 0;
            this._labelHead.Text = "Nieuw dossier invoeren";
            // 
            // _panelHead
            // 
            this._panelHead.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this._panelHead.Controls.Add(this._labelHead);
            this._panelHead.Dock = System.Windows.Forms.DockStyle.Top;
            this._panelHead.Location = new System.Drawing.Point(0, 0);
            this._panelHead.Name = "_panelHead";
            this._panelHead.Height = 2 * _y25; 
            this._panelHead.TabIndex = 1;
            // 
            // _wizardBar
            // 
            this._wizardBar.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this._wizardBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._wizardBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this._wizardBar.Location = new System.Drawing.Point(0, 370);
            this._wizardBar.Name = "_wizardBar";
            this._wizardBar.NextButtonEnabled = true;
            this._wizardBar.PreviousButtonEnabled = true;
            this._wizardBar.SaveButtonEnabled = true;
            this._wizardBar.Height = 2 * _y25; 
            this._wizardBar.TabIndex = 7;
            this._wizardBar.SaveClickedEvent += new EventHandler(SaveClicked);
            this._wizardBar.NextClickedEvent += new EventHandler(NextClicked);
            this._wizardBar.PreviousClickedEvent += new EventHandler(PreviousClicked);
            // 
            // WizardForm
            // 
            this.ClientSize = new System.Drawing.Size(_x500, DpiAwareY(450));
            this.Controls.Add(this._wizardBar);
            this.Controls.Add(this._panelHead);
            this.Icon = ZenvaVex.Properties.Resources.zenvavex;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WizardForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.WindowsDefaultLocation;
            this.Text = "Nieuw dossier invoeren";
            this._panelHead.ResumeLayout(false);
            this._panelHead.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
