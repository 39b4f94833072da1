/*
 * Panel for entering or editing a Tag: code, name, color and seven availability check boxes. The
 * constructor stacks the controls row by row and registers the text and check boxes in
 * _enterKeyList. ReadProperties and WriteProperties copy values between a Tag and the controls.
 * ValidateUserInput rejects an empty code, an empty name or no availability chosen. Clean and Save
 * serve the repeated-entry form, where Save builds a fresh Tag from the controls on each call.
 */
using System;
using Norlania.BusinessLogic;
using Norlania.GUI;
using SizeF=System.Drawing.SizeF;

using UriosCommon.BusinessLayer.Entities;
using Color=System.Drawing.Color;

namespace ZenvaVex.Forms.TagGui
{
	internal class TagPanel : WizardPanel, IRepetitiveInputPanel
	{
		#region Fields (10)

		private FlatTextBox _textCode;
		private FlatTextBox _textName;
		private Controls.SelectedColorControl _colorControl;
		private System.Windows.Forms.CheckBox _checkAvaliableForRelations;
		private System.Windows.Forms.CheckBox _checkAvaliableForCases;
		private System.Windows.Forms.CheckBox _checkAvaliableForActivities;
		private System.Windows.Forms.CheckBox _checkAvaliableForDisbursements;
		private System.Windows.Forms.CheckBox _checkAvaliableForInvoices;
		private System.Windows.Forms.CheckBox _checkAvaliableForReminders;
		private System.Windows.Forms.CheckBox _checkAvaliableForDeadlines;
        #endregion

		#region Constructors (1)

		public TagPanel() {
			// Running top offset of the next row; most rows add _lineHeight, while the color
			// control takes two.
			int tMarginNu = 0;
			// The order of the additions below sets the order of controls in this list; the color
			// control is not added.
			_enterKeyList = new EnterControlList();

			System.Windows.Forms.Label label = GuiMethods.CreateLabel("Code", 0, tMarginNu);
			// Inputs start at _x100, leaving the left column for the labels placed at x 0.
			_textCode = GuiMethods.CreateTextBox(_x100, tMarginNu, DpiAwareX(50));

			Controls.Add(label);
			Controls.Add(_textCode);
			_enterKeyList.Add(_textCode);

			tMarginNu += _lineHeight;
			System.Windows.Forms.Label label2 = GuiMethods.CreateLabel("Naam", 0, tMarginNu);
			_textName = GuiMethods.CreateTextBox(_x100, tMarginNu, _x300);

			Controls.Add(label2);
			Controls.Add(_textName);
			_enterKeyList.Add(_textName);

			tMarginNu += _lineHeight;

            // LeftTextControl lines the color input up with the text boxes at _x100.
            _colorControl = new Controls.SelectedColorControl("Kleur");
            _colorControl.LeftTextControl = _x100;
            _colorControl.Top = tMarginNu;
		    _colorControl.Left = 0;
		    _colorControl.Height = _lineHeight;
			Controls.Add(_colorControl);
            // Two rows are reserved although the color control's height is one row.
            tMarginNu += _lineHeight*2;

		    _checkAvaliableForRelations = GuiMethods.CreateCheckBox("Beschikbaar voor relaties", _x100, tMarginNu);
		    Controls.Add(_checkAvaliableForRelations);
			_enterKeyList.Add(_checkAvaliableForRelations);
            tMarginNu += _lineHeight;

		    _checkAvaliableForCases = GuiMethods.CreateCheckBox("Beschikbaar voor dossiers", _x100, tMarginNu);
		    Controls.Add(_checkAvaliableForCases);
			_enterKeyList.Add(_checkAvaliableForCases);
            tMarginNu += _lineHeight;

		    _checkAvaliableForActivities = GuiMethods.CreateCheckBox("Beschikbaar voor tijdregels", _x100, tMarginNu);
		    Controls.Add(_checkAvaliableForActivities);
			_enterKeyList.Add(_checkAvaliableForActivities);
            tMarginNu += _lineHeight;

		    _checkAvaliableForDisbursements = GuiMethods.CreateCheckBox("Beschikbaar voor verschotten", _x100, tMarginNu);
		    Controls.Add(_checkAvaliableForDisbursements);
			_enterKeyList.Add(_checkAvaliableForDisbursements);
            tMarginNu += _lineHeight;

		    _checkAvaliableForInvoices = GuiMethods.CreateCheckBox("Beschikbaar voor declaraties", _x100, tMarginNu);
		    Controls.Add(_checkAvaliableForInvoices);
			_enterKeyList.Add(_checkAvaliableForInvoices);
            tMarginNu += _lineHeight;

		    _checkAvaliableForReminders = GuiMethods.CreateCheckBox("Beschikbaar voor herinneringen", _x100, tMarginNu);
		    Controls.Add(_checkAvaliableForReminders);
			_enterKeyList.Add(_checkAvaliableForReminders);
            tMarginNu += _lineHeight;

		    _checkAvaliableForDeadlines = GuiMethods.CreateCheckBox("Beschikbaar voor agenda", _x100, tMarginNu);
		    Controls.Add(_checkAvaliableForDeadlines);
			_enterKeyList.Add(_checkAvaliableForDeadlines);
        }
		#endregion

		#region Methods (5)

		#region ICoupleDataPanel Members
		public override void ReadProperties(IBusinessObject obj)
		{
			// Objects that are not a Tag are ignored without error.
			var tag = obj as Tag;
			if (tag == null)
				return; 

			_textCode.Text = tag.Code;
			_textName.Text = tag.Name;

		    // A stored 0 leaves the color control's current selection as it is; any other value is
		    // read as an ARGB int.
		    if (tag.Color != 0)
		    {
		        var color = Color.FromArgb(tag.Color);
                _colorControl.SelectedColor = color;
		    }

            _checkAvaliableForRelations.Checked = tag.AvailableForRelations;
		    _checkAvaliableForCases.Checked = tag.AvailableForCases;
		    _checkAvaliableForActivities.Checked = tag.AvailableForActivities;
		    _checkAvaliableForDisbursements.Checked = tag.AvailableForDisbursements;
		    _checkAvaliableForInvoices.Checked = tag.AvailableForInvoices;
		    _checkAvaliableForReminders.Checked = tag.AvailableForReminders;
		    _checkAvaliableForDeadlines.Checked = tag.AvailableForDeadlines;
        }

		public override void WriteProperties(IBusinessObject obj)
		{
			var tag = obj as Tag;
			if (tag == null) return; 

			tag.Code = _textCode.Text;
			tag.Name = _textName.Text;
		    // Color is always written from the control, unlike ReadProperties, which skips a
		    // stored 0.
		    tag.Color = _colorControl.GetIntSelectedColor;

            tag.AvailableForRelations = _checkAvaliableForRelations.Checked;
		    tag.AvailableForCases = _checkAvaliableForCases.Checked;
		    tag.AvailableForActivities = _checkAvaliableForActivities.Checked;
		    tag.AvailableForDisbursements = _checkAvaliableForDisbursements.Checked;
		    tag.AvailableForInvoices = _checkAvaliableForInvoices.Checked;
		    tag.AvailableForReminders = _checkAvaliableForReminders.Checked;
		    tag.AvailableForDeadlines = _checkAvaliableForDeadlines.Checked;
        }

		public override DataValidation ValidateUserInput()
		{
			var dataValidation = new DataValidation();

			// Each failed rule adds a Fatal message; all rules are checked, so several messages
			// can come back together.
			if (_textCode.TextLength == 0) 
			{
				dataValidation.AddMessage(
					"U heeft geen code ingegeven.",
					DataValidationEnumeration.Fatal);
			}

			if (_textName.TextLength == 0) 
			{
				dataValidation.AddMessage(
					"U heeft geen naam ingegeven.",
					DataValidationEnumeration.Fatal);
			}

		    // At least one of the seven availability boxes must be checked.
		    if (!_checkAvaliableForRelations.Checked &&
		        !_checkAvaliableForCases.Checked &&
		        !_checkAvaliableForActivities.Checked &&
		        !_checkAvaliableForDisbursements.Checked &&
		        !_checkAvaliableForInvoices.Checked &&
		        !_checkAvaliableForReminders.Checked &&
		        !_checkAvaliableForDeadlines.Checked)
		    {
		        dataValidation.AddMessage(
		            "U heeft niet aangegeven voor welke soort gegevens dit nieuwe label beschikbaar moet zijn. " +
					Environment.NewLine +"Vink één of meer van de hokjes aan.",
		            DataValidationEnumeration.Fatal);
		    }


            return dataValidation;
		}
		#endregion
		#region IInputFormPanel Members
		/// <summary>
		/// Resets the text and check boxes between entries; the color control keeps its last
		/// choice.
		/// </summary>
		public void Clean() {
			_textCode.Text = string.Empty;
			_textName.Text = string.Empty;
		    _checkAvaliableForRelations.Checked = false;
		    _checkAvaliableForCases.Checked = false;
		    _checkAvaliableForActivities.Checked = false;
		    _checkAvaliableForDisbursements.Checked = false;
		    _checkAvaliableForInvoices.Checked = false;
		    _checkAvaliableForReminders.Checked = false;
		    _checkAvaliableForDeadlines.Checked = false;
        }

		public bool Save()
		{
			// A new Tag object on each call, never the one last read.
			Tag tag = new Tag();
			WriteProperties(tag);
			// The tag is saved only when Validate().ShowMessages() returns true; the return value
			// tells the form whether saving happened.
			if (tag.Validate().ShowMessages())
			{
				tag.Save();
				return true;
			}
			return false;
		}
		#endregion

		#endregion
	}
}
