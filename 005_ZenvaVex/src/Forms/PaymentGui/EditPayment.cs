/*
 * Lets the user edit or delete one existing Payment through the shared EditForm, with a single
 * PaymentPanel tab. The constructor does all the setup, ShowForm displays it, and a press of the
 * delete button is handed to InvoicePaymentCommands.Delete.
 */
using System;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;
using Norlania.BusinessLogic;
using ZenvaVex.Commands;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using Norlania.Library.DataTypes;

namespace ZenvaVex.Forms.PaymentGui
{
    class EditPayment
    {
        private EditForm _editForm;

        private EditPayment() { }

        public EditPayment(Guid id) : this(new Payment(id)) { }

        public EditPayment(Payment payment)
        {
            _editForm = new EditForm();
            // The form grows by 120 units scaled through DpiAwareY, the same extra height
            // EnterPayments gives its form for the same panel.
            _editForm.Height += _editForm.DpiAwareY(120);
            _editForm.Caption = "Betaling bewerken";
            _editForm.CaptionColor = Global.InvoiceDarkColor;
            _editForm.CaptionDeleteButton = "Verwijder betaling";
            _editForm.BusinessObject = payment;
            _editForm.DeleteButtonClicked += new EditForm.DeleteClickedEventHandler(OnEditFormDeleteButtonClicked);
            _editForm.ShowDeleteButton = true;
            _editForm.AddTab("Betaling", new PaymentPanel());
        }

        public void ShowForm()
        {
            GuiMethods.ShowForm(_editForm);
        }

        private void OnEditFormDeleteButtonClicked(object sender, EditForm.DeleteClickedEventArgs e)
        {
            // Whatever Delete returns is passed back through e.IsDeleted, so the form learns
            // whether the payment was actually removed.
            e.IsDeleted = InvoicePaymentCommands.Delete(e.Id);
        }
    }
}
