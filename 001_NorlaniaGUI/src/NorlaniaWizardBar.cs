/*
 * A wizard navigation strip whose Save, Next and Previous buttons raise events for the host form
 * to handle. Cancel closes the parent form directly. Sizes and x positions pass through DpiAwareX
 * and DpiAwareY, and every button is anchored top-right. On load it registers Cancel as the parent
 * form's CancelButton. On entry it focuses Next, or else Save.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Norlania.GUI.Properties;

namespace Norlania.GUI
{
    public class NorlaniaWizardBar : UriosControl
    {
        private Button buttonCancel;
        private Button buttonPrevious;
        private Button buttonNext;
        private Button buttonSave;

        public event EventHandler SaveClickedEvent;
        public event EventHandler NextClickedEvent;
        public event EventHandler PreviousClickedEvent;

        public NorlaniaWizardBar()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Before scaling, the 88-wide buttons sit 96 apart at 102, 198, 294 and 390. The last one
        /// ends at 478, inside the width of 485.
        /// </summary>
        private void InitializeComponent()
        {
            Size iButtonDimension = new Size(DpiAwareX(88), DpiAwareY(32));
            this.buttonSave         = new Button();
            this.buttonNext         = new Button();
            this.buttonPrevious     = new Button();
            this.buttonCancel       = new Button();
            this.SuspendLayout();
            //
            // buttonSave
            //
            this.buttonSave.Anchor              = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonSave.BackColor           = Color.FromArgb( 192, 255, 192);
            this.buttonSave.FlatStyle           = FlatStyle.Flat;
            this.buttonSave.Image               = Resources.accept;
            this.buttonSave.ImageAlign          = ContentAlignment.MiddleLeft;
            this.buttonSave.Location            = new Point(DpiAwareX(390), this._y5);
            this.buttonSave.Name                = "buttonSave";
            this.buttonSave.Size                = iButtonDimension;
            this.buttonSave.TabIndex            = 0;
            this.buttonSave.Text                = "Opslaan";
            this.buttonSave.TextImageRelation   = TextImageRelation.TextBeforeImage;
            this.buttonSave.UseVisualStyleBackColor = false;
            this.buttonSave.Click += new EventHandler(this.OnButtonSaveClick);
            //
            // buttonNext
            //
            this.buttonNext.Anchor              = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonNext.BackColor           = Color.FromArgb( 255, 224, 192);
            this.buttonNext.FlatStyle           = FlatStyle.Flat;
            this.buttonNext.Image               = Resources.arrow_right;
            this.buttonNext.ImageAlign          = ContentAlignment.MiddleLeft;
            this.buttonNext.Location            = new Point(DpiAwareX(294), this._y5);
            this.buttonNext.Name                = "buttonNext";
            this.buttonNext.Size                = iButtonDimension;
            this.buttonNext.TabIndex            = 1;
            this.buttonNext.Text                = "Volgende";
            this.buttonNext.TextImageRelation   = TextImageRelation.TextBeforeImage;
            this.buttonNext.UseVisualStyleBackColor = false;
            this.buttonNext.Click += new EventHandler(this.OnButtonNextClick);
            //
            // buttonPrevious
            //
            this.buttonPrevious.Anchor          = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonPrevious.BackColor       = Color.FromArgb( 255, 224, 192);
            this.buttonPrevious.FlatStyle       = FlatStyle.Flat;
            this.buttonPrevious.Image           = Resources.arrow_left;
            this.buttonPrevious.ImageAlign      = ContentAlignment.MiddleLeft;
            this.buttonPrevious.Location        = new Point(DpiAwareX(198), this._y5);
            this.buttonPrevious.Name            = "buttonPrevious";
            this.buttonPrevious.Size            = iButtonDimension;
            this.buttonPrevious.TabIndex        = 2;
            this.buttonPrevious.Text            = "Vorige";
            this.buttonPrevious.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.buttonPrevious.UseVisualStyleBackColor = false;
            this.buttonPrevious.Click += new EventHandler(this.OnButtonPreviousClick);
            //
            // buttonCancel
            //
            this.buttonCancel.Anchor            = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonCancel.BackColor         = Color.FromArgb( 255, 192, 192);
            this.buttonCancel.FlatStyle         = FlatStyle.Flat;
            this.buttonCancel.Image             = Resources.cross;
            this.buttonCancel.ImageAlign        = ContentAlignment.MiddleLeft;
            this.buttonCancel.Location          = new Point(DpiAwareX(102), this._y5);
            this.buttonCancel.Name              = "buttonCancel";
            this.buttonCancel.Size              = iButtonDimension;
            this.buttonCancel.TabIndex          = 3;
            this.buttonCancel.Text              = "Annuleren";
            this.buttonCancel.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.buttonCancel.UseVisualStyleBackColor = false;
            this.buttonCancel.Click += new EventHandler(this.OnButtonCancelClick);
            //
            // NorlaniaWizardBar
            //
            this.BackColor      = Color.FromArgb(224, 224, 224);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonNext);
            this.Controls.Add(this.buttonPrevious);
            this.Controls.Add(this.buttonCancel);
            this.Name           = "NorlaniaWizardBar";
            this.Size           = new Size(DpiAwareX(485), DpiAwareY(43));
            this.Enter += new EventHandler(this.OnNorlaniaWizardBarEnter);
            this.Load += new EventHandler(this.OnNorlaniaWizardBarLoad);
            this.ResumeLayout(false);
        }

        private void OnButtonNextClick(object sender, EventArgs e)
        {
            // With no subscriber the click does nothing.
            NextClickedEvent?.Invoke(this, new EventArgs() );
        }
        private void OnButtonPreviousClick(object sender, EventArgs e)
        {
            PreviousClickedEvent?.Invoke( this, new EventArgs() );
        }
        private void OnButtonCancelClick(object sender, EventArgs e)
        {
            this.ParentForm.Close();
        }
        private void OnButtonSaveClick(object sender, EventArgs e)
        {
            SaveClickedEvent?.Invoke(this, new EventArgs());
        }
        public Boolean SaveButtonEnabled
        {
            get
            {
                return this.buttonSave.Enabled;
            }
            set
            {
                this.buttonSave.Enabled = value;
            }
        }
        public Boolean NextButtonEnabled
        {
            get
            {
                return this.buttonNext.Enabled;
            }
            // Disabling also hides the button, while the getter reads only Enabled.
            set
            {
                this.buttonNext.Enabled = value;
                this.buttonNext.Visible = value;
            }
        }
        public Boolean PreviousButtonEnabled
        {
            get
            {
                return this.buttonPrevious.Enabled;
            }
            set
            {
                this.buttonPrevious.Enabled = value;
                this.buttonPrevious.Visible = value;
            }
        }
        /// <summary>
        /// Next takes priority. If both Next and Save are disabled, focus is left as it is.
        /// </summary>
        private void OnNorlaniaWizardBarEnter(object sender, EventArgs e)
        {
            if ( buttonNext.Enabled )
        	{
                buttonNext.Focus();
            }
            else if ( buttonSave.Enabled )
            {
                buttonSave.Focus();
            }
        }
        private void OnNorlaniaWizardBarLoad(object sender, EventArgs e)
        {
            // Once registered, Escape in the host form clicks buttonCancel and closes the form.
            if (this.ParentForm != null)
            {
                this.ParentForm.CancelButton = this.buttonCancel;
            }
        }
    }
}
