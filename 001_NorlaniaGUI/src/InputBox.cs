/*
 * A modal prompt that asks one question and hands back a typed value. The caller sets Question,
 * ValueType and optionally Value before showing it. OnInputBoxShown then configures and prefills
 * the text box. OK reads the box into Value according to ValueType and closes with
 * DialogResult.OK, while Cancel clears Value and closes with DialogResult.Cancel. Enter in the
 * text box acts as OK and Escape anywhere in the form acts as Cancel.
 */
using System;
using System.Windows.Forms;
using Norlania.GUI.Properties;
using Norlania.Library.Converters;

namespace Norlania.GUI
{
    public class InputBox : Form
    {
	    private CancelButton buttonCancel;
        private OkButton buttonOk;
        private System.Windows.Forms.Label labelCaption;
	    private FlatTextBox textValue;

        private Object _value        = null;
        private String _question     = "";
        private FlatTextBoxType _valueType = FlatTextBoxType.String;

        public InputBox()
        {
            //
            // The Form constructor
            //
            InitializeComponent();
            // This runs after InitializeComponent, so it overrides the TopMost = true set there.
            TopMost = false;
        }
        private void OnButtonOkClick(object sender, EventArgs e)
        {
            // The type stored in Value follows ValueType: text for String and unknown types,
            // IntegerValue for Integer, DecimalValue for the three decimal kinds, and DateValue
            // for Date and Time.
            switch (_valueType)
            {
                case FlatTextBoxType.String:
                    _value = textValue.Text;
                    break;
                case FlatTextBoxType.Integer:
                    _value = textValue.IntegerValue;
                    break;
                case FlatTextBoxType.Money:
                case FlatTextBoxType.Percentage:
                case FlatTextBoxType.OneDecimal:
                    _value = textValue.DecimalValue;
                    break;
                case FlatTextBoxType.Date:
                    _value = textValue.DateValue;
                    // An unknown date returns before DialogResult is set, so the dialog stays open
                    // for correction. Time gets no such check.
                    if(NorlaniaTypeConverter.IsDateUnknown((DateTime) _value))
                    {
                        MessageBox.Show("U heeft een niet geldige datum ingevoerd.");
                        return;
                    }
                    break;
                case FlatTextBoxType.Time:
                    _value = textValue.DateValue;
                    break;
                default:
                    _value = textValue.Text;
                    break;
            }
            DialogResult = DialogResult.OK;
            Close();
        }
        private void OnButtonCancelClick(object sender, EventArgs e)
        {
            // Null marks the cancel case, so a caller cannot mistake a prefilled value for an
            // answer.
            _value       = null;
            DialogResult = DialogResult.Cancel;
            Close();
        }
        public Object Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public FlatTextBoxType ValueType
        {
            get
            {
                return _valueType;
            }
            set
            {
                _valueType = value;
            }
        }

        public String Question
        {
            get
            {
                return _question;
            }
            set
            {
                _question = value;
            }
        }

        private void OnInputBoxShown(object sender, EventArgs e)
        {
            // This setup runs on Shown rather than in the constructor, so Question, ValueType and
            // Value assigned after construction still take effect.
            textValue.Type = _valueType;
            // With a null Value the box keeps its designer defaults.
            if (_value != null)
            {
                // These casts unbox, so Value must hold exactly the matching type: an Int32 for
                // Integer, a Decimal for the decimal kinds, and a DateTime for Date and Time. For
                // example, a boxed Int64 under Integer throws InvalidCastException. Unlisted types
                // leave the box untouched.
                switch (_valueType)
                {
                    case FlatTextBoxType.String:
                        textValue.Text = (String)_value;
                        break;
                    case FlatTextBoxType.Integer:
                        textValue.IntegerValue = (Int32)_value;
                        break;
                    case FlatTextBoxType.Money:
                    case FlatTextBoxType.Percentage:
                    case FlatTextBoxType.OneDecimal:
                        textValue.DecimalValue = (Decimal)_value;
                        break;
                    case FlatTextBoxType.Date:
                        textValue.DateValue = (DateTime)_value;
                        break;
                    case FlatTextBoxType.Time:
                        textValue.DateValue = (DateTime)_value;
                        break;
                }
            }
            labelCaption.Text = _question;
            // Selecting the prefill lets the first keystroke replace it.
            textValue.TextBox.SelectAll();
        }

        private void OnTextValueKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                buttonOk.Focus();
                // This runs OnButtonOkClick, which may keep the dialog open on an invalid date.
                buttonOk.PerformClick();
            }
        }

        private void OnInputBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // The form sees Escape while a child control has focus because KeyPreview is true.
                buttonCancel.PerformClick();
            }
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The shown code never assigns components, so only the base disposal does any work here.
        /// </summary>
        protected override void Dispose (bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose (disposing);
        }
        
        /// <summary>
        /// Button images come from the form's resources by their names.
        /// </summary>
        private void InitializeComponent()
        {
            // Resource manager for images on buttons.
        	System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InputBox));

            this.buttonCancel = new CancelButton();
            this.buttonOk     = new OkButton();
            this.textValue    = new FlatTextBox();
            this.labelCaption = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // buttonCancel
            //
            this.buttonCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonCancel.Image     = ((System.Drawing.Image)(resources.GetObject("buttonCancel.Image")));
            this.buttonCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonCancel.Location  = new System.Drawing.Point(168, 88);
            this.buttonCancel.Name      = "buttonCancel";
            this.buttonCancel.Size      = new System.Drawing.Size(88, 32);
            this.buttonCancel.TabIndex  = 2;
            this.buttonCancel.Text      = " Annuleren";
            this.buttonCancel.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.OnButtonCancelClick);
            //
            // buttonOk
            //
			this.buttonOk.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.buttonOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonOk.Image     = ((System.Drawing.Image)(resources.GetObject("buttonOk.Image")));
            this.buttonOk.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonOk.Location  = new System.Drawing.Point(262, 88);
            this.buttonOk.Name      = "buttonOk";
            this.buttonOk.Size      = new System.Drawing.Size(88, 32);
            this.buttonOk.TabIndex  = 1;
            this.buttonOk.Text      = " OK";
            this.buttonOk.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.OnButtonOkClick);
            //
            // textValue
            //
            this.textValue.AutoComplete = false;
            this.textValue.AutoCompleteList = null;
            this.textValue.BackColor    = System.Drawing.Color.White;
            this.textValue.DecimalValue = new decimal(new int[] {0, 0, 0, 0});
            this.textValue.IntegerValue = 0;
            this.textValue.Location     = new System.Drawing.Point(12, 62);
            this.textValue.MultiLine    = false;
            this.textValue.Name         = "textValue";
            this.textValue.Size         = new System.Drawing.Size(338, 20);
            this.textValue.TabIndex     = 0;
            this.textValue.Type         = FlatTextBoxType.String;
            this.textValue.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnTextValueKeyDown);
            //
            // labelCaption
            //
            this.labelCaption.Location  = new System.Drawing.Point(12, 9);
            this.labelCaption.Name      = "labelCaption";
            this.labelCaption.Size      = new System.Drawing.Size(336, 50);
            this.labelCaption.TabIndex  = 4;
            this.labelCaption.Text      = "caption ";
            //
            // InputBox
            //
            this.AutoScaleDimensions    = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode          = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize             = new System.Drawing.Size(360, 130);
            this.Controls.Add(this.labelCaption);
            this.Controls.Add(this.textValue);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle        = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview             = true;
            this.MaximizeBox            = false;
            this.MinimizeBox            = false;
            this.Name                   = "InputBox";
            this.ShowIcon               = false;
            this.ShowInTaskbar          = false;
            this.Text                   = "InputBox";
            this.TopMost                = true;
            this.Shown += new System.EventHandler(this.OnInputBoxShown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnInputBoxKeyDown);
            this.ResumeLayout(false);
        }
    }
}
