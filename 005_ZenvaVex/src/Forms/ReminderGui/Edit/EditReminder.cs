using Norlania.BusinessLogic;
using ZenvaVex.Forms.InvoiceOrReminder;
using ZenvaVex.Forms.InvoiceGui.Edit;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.ReminderGui.Edit
{
    /// <summary>
    /// Dialog needed to open/edit a reminder.
    /// </summary>
    internal class EditReminder
    {
        /// <summary>
        /// The reminder to edit.
        /// </summary>
        private Reminder _reminder;

        /// <summary>
        /// Constructor.
        /// </summary>
        public EditReminder()
        {
        }

        /// <summary>
        /// The reminder to edit.
        /// </summary>
        public Reminder Reminder
        {
            get { return _reminder; }
            set { _reminder = value; }
        }

        /// <summary>
        /// Show the form.
        /// </summary>
        public void Show()
        {
            var wizardForm = new EditForm();
            wizardForm.InWizardMode = true;
            wizardForm.Caption = "Concept herinnering bewerken";
            wizardForm.CaptionColor = Global.ReminderDarkColor;
            wizardForm.BusinessObject = _reminder;

            wizardForm.AddTab("Teksten", new TextPanel());

            var invoicesPanel = new InvoicesPanel();
            wizardForm.AddTab("Declaraties", invoicesPanel);

            // The address tab must have a reference to the invoices presently in the list.
            // The invoice list is a combination of the invoices stored, and the invoices
            // added while changing values in gui and saving them temporarily.
            wizardForm.AddTab("Adres", new AddressPanel(invoicesPanel));
            wizardForm.Height = wizardForm.DpiAwareY(600);

            // The e-mail tab and its extra width appear only for clients that receive PDF
            // invoices.
            if (_reminder.Client.SendPdfInvoice)
            {
                wizardForm.AddTab("E-mail", new EmailPanel());
                wizardForm.Width = wizardForm.Width + wizardForm.DpiAwareX(200);
            }
            wizardForm.ShowDialog();
        }
    }
}
