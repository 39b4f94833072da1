/*
 * Opens the concept-invoice editor as a modal wizard dialog on the Invoice property. It has tabs
 * for texts, time entries, disbursements and amounts. A retainer tab is added for debit concept
 * invoices, and an e-mail tab for clients that receive PDF invoices. Invoice must be set before
 * Show, because its Client is read there.
 */
using System.Windows.Forms;
using Norlania.DataAccess.DataCommands;
using Norlania.GUI;
using ZenvaVex.Forms.ActivityGui;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.DataFilters;
using Norlania.Library.Converters;
using ZenvaVex.Forms.InvoiceOrReminder;

namespace ZenvaVex.Forms.InvoiceGui.Edit {
    internal class EditInvoice {
        private Invoice _invoice;

        public EditInvoice() {
        }

        public Invoice Invoice {
            get { return _invoice; }
            set { _invoice = value; }
        }

        public void Show() {
            EditForm form = new EditForm();
            // TabWidth is set before any tab is added and is reused below to widen the form.
            form.TabWidth = form.DpiAwareX(100);

            form.InWizardMode = true;
            form.Caption = "Concept declaratie bewerken";
            form.CaptionColor = Global.InvoiceDarkColor;
            form.BusinessObject = _invoice;
            form.AddTab("Teksten", new TextPanel());
            form.AddTab("Tijdregels", new ActivitiesPanel());
            form.AddTab("Verschotten", new DisbursementsPanel());
            form.AddTab("Bedragen", new AmountsPanel());

            if (_invoice is DebetConceptInvoice) {
                form.AddTab("Voorschot", new RetainerPanel());
                // Each optional tab widens the form by one TabWidth; with both the retainer and
                // e-mail tabs the form grows by twice TabWidth.
                form.Width += form.TabWidth;
            }

            if (_invoice.Client.SendPdfInvoice) {
                form.AddTab("E-mail", new EmailPanel());
                form.Width += form.TabWidth;
            }

            form.Height = form.DpiAwareY(600);
            form.ShowDialog();
            // A dialog is not disposed when it closes; disposing it lets its panels unsubscribe
            // from DataChangedEventListener.
            form.Dispose();
        }
    }

}
