/*
 * Opens a RepetitiveInputForm that uses a PaymentPanel to enter several new payments one after
 * another. The caller may preselect an invoice with SetInvoice before calling Show.
 */
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;
using Norlania.BusinessLogic;
using System;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.Forms.PaymentGui
{
    class EnterPayments
    {
        public EnterPayments()
        {
            _inputForm = new RepetitiveInputForm();
            _inputForm.Height +=  _inputForm.DpiAwareY(120);
            _inputForm.Panel = new PaymentPanel();
            _inputForm.Caption = "Betalingen invoeren";
            _inputForm.CaptionColor = Global.InvoiceDarkColor;
        }

        /// <summary>
        /// The cast works because the constructor always installs a PaymentPanel. The id is wrapped
        /// in a FinalInvoice, and the panel keeps it until its search list exists.
        /// </summary>
        public void SetInvoice(Guid invoiceId)
        {
            ((PaymentPanel)(_inputForm.Panel)).SetInvoice(new FinalInvoice(invoiceId));
        }

        public void Show()
        {
            GuiMethods.ShowForm(_inputForm);
        }

        private RepetitiveInputForm _inputForm;
    }
}
