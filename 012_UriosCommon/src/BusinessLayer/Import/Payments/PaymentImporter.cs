using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer.Import.Payments
{
    /// <summary>
    /// Books each payment read from the file on the final invoice with its number, as an imported
    /// payment. A payment for an unknown invoice, or one booked by an earlier import of the same
    /// file (same invoice, date and amount), is skipped.
    /// </summary>
    public abstract class PaymentImporter : IImportPayments
    {
        public string Filename { get; set; }
        public int CountSuccesfulImportedPayments { get; private set; }
        /// <summary>Invoice numbers of the payments that found no invoice.</summary>
        public List<string> UnknownInvoiceNumbers { get; } = new List<string>();

        protected abstract string Source { get; }

        protected abstract IEnumerable<ImportedPayment> ReadPayments();

        public void ImportPayments()
        {
            CountSuccesfulImportedPayments = 0;
            UnknownInvoiceNumbers.Clear();
            foreach (ImportedPayment imported in ReadPayments())
            {
                if (imported.Amount <= 0m || string.IsNullOrWhiteSpace(imported.InvoiceNumber))
                    continue;
                Guid invoiceId = FindInvoice(imported.InvoiceNumber.Trim());
                if (invoiceId == Guid.Empty)
                {
                    UnknownInvoiceNumbers.Add(imported.InvoiceNumber.Trim());
                    continue;
                }
                if (AlreadyBooked(invoiceId, imported))
                    continue;
                var payment = new Payment
                {
                    InvoiceId = invoiceId,
                    Date = imported.Date.Date,
                    Amount = imported.Amount,
                    Type = PaymentType.ImportedPayment,
                    Memo = ("Ingelezen uit " + Source + ". " + imported.Description).Trim()
                };
                payment.Save();
                CountSuccesfulImportedPayments++;
            }
        }

        private static Guid FindInvoice(string number)
        {
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Invoices";
                cmd.AddField("InvoicesGUID");
                cmd.Where.AddWhere("InvoicesNumber", number);
                cmd.Where.AddWhere("InvoicesIsConcept", false);
                cmd.Where.AddWhere("InvoicesIsDeleted", false);
                cmd.Execute();
                return cmd.Read() ? cmd.GetGuid("InvoicesGUID") : Guid.Empty;
            }
        }

        private static bool AlreadyBooked(Guid invoiceId, ImportedPayment imported)
        {
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Payments";
                cmd.AddFieldAs("COUNT(*)", "NumberOfPayments");
                cmd.Where.AddWhere("PaymentsInvoiceGUID", invoiceId);
                cmd.Where.AddWhere("PaymentsDate", imported.Date.Date);
                cmd.Where.AddWhere("PaymentsAmount", imported.Amount);
                cmd.Where.AddWhere("PaymentsType", (int)PaymentType.ImportedPayment);
                cmd.Where.AddWhere("PaymentsIsDeleted", false);
                return cmd.ReadScalarAsInteger() > 0;
            }
        }

        /// <summary>The elements of the XML file with this local name (namespaces ignored), in document order.</summary>
        protected IEnumerable<XElement> XmlElements(string localName) =>
            XDocument.Load(Filename).Descendants().Where(element => element.Name.LocalName == localName);

        /// <summary>The first child element with this local name; null when element or child is missing.</summary>
        protected static XElement Child(XElement element, string name) =>
            element?.Elements().FirstOrDefault(child => child.Name.LocalName == name);

        /// <summary>The text of that child; empty when it is missing.</summary>
        protected static string ChildValue(XElement element, string name) => Child(element, name)?.Value ?? string.Empty;

        /// <summary>Dutch ("1.234,50") or plain ("1234.50") notation; 0 when neither.</summary>
        protected static decimal ParseAmount(string text)
        {
            text = (text ?? string.Empty).Trim();
            if (text.Length == 0)
                return 0m;
            if (text.Contains(",") && StringTools.TryDecimalParseDutchString(text, out decimal dutch, out _))
                return dutch;
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal plain) ? plain : 0m;
        }

        /// <summary>dd-MM-yyyy, d-M-yyyy, yyyy-MM-dd or yyyyMMdd; unknown date when none fits.</summary>
        protected static DateTime ParseDate(string text)
        {
            string[] formats = { "dd-MM-yyyy", "d-M-yyyy", "dd/MM/yyyy", "yyyy-MM-dd", "yyyyMMdd", "yyyy-MM-ddTHH:mm:ss", "dd-MM-yy" };
            return DateTime.TryParseExact((text ?? string.Empty).Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                ? date
                : NorlaniaTypeConverter.DateUnknown;
        }
    }
}
