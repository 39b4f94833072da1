/*
 * Writes a semicolon-separated import file for Zoho Books. It has a header row, then one row per
 * VAT line of each invoice, with quantity 1 and the line's amount excluding VAT as item price,
 * negative on a credit invoice. The file is UTF-8 with a byte order mark.
 */
using System.Collections.Generic;
using System.Text;

namespace UriosCommon.BusinessLayer.Export.Invoices
{
    /// <summary>Zoho Books invoice import: semicolon-separated values with Zoho's column names, one item row per invoice and VAT rate.</summary>
    public class ExportInvoicesToZohoBooks : ExportInvoicesToAccountingSystem
    {
        private const char Separator = ';';

        protected override void Write(IList<ExportedInvoice> invoices, string fileName)
        {
            var lines = new List<string>
            {
                ExportFormat.Line(Separator, "Invoice Date", "Invoice Number", "Invoice Status", "Customer Name", "Due Date", "Currency Code",
                    "Item Name", "Item Desc", "Quantity", "Item Price", "Item Tax %", "Account")
            };
            string account = ExportFormat.RevenueAccount;
            // The item name tells a credit from a debit invoice; an invoice without lines writes
            // no row.
            foreach (ExportedInvoice invoice in invoices)
                foreach (ExportedVatLine line in invoice.Lines)
                    lines.Add(ExportFormat.Line(Separator, ExportFormat.IsoDate(invoice.Date), invoice.Number, "Sent", invoice.Debtor.Name,
                        ExportFormat.IsoDate(invoice.DueDate), "EUR", invoice.IsCredit ? "Creditnota" : "Declaratie", invoice.Description, 1,
                        ExportFormat.Amount(line.Amount), ExportFormat.Amount(line.VatPercent), account));
            ExportFormat.WriteLines(fileName, lines, new UTF8Encoding(true));
        }
    }
}
