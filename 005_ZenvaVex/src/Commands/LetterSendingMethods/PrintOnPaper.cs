/*
 * Prints an invoice or reminder, and the invoice's specification when one exists, on paper. Send
 * takes the printable documents that the SendingMethod base builds and caches, plus the three
 * printer settings a caller assigns beforehand. When the specification's printer settings equal
 * those used for extra pages, both documents go out as one DocumentPrinter job; otherwise each
 * gets its own job. GetJobTitle gives every job the same title, built from the document type.
 */
using Norlania.Library;
using Norlania.Library.DataTypes;
using Norlania.Library.Printing;
using System.Collections.Generic;
using System.Drawing.Printing;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer;
using Enumerations = UriosCommon.DatabaseLayer.Enumerations;
#nullable enable

namespace ZenvaVex.Commands.LetterSendingMethods
{
    internal class PrintOnPaper : SendingMethod
    {
        public override Enumerations.SendingMethodType DbValue { get; } = Enumerations.SendingMethodType.OP_PAPIER;
        /// <summary>
        /// Used for the first page of the main document, and also for its later pages when
        /// PrinterForMainDocumentExtraPages is null.
        /// </summary>
        public PrinterSettings? PrinterForMainDocument;
        public PrinterSettings? PrinterForMainDocumentExtraPages;
        public PrinterSettings? PrinterForSpecification;

        public override void Send()
        {
            PrintableDocument? mainDocument = PrintableMainDocument;
            PrintableDocument? specification = PrintableSpecification;
            PrinterSettings? printerMainDocument = PrinterForMainDocument;
            PrinterSettings? printerExtraPages = PrinterForMainDocumentExtraPages;
            PrinterSettings? printerSpecification = PrinterForSpecification;

            bool printMainDocument = true;
            // The specification prints only when SaveSendOrPrintSpecification is set and
            // PrintableSpecification is not null; it is null for reminders and for invoices with
            // no activity or disbursement ids.
            bool printSpecification = SaveSendOrPrintSpecification;

            if (mainDocument == null)
            {
                printMainDocument = false;
            }

            if (specification == null)
            {
                printSpecification = false;
            }

            if (printerExtraPages == null)
            {
                printerExtraPages = printerMainDocument;
            }

            DocumentPrinter documentPrinter;

            // A combined job carries only first-page and extra-page settings, so it is used only
            // when the specification's printer equals the extra-pages printer; the main document
            // comes first in the list.
            if (printMainDocument && printSpecification && SharedPrinterTools.PrintersSettingsAreEqual(printerExtraPages, printerSpecification))
            {
                var documents = new List<PrintableDocument>();

                if (printMainDocument)
                {
                    documents.Add(mainDocument!);
                }

                if (printSpecification)
                {
                    documents.Add(specification!);
                }

                documentPrinter = new DocumentPrinter();
                documentPrinter.Documents = documents;
                documentPrinter.JobTitle = GetJobTitle();
                documentPrinter.PrinterSettingsFirstPage = printerMainDocument;
                documentPrinter.PrinterSettingExtraPages = printerExtraPages;
                documentPrinter.Print();
            }
            else
            {
                if (printMainDocument)
                {
                    documentPrinter = new DocumentPrinter();
                    documentPrinter.Documents = new[] { mainDocument! };
                    documentPrinter.JobTitle = GetJobTitle();
                    documentPrinter.PrinterSettingsFirstPage = printerMainDocument;
                    documentPrinter.PrinterSettingExtraPages = printerExtraPages;
                    documentPrinter.Print();
                }

                if (printSpecification)
                {
                    documentPrinter = new DocumentPrinter();
                    documentPrinter.JobTitle = GetJobTitle();
                    documentPrinter.Documents = new[] { specification! };
                    documentPrinter.PrinterSettingsFirstPage = printerSpecification;
                    documentPrinter.Print();
                }
            }
        }

        /// <summary>
        /// Builds the print job title from the document. A concept invoice numbered 1042 gives
        /// "Concept declaratie 1042" and a final one "Declaratie 1042"; a reminder gives
        /// "Herinneringen" plus the client's name; any other document gives an empty string.
        /// </summary>
        private string GetJobTitle()
        {
            string title = string.Empty;

            if (_document is Invoice)
            {
                var invoice = (Invoice)_document;

                title = (invoice.IsConcept ? "Concept declaratie" : "Declaratie") + " " + invoice.Number;
            }
            else if (_document is Reminder)
            {
                var reminder = (Reminder)_document;

                title = "Herinneringen " + reminder.Client?.CompanyOrPersonFullName;
            }

            // Drops the trailing space left when the invoice number or client name is null or
            // empty, so a reminder without a client gives "Herinneringen".
            title = title.TrimEnd();

            return title;
        }
    }
}
