/*
 * Opens an edit form for one third-party payment with a ThirdPartyPaymentPanel tab and a delete
 * button. A payment linked to an invoice payment gets a warning asking the user to confirm the
 * edit.
 */
using System;
using Norlania.BusinessLogic;
using ZenvaVex.Commands;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;

namespace ZenvaVex.Forms.ThirdPartyPaymentGui
{
	internal class EditThirdPartyPayment
	{
		#region Fields (1)
		private EditForm _editForm;
		#endregion

		#region Constructors (1)
		public EditThirdPartyPayment(Guid id) : this(new ThirdPartyPayment(id)) { }
		public EditThirdPartyPayment(ThirdPartyPayment thirdPartyPayment) {
			_editForm = new EditForm();
			_editForm.Caption = "Betaling bewerken";
			_editForm.CaptionColor = Global.ThirdPartyPaymentDarkColor;
			_editForm.CaptionDeleteButton = "Betaling verwijderen";
			_editForm.BusinessObject = thirdPartyPayment;
			if (!thirdPartyPayment.InvoicePaymentId.Equals(Guid.Empty)) {
				_editForm.AddEditWarning("LET OP: Deze derdengeldmutatie is verbonden met een betaling op een declaratie. Weet u heel " +
					"zeker dat u deze derdengeldmutatie wilt bewerken?");
			}
			// The handler, not the form, performs the delete and reports the outcome through
			// e.IsDeleted.
			_editForm.DeleteButtonClicked += OnEditFormDeleteButtonClicked;
			_editForm.ShowDeleteButton = true;
			_editForm.AddTab("Derdengeld", new ThirdPartyPaymentPanel());
		}
		#endregion

		#region Methods (2)

		// Private Methods (1) 

		private void OnEditFormDeleteButtonClicked(object sender, EditForm.DeleteClickedEventArgs e)
		{
			// Delete's result is not used; the record is read back by id instead.
			ThirdPartyPaymentCommands.Delete(e.Id);
			// test if it really is deleted
			ThirdPartyPaymentList thirdPartyPaymentList = new ThirdPartyPaymentList();
			thirdPartyPaymentList.ReadList(new ThirdPartyPaymentFilter {
				ThirdPartyPaymentIds = new[] {e.Id}
			});
			// IsDeleted is set only when the read-back finds no record with this id, so a delete
			// that left the row in place leaves the flag false.
			if (thirdPartyPaymentList.Count == 0)
			{
				e.IsDeleted = true;
			}
		}

		// Public Methods (1) 

		public void Show() {
			GuiMethods.ShowForm(_editForm);
		}
		#endregion
	}
}
