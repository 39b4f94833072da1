/*
 * For each invoice, writes one line on the debtors account with the invoice total, then one
 * revenue line per VAT line, all after a header row, as Windows-1252. Line puts a positive amount
 * in the debit column and a negative one in credit, so revenue lands in credit and a credit
 * invoice with negative amounts swaps both sides. Line and VatCode are the only helpers, and both
 * are shared by every invoice.
 */
using System.Collections.Generic;

namespace UriosCommon.BusinessLayer.Export.Invoices
{
    /// <summary>
    /// AFAS Profit financial entries as tab-separated text with a header row: a debtor line with the
    /// total and a revenue line per VAT code for each invoice, amounts split in debit and credit.
    /// </summary>
    public class ExportInvoicesToAFASProfit : ExportInvoicesToAccountingSystem
    {
        private const char Tab = '\t';

        protected override void Write(IList<ExportedInvoice> invoices, string fileName)
        {
            string journal = ExportFormat.SalesJournal;
            var lines = new List<string>
            {
                ExportFormat.Line(Tab, "Dagboek", "Boekjaar", "Periode", "Boekstuknummer", "Datum boeking", "Rekeningnummer",
                    "Debiteurnummer", "Factuurnummer", "Omschrijving", "Bedrag debet", "Bedrag credit", "Btw-code", "Btw-bedrag", "Vervaldatum")
            };
            foreach (ExportedInvoice invoice in invoices)
            {
                // The debtor line gets an empty VAT code, so Line leaves its VAT amount column
                // empty too.
                lines.Add(Line(journal, invoice, ExportFormat.DebtorsAccount, invoice.Debtor.Number, invoice.Total, string.Empty, 0m));
                // Each revenue line is negated so it lands in credit. A VAT line of 100.00 with
                // 21.00 VAT is passed as -100 and -21, and Line negates the VAT amount again, so
                // it writes 100.00 as credit and 21.00 as the VAT amount.
                foreach (ExportedVatLine line in invoice.Lines)
                    lines.Add(Line(journal, invoice, ExportFormat.RevenueAccount, string.Empty, -line.Amount, VatCode(line.VatPercentage), -line.VatAmount));
            }
            ExportFormat.WriteLines(fileName, lines, ExportFormat.Windows1252);
        }

        private static string Line(string journal, ExportedInvoice invoice, string account, string debtor, decimal amount, string vatCode, decimal vatAmount)
        {
            // Boekjaar and Periode come from the invoice date's year and month. The invoice number
            // fills both Boekstuknummer and Factuurnummer. An amount of zero leaves debit and
            // credit both empty.
            return ExportFormat.Line(Tab, journal, invoice.Date.Year, invoice.Date.Month, invoice.Number, ExportFormat.DutchDate(invoice.Date),
                account, debtor, invoice.Number, invoice.Description,
                amount > 0 ? ExportFormat.DutchAmount(amount) : string.Empty,
                amount < 0 ? ExportFormat.DutchAmount(-amount) : string.Empty,
                vatCode, vatCode.Length == 0 ? string.Empty : ExportFormat.DutchAmount(-vatAmount),
                ExportFormat.DutchDate(invoice.DueDate));
        }

        /// <summary>AFAS sales VAT codes: 0 none, 1 high, 2 low.</summary>
        private static string VatCode(decimal vatPercentage)
        {
            // VatLevel treats the percentage as a fraction: 0.21 gives level 2, 0.09 gives level
            // 1, and 0 or less gives 0. AFAS numbers them the other way round, so level 2 maps to
            // "1" and level 1 to "2".
            switch (ExportFormat.VatLevel(vatPercentage))
            {
                case 2: return "1";
                case 1: return "2";
                default: return "0";
            }
        }
    }
}
