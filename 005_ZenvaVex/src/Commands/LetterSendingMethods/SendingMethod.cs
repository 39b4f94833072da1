/*
 * Base for the ways a final invoice or reminder is delivered, and the factory that picks one from
 * the client's settings. The factory methods create a subclass and set Document. The subclass's
 * Send then uses the cached printable documents and CreateOutputFileName defined here. DbValue
 * identifies each method in the database, and GetSqlValue returns its enum name.
 */
using System;
using System.Collections.Generic;
using Norlania.Library;
using Norlania.Library.DataTypes;
using Norlania.Library.Printing;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer;
using Enumerations = UriosCommon.DatabaseLayer.Enumerations;

#nullable enable

namespace ZenvaVex.Commands.LetterSendingMethods
{
    internal abstract class SendingMethod : IDataValue
    {
        public abstract Enumerations.SendingMethodType DbValue { get; }
        /// <summary>
        /// Defaults to true; when false, the specification is left out of PrintableDocuments and is
        /// not printed.
        /// </summary>
        public bool SaveSendOrPrintSpecification = true;
        protected ILetterObject? _document;
        /// <summary>
        /// Built on first use and kept; setting Document later does not clear these caches, so an
        /// instance serves one document.
        /// </summary>
        private PrintableDocument? _printableMainDocument;
        private PrintableDocument? _printableSpecification;

        public abstract void Send();

        /// <summary>
        /// Preference order: email when SendPdfInvoice is true and there is at least one To
        /// address, then eConnect when it is enabled and a recipient or billing address exists,
        /// then LEDES, then paper. A client with email on but no To address, eConnect off and LEDES
        /// on gets SendToTyMetrix.
        /// </summary>
        public static SendingMethod GetInvoiceSendingMethod(FinalInvoice invoice)
        {
            SendingMethod result;

            if (invoice.Client.SendPdfInvoice == true && ILetterObjectLogic.GetEmailTo(invoice).Count > 0)
            {
                result = new SendByEmail();
            }
            else if (invoice.Client.UseEconnect && (!string.IsNullOrEmpty(invoice.Client.EconnectRecipient) || !string.IsNullOrEmpty(invoice.Client.BillingEmailAddress)))
            {
                result = new SendToEconnect();
            }
            else if (invoice.Client.UseLedes)
            {
                result = new SendToTyMetrix();
            }
            else
            {
                result = new PrintOnPaper();
            }

            result.Document = invoice;

            return result;
        }
   


        public static SendingMethod GetReminderSendingMethod(Reminder reminder)
        {
            SendingMethod result;

            if (reminder.Client.SendPdfInvoice == true && ILetterObjectLogic.GetEmailTo(reminder).Count > 0)
            {
                result = new SendByEmail();
            }
            else
            {
                result = new PrintOnPaper();
            }

            result.Document = reminder;

            return result;

        }

        public ILetterObject? Document
        {
            get
            {
                return _document;
            }
            set
            {
                _document = value;
            }
        }

        /// <summary>
        /// Generated by document type and cached; for other types, or when generation yields null,
        /// it stays null and is retried on the next read.
        /// </summary>
        public PrintableDocument? PrintableMainDocument
        {
            get
            {
                if (_printableMainDocument == null)
                {
                    if (_document is FinalInvoice)
                    {
                        _printableMainDocument = InvoiceCommands.GeneratePrintableInvoice((FinalInvoice)_document);
                    }
                    else if (_document is Reminder)
                    {
                        _printableMainDocument = ReminderCommands.GeneratePrintableReminder((Reminder)_document);
                    }
                }

                return _printableMainDocument;
            }
        }

        /// <summary>
        /// Null for anything but a final invoice; for an invoice without activity or disbursement
        /// ids, no specification is generated.
        /// </summary>
        public PrintableDocument? PrintableSpecification
        {
            get
            {
                if (!(_document is FinalInvoice objectAsInvoice))
                {
                    return null;
                }

                if (_printableSpecification == null)
                {
                    if (objectAsInvoice.ActivityIds.Count > 0 || objectAsInvoice.DisbursementIds.Count > 0)
                    {
                        _printableSpecification = InvoiceCommands.GeneratePrintableSpecification(objectAsInvoice);
                    }
                }

                return _printableSpecification;
            }
        }

        /// <summary>
        /// Builds a new list on every read: the main document first, then the specification when it
        /// is wanted and exists.
        /// </summary>
        public List<PrintableDocument> PrintableDocuments
        {
            get
            {
                List<PrintableDocument> result = new List<PrintableDocument>() { PrintableMainDocument! };

                if (SaveSendOrPrintSpecification && PrintableSpecification != null)
                {
                    result.Add(PrintableSpecification);
                }

                return result;
            }
        }

        /// <summary>
        /// Base name for output files: a non-concept invoice's number, otherwise the document date
        /// in ISO 8601, then the client's company or formal name, then " - " and Concerning.
        /// Invoice 1042 for company client Acme BV concerning Huur gives "1042 Acme BV - Huur".
        /// </summary>
        protected string CreateOutputFileName()
        {
            string? result = null;

            if (_document is FinalInvoice)
            {
                if (!((FinalInvoice)_document).IsConcept && !string.IsNullOrEmpty(((FinalInvoice)_document).Number))
                {
                    result = ((FinalInvoice)_document).Number;
                }
            }

            if (result == null)
            {
                result = DateTools.ToIso8601String(_document!.Date);
            }

            if (((IHasClient)_document!).Client != null)
            {
                result += " ";

                if (((IHasClient)_document).Client.IsCompany)
                {
                    result += ((IHasClient)_document).Client.CompanyFullName;
                }
                else
                {
                    result += ((IHasClient)_document).Client.FormalName;
                }
            }

            if (!string.IsNullOrWhiteSpace(_document.Concerning))
            {
                result = result + " - " + _document.Concerning;
            }

            // Cutting to 100 characters comes before trimming, so a space or dot left at the cut
            // is also removed; invalid file name characters are replaced last.
            result = StringTools.CutStringOnMaxLength(result, 100);
            result = result.Trim(new[] { ' ', '.' });
            result = PathTools.ReplaceInvalidFileNameChars(result);

            return result;
        }

        /// <summary>
        /// Returns the enum member name, for example "OP_PAPIER" for PrintOnPaper.
        /// </summary>
        public string GetSqlValue()
        {
            return DbValue.ToString();
        }
    }
}
