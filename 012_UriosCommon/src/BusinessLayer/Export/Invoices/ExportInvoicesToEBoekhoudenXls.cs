/*
 * Writes exported invoices into a one-sheet workbook named "Mutaties". It starts with a header row
 * from Columns, then adds one row per VAT line of each invoice, so an invoice with a 21% and a 9%
 * line gives two rows that share date, number and debtor. An invoice without lines adds no row.
 * Columns are then sized to their content, and the file is saved under exactly the name given.
 */
using System.Collections.Generic;
using UriosCommon.BusinessLayer.Export.XLSXExport;

namespace UriosCommon.BusinessLayer.Export.Invoices
{
    /// <summary>e-Boekhouden.nl mutations workbook: a "Factuur verstuurd" row per invoice and VAT rate, with e-Boekhouden's VAT codes.</summary>
    public class ExportInvoicesToEBoekhoudenXls : ExportInvoicesToAccountingSystem
    {
        /// <summary>
        /// Header texts in sheet order; the column indexes used in Write must follow this order.
        /// </summary>
        private static readonly string[] Columns =
        {
            "Soort", "Datum", "Factuurnummer", "Relatiecode", "Omschrijving", "Grootboekrekening", "Tegenrekening",
            "Bedrag excl. BTW", "BTW-code", "BTW-bedrag", "Bedrag incl. BTW", "Betalingstermijn"
        };

        protected override void Write(IList<ExportedInvoice> invoices, string fileName)
        {
            var workbook = new ExcelWorkbook("Mutaties");
            for (int column = 0; column < Columns.Length; column++)
                workbook.WriteCell(0, column, Columns[column]);
            // Row 0 holds the header, so data starts at row 1.
            int row = 1;
            foreach (ExportedInvoice invoice in invoices)
            {
                foreach (ExportedVatLine line in invoice.Lines)
                {
                    workbook.WriteCell(row, 0, "Factuur verstuurd");
                    workbook.WriteCell(row, 1, invoice.Date);
                    workbook.WriteCell(row, 2, invoice.Number);
                    workbook.WriteCell(row, 3, invoice.Debtor.Number);
                    workbook.WriteCell(row, 4, invoice.Description);
                    workbook.WriteCell(row, 5, ExportFormat.DebtorsAccount);
                    workbook.WriteCell(row, 6, ExportFormat.RevenueAccount);
                    workbook.WriteCell(row, 7, line.Amount);
                    workbook.WriteCell(row, 8, VatCode(line));
                    workbook.WriteCell(row, 9, line.VatAmount);
                    workbook.WriteCell(row, 10, line.Amount + line.VatAmount);
                    // Payment term in days; since DueDate is Date plus the pay-within days, a
                    // 30-day invoice writes 30.
                    workbook.WriteCell(row, 11, (decimal)(invoice.DueDate - invoice.Date).Days);
                    row++;
                }
            }
            workbook.AdjustColumnWidthsToContent();
            // Passing false saves under the given name without adding an extension.
            workbook.Save(fileName, false);
        }

        /// <summary>HOOG_VERK_21, LAAG_VERK_9 and so on after the rate; GEEN without VAT.</summary>
        private static string VatCode(ExportedVatLine line)
        {
            // Level 0 gives GEEN, level 2 HOOG and any other level LAAG; the rate is written with
            // at most two decimals, so level 2 at 21 gives HOOG_VERK_21 and a rate of 5.5 is
            // written as 5.5.
            int level = ExportFormat.VatLevel(line.VatPercentage);
            return level == 0 ? "GEEN" : (level == 2 ? "HOOG" : "LAAG") + "_VERK_" + line.VatPercent.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
