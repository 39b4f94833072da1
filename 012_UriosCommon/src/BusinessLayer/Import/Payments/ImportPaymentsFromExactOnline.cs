using System.Collections.Generic;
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
            foreach (XElement line in XmlElements("GLTransactionLine"))
            {
                string invoice = ChildValue(Child(line, "Payment"), "InvoiceNumber");
                if (string.IsNullOrWhiteSpace(invoice)) invoice = ChildValue(line, "YourRef");
                decimal value = ParseAmount(ChildValue(Child(line, "Amount"), "Value"));
                if (string.IsNullOrWhiteSpace(invoice) || value >= 0m)
                    continue;
                yield return new ImportedPayment
                {
                    InvoiceNumber = invoice,
                    Date = ParseDate(ChildValue(line, "Date")),
                    Amount = -value,
                    Description = ChildValue(line, "Description")
                };
            }
        }
    }
}
