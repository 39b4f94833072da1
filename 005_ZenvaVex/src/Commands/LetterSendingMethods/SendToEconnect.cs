/*
 * Delivers a final invoice to eConnect as an XML document built from its PDF. Send skips anything
 * but final invoices, and shows a message for invoices already sent or still in concept. Otherwise
 * it pings the client, builds a SendDocument request whose payload comes from
 * GenerateUblXmlString, sends it, and saves the returned ids on the invoice. GenerateUblXmlString
 * creates the PDF through SaveAsPdf.Send and passes its path to the export. Every exception ends
 * in a message box, and the hourglass is always released.
 */
using System.IO;
using System.Windows.Forms;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using EConnectApi;
using EConnectApi.Definitions;
using System;
using System.Xml.Linq;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Export.Invoices;
using UriosCommon.DatabaseLayer;
using Enumerations = UriosCommon.DatabaseLayer.Enumerations;

#nullable enable
namespace ZenvaVex.Commands.LetterSendingMethods
{
    internal class SendToEconnect : SaveAsPdf
    {
        public override Enumerations.SendingMethodType DbValue { get; } = Enumerations.SendingMethodType.PER_EMAIL_NAAR_ECONNECT;

        /// <summary>
        /// Sets OutputFolder before base.Send so the PDF lands in the configured folder or the temp
        /// folder; a missing PDF raises a UriosException that Send's catch shows.
        /// </summary>
        private string GenerateUblXmlString()
        {
            OutputFolder = Configuration.Instance.GetSettingAsString("PdfOutputFolder", System.IO.Path.GetTempPath());

            base.Send();

            if (!File.Exists(OutputFile))
            {
                throw new UriosException("PDF file is not generated", "Pdf-bestand is niet aangemaakt.");
            }

            var xmlExport = new ExportInvoicesToEConnect(_document as FinalInvoice, OutputFile);
            xmlExport.CreateExportFile();

            return xmlExport.XmlString;
        }

        public override void Send()
        {
            if (!(_document is FinalInvoice invoice))
            {
                return;
            }

            // EConnectExternalId is filled in only after a successful send below, so a non-blank
            // value blocks a second send.
            if (!String.IsNullOrWhiteSpace(invoice.EConnectExternalId))
            {
                MessageBox.Show("Deze declaratie is reeds eerder verzonden naar eVerbinding." + Environment.NewLine + $"Extern id: {invoice.EConnectExternalId}", "Declaratie reeds verzonden");
                return;
            }

            if (invoice.IsConcept)
            {
                MessageBox.Show("Versturen van conceptdeclaraties via eVerbinding wordt niet ondersteund.", "eVerbinding");
                return;
            }
            
            try
            {
                MainForm.Instance.SetHourglass();

                var eConnectClient = Global.EConnectClient;

                // If Ping throws, no PDF or XML is generated.
                eConnectClient.Ping();

                // The payload is parsed from the generated XML string, so invalid XML throws
                // before anything is sent; the template id is one of two fixed values picked by
                // IsDebet.
                var sendRequest = new SendDocument
                {
                    Recipient = invoice.Client.GetEconnectDocumentRecipient(),
                    RecipientEmailId = invoice.Client.BillingEmailAddress,
                    Subject = "Declaratie " + invoice.Number,
                    Payload = XElement.Parse(GenerateUblXmlString()),
                    DocumentTemplateId = invoice.IsDebet ? "GLDT9223370666504283001RA000000006DTP2000001" : "GLDT9223370666504292719RA000000006DTP1000001",
                    SendViaGroup = StringTools.TillFirstSpace(Configuration.Instance.GetSettingAsString("EConnectSender"))
                };

                var sendResponse = eConnectClient.SendDocument(sendRequest);

                // The ids are stored and saved only when SendDocument returns, so a failed send
                // leaves the invoice open to another attempt.
                invoice.EConnectExternalId = sendResponse.ExternalId;
                invoice.EConnectConsignmentId = sendResponse.ConsignmentId;
                invoice.Save();

                MessageBox.Show("De declaratie is ontvangen door eVerbinding." + Environment.NewLine + $"Extern id: {sendResponse.ExternalId}", "Declaratie ontvangen");
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
            finally
            {
                MainForm.Instance.ReleaseHourglass();
            }
        }
    }
}
