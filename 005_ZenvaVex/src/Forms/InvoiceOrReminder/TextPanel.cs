/*
 * Shows and edits the text of an IEditableLetter: date, subject, both references, introduction and
 * closing sentence. Controls are built in OnCreateControl rather than the constructor, so
 * ReadProperties may arrive before they exist. In that case it only stores the letter, and
 * OnCreateControl fills the boxes once it has built them. WriteProperties copies the boxes back
 * only into that same letter object. Two radio buttons choose between the standard closing
 * sentence and an editable one, and SetClosingSentence shows or hides the closing box to match.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using Norlania.GUI;

namespace ZenvaVex.Forms.InvoiceOrReminder
{
	internal class TextPanel : WizardPanel
	{
		#region Private fields
		/// <summary>
		/// Letter set by ReadProperties, and the only object WriteProperties will accept.
		/// </summary>
		private IEditableLetter _document;
		#endregion
		
		#region Private controls
		private Norlania.GUI.FlatTextBox _textDate;
		private Norlania.GUI.FlatTextBox _textConcerning;
		private Norlania.GUI.FlatTextBox _textOurReference;
		private Norlania.GUI.FlatTextBox _textYourReference;
		private Norlania.GUI.FlatTextBox _textIntroduction;
		private RadioButton _radioClosingDefault;
		private RadioButton _radioClosingEditable;
		private Norlania.GUI.FlatTextBox _textClosing;
		#endregion
		
		#region Constructors
		public TextPanel()
		{
		}
		#endregion
		
		#region Overrides
		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			
			// The field column starts at 120 scaled for screen DPI; the width comes from the base
			// panel's _x300.
			int x = DpiAwareX(120);
			int width = this._x300;
			int y = 0;
			
			Label labelDate = GuiMethods.CreateLabel("Datum", 0, y);
			this._textDate = GuiMethods.CreateTextBox(x, y, width);
			this._textDate.Type = Norlania.GUI.FlatTextBoxType.Date;
			this.Controls.Add(labelDate);
			this.Controls.Add(this._textDate);
			y += this._lineHeight;
			
			Label labelConcerning = GuiMethods.CreateLabel("Betreft", 0, y);
			this._textConcerning = GuiMethods.CreateTextBox(x, y, width);
			this.Controls.Add(labelConcerning);
			this.Controls.Add(this._textConcerning);
			y += this._lineHeight;
			
			Label labelOurRef = GuiMethods.CreateLabel("Ons kenmerk", 0, y);
			this._textOurReference = GuiMethods.CreateTextBox(x, y, width);
			this.Controls.Add(labelOurRef);
			this.Controls.Add(this._textOurReference);
			y += this._lineHeight;
			
			Label labelYourRef = GuiMethods.CreateLabel("Uw kenmerk", 0, y);
			this._textYourReference = GuiMethods.CreateTextBox(x, y, width);
			this.Controls.Add(labelYourRef);
			this.Controls.Add(this._textYourReference);
			y += this._lineHeight;
			
			Label labelIntro = GuiMethods.CreateLabel("Inleidende tekst", 0, y);
			// The introduction box is multi-line and 75 units high before DPI scaling, so the next
			// row is placed from its Bottom rather than one line height down.
			this._textIntroduction = GuiMethods.CreateTextBox(x, y, width, DpiAwareY(75));
			this._textIntroduction.MultiLine = true;
			this._textIntroduction.ScrollBars = ScrollBars.Vertical;
			this.Controls.Add(labelIntro);
			this.Controls.Add(this._textIntroduction);
			y = this._textIntroduction.Bottom + 5;
			
			Label labelClosing = GuiMethods.CreateLabel("Afsluitende tekst", 0, y);
			// Both radio buttons call the same handler on Click, and the closing box is placed
			// below them.
			this._radioClosingDefault = GuiMethods.CreateRadioButton("Gebruik standaard afsluitende zin", x, y, this._x300, this._y20);
			this._radioClosingDefault.Click += delegate { this.OnRadioClosingClicked(); };
			y = this._radioClosingDefault.Bottom + this._y5;
			this._radioClosingEditable = GuiMethods.CreateRadioButton("Laat mij de afsluitende zin bewerken", x, y, this._x300, this._y20);
			this._radioClosingEditable.Click += delegate { this.OnRadioClosingClicked(); };
			y = this._radioClosingEditable.Bottom + this._y5;
			this._textClosing = GuiMethods.CreateTextBox(x, y, width, DpiAwareY(75));
			this._textClosing.MultiLine = true;
			this.Controls.Add(labelClosing);
			this.Controls.Add(this._radioClosingDefault);
			this.Controls.Add(this._radioClosingEditable);
			this.Controls.Add(this._textClosing);
			
			// Covers the case where ReadProperties ran before the controls existed and returned
			// early.
			if(this._document != null)
				this.ReadProperties();
		}
		#endregion
		
		#region Private methods
		private void OnRadioClosingClicked()
		{
			this.SetClosingSentence();
		}
		
		private void SetClosingSentence()
		{
			// Choosing the editable option replaces the box text with GetClosingSentence() from
			// the letter, dropping anything typed there. The default option only hides the box and
			// keeps its text.
			if(this._radioClosingEditable.Checked)
			{
				this._textClosing.Text = this._document.GetClosingSentence();
				this._textClosing.Visible = true;
			}
			else
			{
				this._textClosing.Visible = false;
			}
		}
		#endregion
		
		#region Public methods
		public override void ReadProperties(IBusinessObject obj)
		{
			// Throws for null and for any object that is not an IEditableLetter.
			this._document = obj as IEditableLetter;
			if(this._document == null)
				throw new ArgumentNullException("obj", "The object to edit is null or not a Reminder.");
			
			// This indicates that the controls are not initialized yet, because OnCreateControl sets them.
			if(this._textConcerning == null)
				return;
			
			this.ReadProperties();
		}
		
		/// <summary>
		/// Needs both the letter and the controls to exist, which the callers check first. The
		/// radio states are set from IsDefaultClosingSentence before SetClosingSentence runs. That
		/// call may then replace the closing text just loaded with GetClosingSentence().
		/// </summary>
		protected void ReadProperties()
		{
			this._textDate.DateValue = this._document.Date;
			this._textConcerning.Text = this._document.Concerning;
			this._textOurReference.Text = this._document.OurReference;
			this._textYourReference.Text = this._document.YourReference;
			this._textIntroduction.Text = this._document.IntroducingSentence;
			this._textClosing.Text = this._document.ClosingSentence;
			this._radioClosingDefault.Checked = this._document.IsDefaultClosingSentence;
			this._radioClosingEditable.Checked = !this._document.IsDefaultClosingSentence;
			this.SetClosingSentence();
		}
		
		public override void WriteProperties(IBusinessObject obj)
		{
			// Because this class is used by multiple types of forms, the control will not be initialized
			// in some cases and one or two references will not be set. Do not continue if this is the case.
			if(this._document == null)
				return;
			// Without built controls there are no values to copy.
			if(this._textConcerning == null)
				return;
			
			// Check if the object to write to is the same object we read from
			if(obj != this._document)
				throw new ArgumentException("The object to write to is not the same object we read from.", "obj");
			
			// Write the properties
			this._document.Date = this._textDate.DateValue;
			this._document.Concerning = this._textConcerning.Text;
			this._document.OurReference = this._textOurReference.Text;
			this._document.YourReference = this._textYourReference.Text;
			this._document.IntroducingSentence = this._textIntroduction.Text;
			// The closing text is written even when the default option is chosen and the box is
			// hidden; IsDefaultClosingSentence records which option was picked.
			this._document.ClosingSentence = this._textClosing.Text;
			this._document.IsDefaultClosingSentence = this._radioClosingDefault.Checked;
		}
		#endregion
	}
}
