/*
 * Builds an EditForm for one disbursement, with a details tab and a labels tab. The delete button
 * and an edit warning depend on whether the disbursement is billed. The business object is
 * assigned before the tabs are added, because AddTab reads the object into each panel at once.
 * Show opens the prepared form.
 */
using System;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.DisbursementGui
{
    /// <summary>Editing one disbursement: its details and its labels; "Verwijder verschot" deletes it when its validation allows.</summary>
    internal class EditDisbursement
    {
        private readonly EditForm _editForm;

        /// <summary>
        /// Loads the disbursement by id, then follows the same path as a given object.
        /// </summary>
        public EditDisbursement(Guid id) : this(new Disbursement(id))
        {
        }

        public EditDisbursement(Disbursement disbursement)
        {
            _editForm = new EditForm();
            _editForm.Caption = "Verschot bewerken";
            _editForm.CaptionColor = Global.DisbursementColor;
            _editForm.CaptionDeleteButton = "Verwijder verschot";
            // A billed disbursement cannot be deleted from this form.
            _editForm.ShowDeleteButton = !disbursement.IsBilled;
            _editForm.BusinessObject = disbursement;
            _editForm.DeleteButtonClicked += (sender, e) =>
            {
                // Deletion needs the user to accept the delete validation. Setting IsDeleted then
                // makes EditForm close with OK.
                if (!disbursement.DeleteValidation().ShowMessages()) return;
                disbursement.Delete();
                e.IsDeleted = true;
            };
            _editForm.AddTab("Verschot", new DisbursementPanel());
            _editForm.AddTab("Label", new LabelPanel(DisbursementLogic.DisbursementTags));
            // Editing stays possible for a billed disbursement, but a warning is shown above the
            // tabs.
            if (disbursement.IsBilled)
                _editForm.AddEditWarning("Dit verschot is (gedeeltelijk) gedeclareerd.");
        }

        public void Show() => GuiMethods.ShowForm(_editForm);
    }
}
