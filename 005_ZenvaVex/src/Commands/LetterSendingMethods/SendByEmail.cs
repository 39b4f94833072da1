/*
 * Emails an invoice or reminder with its PDF attached. Send picks the output folder, subject, body
 * and mail account settings by document type. It prefers the document's own Email subject and body
 * over configured language defaults and substitutes variables into both. It then calls
 * SaveAsPdf.Send to create the PDF and checks the file exists. For final invoices it adds an
 * eConnect XML export, then appends the Email's own attachments and sends through
 * MailTools.SendEmail. Failures, whether a UriosException or a false send result, end in a message
 * box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Norlania.GUI;
using Norlania.Library;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Export.Invoices;
using UriosCommon.DatabaseLayer;
using Enumerations = UriosCommon.DatabaseLayer.Enumerations;
using EmailSettingsLegalEntity = UriosCommon.Modules.EmailSettingsLegalEntity;

#nullable enable
namespace ZenvaVex.Commands.LetterSendingMethods
{
    internal class SendByEmail : SaveAsPdf
    {
        public override Enumerations.SendingMethodType DbValue { get; } = Enumerations.SendingMethodType.PER_EMAIL;

        public override void Send()
        {
            // Document must be set and implement IHasClient; the client's language selects the
            // configured subject and body, and its name appears in the progress text.
            Client client = ((IHasClient)Document!).Client;

            var informUser = new OnTopProgressMessage();

            try
            {
                var admSetKantoor = new EmailSettingsLegalEntity();
                string subject;
                string bodyMessage;
                Email? email = null;

                if (Document is FinalInvoice invoice)
                {
                    // OutputFolder must be set before base.Send, because GetFileName and PdfFacade
                    // both use it; the system temp folder is the fallback.
                    OutputFolder = Configuration.Instance.GetSettingAsString("PdfOutputFolder", System.IO.Path.GetTempPath());
                    subject = Configuration.Instance.GetSettingAsLanguageString("EmailSubject", client.Language);
                    bodyMessage = Configuration.Instance.GetSettingAsLanguageString("EmailHTMLBody", client.Language);
                    email = invoice.Email;
                    subject = InvoiceLogic.SubstituteVariables(invoice, email?.Subject ?? subject);
                    // With a document Email, its body is used only if it is HTML, otherwise the
                    // body is empty; without one, the configured body applies. The subject
                    // likewise prefers a non-null Email.Subject.
                    bodyMessage = InvoiceLogic.SubstituteVariables(invoice, email != null ? (email.IsBodyHtml ? email.Body : string.Empty) : bodyMessage);

                    // A body with a payment button but no pay-online URL for this invoice has the
                    // button removed, so no button without a link is sent.
                    if (bodyMessage.Contains("payment-button") && string.IsNullOrEmpty(InvoiceLogic.SubstituteVariables(invoice, "[%invoice.pay-online-url%]")))
                    {
                        bodyMessage = MailTools.RemovePayOnlineButton(bodyMessage);
                    }

                    admSetKantoor.LoadEmailSettingsForInvoice(invoice);
                }
                else
                {
                    if (Document is Reminder reminder)
                    {
                        OutputFolder = Configuration.Instance.GetSettingAsString("PdfOutputReminderFolder", System.IO.Path.GetTempPath());
                        subject = Configuration.Instance.GetSettingAsLanguageString("EmailReminderSubject", client.Language);
                        bodyMessage = Configuration.Instance.GetSettingAsLanguageString("EmailReminderHTMLBody", client.Language);
                        email = reminder.Email;
                        subject = ReminderLogic.SubstituteVariables(reminder, email?.Subject ?? subject);
                        bodyMessage = ReminderLogic.SubstituteVariables(reminder, email != null ? (email.IsBodyHtml ? email.Body : string.Empty) : bodyMessage);
                        admSetKantoor.LoadEmailSettingsForReminder(reminder);
                    }
                    else
                    {
                        throw new UriosException("Document type not supported", "Documenttype wordt niet ondersteund.");
                    }
                }

                // Creates the PDF and sets OutputFile; the check below turns a missing file into a
                // UriosException that the catch shows.
                base.Send();

                if (OutputFile == null || !File.Exists(OutputFile))
                {
                    throw new UriosException("PDF file is not generated", "Pdf-bestand is niet aangemaakt.");
                }

                informUser.Show();
                informUser.Text = "Bezig bestand " + OutputFile + " te mailen aan " + client.FullName;
                informUser.Refresh();

                var files = new List<string>
                {
                    OutputFile
                };

                if (Document is FinalInvoice invoice2)
                {
                    // The XML export sits beside the PDF under the same name, so "1042 Acme.pdf"
                    // gives "1042 Acme.xml"; it is attached only when CreateAndSaveExportFile
                    // returns true.
                    var invoiceExportToEconnect
                        = new ExportInvoicesToEConnect(invoice2, OutputFile);

                    string invoiceExportFile
                        = System.IO.Path.ChangeExtension(OutputFile, "xml");

                    if (invoiceExportToEconnect.CreateAndSaveExportFile(invoiceExportFile))
                    {
                        files.Add(invoiceExportFile);
                    }
                }

                if (((IHasEmail)Document).Email != null)
                {
                    files.AddRange(((IHasEmail)Document).Email.Attachments);
                }

                var results = MailTools.SendEmail(
                    ILetterObjectLogic.GetEmailTo((IHasEmail)Document),
                    ILetterObjectLogic.GetEmailCc((IHasEmail)Document),
                    ILetterObjectLogic.GetEmailBcc((IHasEmail)Document),
                    subject,
                    bodyMessage,
                    files,
                    admSetKantoor,
                    180);

                // SendEmail reports failure through its result rather than an exception, so a
                // false Item1 is shown with Item2 as the message.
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
                // Only UriosException is caught; other exceptions leave Send after the finally
                // block closes the progress message.
                informUser.Close();
                MessageBox.Show(uriosException.UserMessage);
            }
            finally
            {
                informUser.Close();
            }
        }
    }
}
