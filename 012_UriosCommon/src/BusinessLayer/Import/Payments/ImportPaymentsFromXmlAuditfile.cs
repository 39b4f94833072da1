using System.Collections.Generic;
using System.Xml.Linq;

namespace UriosCommon.BusinessLayer.Import.Payments
{
    /// <summary>
    /// An XML auditfile (XAF): every transaction line that credits a debtor (amntTp C) with an
    /// invoice reference (invRef) is a payment of that invoice, dated by the line or its transaction.
    /// </summary>
    public class ImportPaymentsFromXmlAuditfile : PaymentImporter
    {
        protected override string Source => "XML auditfile";

        protected override IEnumerable<ImportedPayment> ReadPayments()
        {
            foreach (XElement line in XmlElements("trLine"))
            {
                if (ChildValue(line, "amntTp").Trim().ToUpperInvariant() != "C")
                    continue;
                string date = ChildValue(line, "effDate");
                if (date.Length == 0) date = ChildValue(line, "trDt");
                if (date.Length == 0) date = ChildValue(line.Parent, "trDt");
                yield return new ImportedPayment
                {
                    InvoiceNumber = ChildValue(line, "invRef"),
                    Date = ParseDate(date),
                    Amount = ParseAmount(ChildValue(line, "amnt")),
                    Description = ChildValue(line, "desc")
                };
            }
        }
    }
}
