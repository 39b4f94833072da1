using System.Collections.Generic;

namespace UriosCommon.BusinessLayer.Export.Invoices
{
    /// <summary>
    /// iMUIS entries as semicolon-separated text without header, one line per booking: journal,
    /// date, document number, ledger account, debtor, invoice number, description, amount (debit
    /// positive), VAT code and VAT amount.
    /// </summary>
    public class ExportInvoicesToImuis : ExportInvoicesToAccountingSystem
    {
        private const char Separator = ';';

        protected override void Write(IList<ExportedInvoice> invoices, string fileName)
        {
            string journal = ExportFormat.SalesJournal;
            var lines = new List<string>();
            foreach (ExportedInvoice invoice in invoices)
            {
                lines.Add(ExportFormat.Line(Separator, journal, ExportFormat.DutchDate(invoice.Date), invoice.Number, ExportFormat.DebtorsAccount,
                    invoice.Debtor.Number, invoice.Number, invoice.Description, ExportFormat.DutchAmount(invoice.Total), string.Empty, string.Empty));
                foreach (ExportedVatLine line in invoice.Lines)
                    lines.Add(ExportFormat.Line(Separator, journal, ExportFormat.DutchDate(invoice.Date), invoice.Number, ExportFormat.RevenueAccount,
                        string.Empty, invoice.Number, invoice.Description, ExportFormat.DutchAmount(-line.Amount),
                        ExportFormat.VatLevel(line.VatPercentage), ExportFormat.DutchAmount(-line.VatAmount)));
            }
            ExportFormat.WriteLines(fileName, lines, ExportFormat.Windows1252);
        }
    }
}
