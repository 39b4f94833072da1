/*
 * Edits a disbursement abbreviation through two text boxes, a short code and a description, inside
 * a wizard panel that also serves repeated entry. ReadProperties copies an existing record into
 * the boxes and remembers its Id. ValidateUserInput checks the boxes and compares the code with
 * every stored abbreviation, and WriteProperties copies the text back. Save builds a fresh record
 * from the boxes for the repeated-entry form.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.Forms.DisbursementAbbreviationGui
{
	internal class DisbursementAbbreviationPanel : WizardPanel, IRepetitiveInputPanel
	{
		#region Private controls
		private FlatTextBox _textAbbreviation;
		private FlatTextBox _textDescription;
		#endregion
		
		/// <summary>
		/// Id of the record last read by ReadProperties, and Guid.Empty until then. The duplicate
		/// check in ValidateUserInput skips only a stored record with this Id.
		/// </summary>
		private Guid _abbreviationId = Guid.Empty;

		public DisbursementAbbreviationPanel()
		{
			// The first field sits two line heights down the panel.
			int y = 2 * this._lineHeight;

			// Boxes are added to the Enter-key list in on-screen order: abbreviation, then
			// description.
			this._enterKeyList = new EnterControlList();

			Label labelPhoneWork = GuiMethods.CreateLabel("Afkorting", 0, y);
			this._textAbbreviation = GuiMethods.CreateTextBox(this._x100, y, this._x50);
			this.Controls.Add(labelPhoneWork);
			this.Controls.Add(this._textAbbreviation);
			_enterKeyList.Add(_textAbbreviation);
			y += this._lineHeight;

            Label labelDescription = GuiMethods.CreateLabel("Omschrijving", 0, y);
            this._textDescription = GuiMethods.CreateTextBox(this._x100, y, this._x300);
            this.Controls.Add(labelDescription);
            this.Controls.Add(this._textDescription);
            _enterKeyList.Add(_textDescription);
		}
		
		#region WizardPanel interface
		public override void ReadProperties(IBusinessObject obj)
		{
			// Any object that is not a DisbursementAbbreviation, null included, leaves the boxes
			// and the remembered Id untouched.
			DisbursementAbbreviation disbursementAbbreviation = obj as DisbursementAbbreviation;
			if(disbursementAbbreviation == null)
				return;
			
			this._abbreviationId = disbursementAbbreviation.Id;
			this._textAbbreviation.Text = disbursementAbbreviation.Code;
			this._textDescription.Text = disbursementAbbreviation.Name;
		}
		
		public override void WriteProperties(IBusinessObject obj)
		{
			DisbursementAbbreviation disbursementAbbreviation = obj as DisbursementAbbreviation;
			if(disbursementAbbreviation == null)
				return;
			
			// Text is copied as typed, with no trimming; a space in the code is only warned about
			// in ValidateUserInput.
			disbursementAbbreviation.Code = this._textAbbreviation.Text;
			disbursementAbbreviation.Name = this._textDescription.Text;
		}
		
		public override DataValidation ValidateUserInput()
		{
			DataValidation validation = new DataValidation();
			
			// The three code checks exclude each other. An empty code gives an error, and a code
			// with a space gives a warning and skips the lookup. Only a code that passes both is
			// compared with the stored ones.
			if(this._textAbbreviation.TextLength == 0)
				validation.AddMessage("U heeft geen afkorting ingegeven.", DataValidationEnumeration.Error);
			else if(this._textAbbreviation.Text.Contains(" "))
				validation.AddMessage("De afkorting mag geen spatie bevatten.", DataValidationEnumeration.Warning);
			else
			{
                // Every stored abbreviation is read on each validation.
                DisbursementAbbreviationList abbreviations = new DisbursementAbbreviationList();
                abbreviations.ReadAll();

                foreach (DisbursementAbbreviation abbreviation in abbreviations)
                {
                    // The comparison ignores case, so typing 'km' matches a stored 'KM' and warns.
                    // The record with the remembered Id is the one being edited and never counts
                    // as its own duplicate.
                    if (abbreviation.Code.Equals(this._textAbbreviation.Text, StringComparison.OrdinalIgnoreCase)
                        && abbreviation.Id != this._abbreviationId)
                    {
                        validation.AddMessage("De afkorting " + abbreviation.Code + " is reeds in gebruik.", DataValidationEnumeration.Warning);
                        // Only the first clash is reported.
                        break;
                    }
				}
			}
			
			// Checked apart from the code checks, so one validation can carry two errors.
			if(this._textDescription.TextLength == 0)
				validation.AddMessage("U heeft geen omschrijving ingegeven.", DataValidationEnumeration.Error);
			
			return validation;
		}
		#endregion
		
		#region IRepetitiveInputPanel interface
		/// <summary>
		/// Empties both boxes for the next entry; the remembered Id is left as it is.
		/// </summary>
		public void Clean()
		{
			this._textAbbreviation.Text = string.Empty;
			this._textDescription.Text = string.Empty;
		}
		
		/// <summary>
		/// Writes the boxes into a new DisbursementAbbreviation, not the one ReadProperties saw. It
		/// is stored, and true returned, only when Validate().ShowMessages() returns true.
		/// </summary>
		public bool Save()
		{
            DisbursementAbbreviation disbursementAbbreviation = new DisbursementAbbreviation();
			this.WriteProperties(disbursementAbbreviation);
			
			if(disbursementAbbreviation.Validate().ShowMessages())
			{
				disbursementAbbreviation.Save();
				return true;
			}
			
			return false;
		}
		#endregion
	}
}
