/*
 * Exports a final invoice to a LEDES file and either keeps it or emails it to the fixed TyMetrix
 * address. Send shows LedesActionsConfirm with a name suggested from CreateOutputFileName,
 * stripped to alphanumeric characters. The dialog result chooses between saving and sending, and
 * any other result does nothing. The chosen path goes into _ledesFile, which SaveLedesXml writes
 * to and SendToLedes attaches.
 */
using System;
using System.Windows.Forms;
using Norlania.GUI;
using Norlania.Library;
using Norlania.Library.DataTypes;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Export.Invoices;
using ZenvaVex.Forms.InvoiceGui;
using UriosCommon.Modules;
using UriosCommon.DatabaseLayer;
using Enumerations = UriosCommon.DatabaseLayer.Enumerations;

#nullable enable

namespace ZenvaVex.Commands.LetterSendingMethods
{
    internal class SendToTyMetrix : SendingMethod
    {
        public override Enumerations.SendingMethodType DbValue { get; } = Enumerations.SendingMethodType.PER_EMAIL_NAAR_TYMETRIX;
        public const string EmailTo = "ebilling@tymetrix360.com";
        /// <summary>
        /// Set by Send before SaveLedesXml or SendToLedes runs; both depend on it.
        /// </summary>
        private string? _ledesFile;

        public override void Send()
        {
            var dialogBox = new LedesActionsConfirm(StringTools.StripAllNonAlphanumericChars(CreateOutputFileName()));
            dialogBox.ShowDialog();

            var result = dialogBox.ActionResult;

            if (result == LedesActionsConfirm.EnumActionResult.SaveAction)
            {
                // For saving, the dialog's FullName is used as the path as it stands.
                _ledesFile = dialogBox.FullName;
                SaveLedesXml();
            }
            else if (result == LedesActionsConfirm.EnumActionResult.SendAction)
            {
                // For sending, the file goes into the PdfOutputFolder setting, or the temp folder
                // when that is unset.
                string outputFolder = Configuration.Instance.GetSettingAsString("PdfOutputFolder", System.IO.Path.GetTempPath());
                _ledesFile = PathTools.Combine(outputFolder, dialogBox.FullName);
                SendToLedes();
            }
        }

        /// <summary>
        /// Writes the LEDES file, then mails it as the only attachment with a fixed subject and an
        /// empty body, using the invoice's mail account settings. Documents other than final
        /// invoices are skipped.
        /// </summary>
        private void SendToLedes()
        {
            if (!(_document is FinalInvoice invoice))
            {
                return;
            }

            var informUser = new OnTopProgressMessage();

            informUser.Show();
            informUser.Text = "Exporteer declaratie naar LEDES-formaat . . .";
            informUser.Refresh();

            // The file must exist before the mail step, so the export runs first.
            SaveLedesXml();

            try
            {
                informUser.Text = "Verstuur LEDES-bestand naar TyMetrix . . .";
                informUser.Refresh();

                string subject = "Invoice for Valmevex B.V.";
                var addressTo = new System.Net.Mail.MailAddressCollection();
                addressTo.Add(new System.Net.Mail.MailAddress(EmailTo));
                var fileList = new System.Collections.Generic.List<string>();
                fileList.Add(_ledesFile!);
                var admSetKantoor = new EmailSettingsLegalEntity();
                admSetKantoor.LoadEmailSettingsForInvoice(invoice);

                var results = MailTools.SendEmail(addressTo, null, null, subject, String.Empty, fileList, admSetKantoor, 180);

                bool success = results.Item1;
                string errorMessage = results.Item2;

                if (!success)
                {
                    informUser.Close();
                    MessageBox.Show(errorMessage, "Fout bij verzenden van e-mail.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (UriosException uriosException)
            {
                informUser.Close();
                MessageBox.Show(uriosException.Message);
            }
            finally
            {
                informUser.Close();
            }
        }

        private void SaveLedesXml()
        {
            if (!(_document is FinalInvoice invoice))
            {
                return;
            }

            // Passes the application version as text together with the target path; the export
            // writes its file at _ledesFile.
            var exportLedes = new ExportInvoicesToLedes(invoice, Program.AppVersion.ToString(), _ledesFile);
            exportLedes.CreateExportFile();
        }
    }
}
