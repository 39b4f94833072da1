/*
 * Opens an edit form for one retainer, given the record or its Id, with a single RetainerPanel tab
 * and a warning that depends on the retainer's state.
 */
using System;
using Norlania.BusinessLogic;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.RetainerGui
{
	/// <summary>
	/// Edit retainer form.
	/// </summary>
	internal class EditRetainer
	{
		#region Private fields
		EditForm _editForm;
		#endregion

		#region Constructors
		private EditRetainer()
		{
		}

		public EditRetainer(Guid id)
			: this(new Retainer(id))
		{
		}

		public EditRetainer(Retainer retainer)
		{
			this._editForm = new EditForm();
			this._editForm.Caption = "Voorschot bewerken";
			this._editForm.CaptionDeleteButton = "Verwijder voorschot";
			this._editForm.BusinessObject = retainer;
			this._editForm.AddTab("Voorschot", new RetainerPanel());
			
			// Checked before the invoice link, so a settled retainer shows only the stronger
			// warning, even if it has an InvoiceId. An unsettled one with a non-empty InvoiceId
			// gets the milder warning, and any other retainer gets none.
			if(retainer.IsSettled)
			{
				this._editForm.AddEditWarning("LET OP: Dit voorschot is reeds volledig verrekend. Het is zeer ongebruikelijk om deze nog te bewerken.");
			}
			else if(retainer.InvoiceId != Guid.Empty)
			{
				this._editForm.AddEditWarning("LET OP: Het is ongebruikelijk om voorschotten te bewerken.");
			}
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
