using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace UriosCommon.BusinessLayer.Import.Payments
{
    /// <summary>
    /// Exact Online's XML export of the bank book (eExact, GLTransactionLine): a line with an invoice
    /// number (Payment/InvoiceNumber, else YourRef) and a negative amount, a credit on the debtor, is a
    /// payment of that invoice.
    /// </summary>
    public class ImportPaymentsFromExactOnline : PaymentImporter
    {
        protected override string Source => "Exact Online";

        protected override IEnumerable<ImportedPayment> ReadPayments()
        {
            XDocument document = XDocument.Load(Filename);
            foreach (XElement line in document.Descendants().Where(element => element.Name.LocalName == "GLTransactionLine"))
            {
                XElement Child(XElement element, string name) => element?.Elements().FirstOrDefault(child => child.Name.LocalName == name);
                string invoice = Child(Child(line, "Payment"), "InvoiceNumber")?.Value;
                if (string.IsNullOrWhiteSpace(invoice)) invoice = Child(line, "YourRef")?.Value;
                decimal value = ParseAmount(Child(Child(line, "Amount"), "Value")?.Value);
                if (string.IsNullOrWhiteSpace(invoice) || value >= 0m)
                    continue;
                yield return new ImportedPayment
                {
                    InvoiceNumber = invoice,
                    Date = ParseDate(Child(line, "Date")?.Value),
                    Amount = -value,
                    Description = Child(line, "Description")?.Value ?? string.Empty
                };
            }
        }
    }
}
