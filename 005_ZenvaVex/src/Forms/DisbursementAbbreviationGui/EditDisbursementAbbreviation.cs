/*
 * Opens an edit form for one disbursement abbreviation, given either the record or its Id, with a
 * single tab holding DisbursementAbbreviationPanel and the disbursement caption colour; Show
 * displays it.
 */
using System;
using Norlania.BusinessLogic;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.DisbursementAbbreviationGui
{
	/// <summary>
	/// Edit disbursement abbreviation form.
	/// </summary>
	internal class EditDisbursementAbbreviation
	{
		#region Private fields
		EditForm _editForm;
		#endregion

		#region Constructors
		/// <summary>
		/// Private, so an instance always comes with a record to edit.
		/// </summary>
		private EditDisbursementAbbreviation()
		{
		}

		/// <summary>
		/// Builds the record from the Id and passes it on to the record constructor.
		/// </summary>
		public EditDisbursementAbbreviation(Guid id)
			: this(new DisbursementAbbreviation(id))
		{
		}

        public EditDisbursementAbbreviation(DisbursementAbbreviation abbreviation)
        {
            this._editForm = new EditForm();
            this._editForm.Caption = "Afkorting voor verschot bewerken";
            this._editForm.CaptionColor = Global.DisbursementColor;
            this._editForm.CaptionDeleteButton = "Verwijder afkorting";
            this._editForm.BusinessObject = abbreviation;
            this._editForm.AddTab("Afkorting", new DisbursementAbbreviationPanel());
        }
		#endregion

		#region Public methods
		public void Show()
		{
			GuiMethods.ShowForm(this._editForm);
		}
		#endregion
	}
}
