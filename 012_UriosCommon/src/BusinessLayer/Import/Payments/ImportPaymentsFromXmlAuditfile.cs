using System.Collections.Generic;
using System.Linq;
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
            XDocument document = XDocument.Load(Filename);
            foreach (XElement line in document.Descendants().Where(element => element.Name.LocalName == "trLine"))
            {
                string Value(XElement element, string name) => element?.Elements().FirstOrDefault(child => child.Name.LocalName == name)?.Value ?? string.Empty;
                if (Value(line, "amntTp").Trim().ToUpperInvariant() != "C")
                    continue;
                string date = Value(line, "effDate");
                if (date.Length == 0) date = Value(line, "trDt");
                if (date.Length == 0) date = Value(line.Parent, "trDt");
                yield return new ImportedPayment
                {
                    InvoiceNumber = Value(line, "invRef"),
                    Date = ParseDate(date),
                    Amount = ParseAmount(Value(line, "amnt")),
                    Description = Value(line, "desc")
                };
            }
        }
    }
}
