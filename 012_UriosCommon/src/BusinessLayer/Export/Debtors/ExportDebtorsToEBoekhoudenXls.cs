/*
 * Fills one sheet named "Relaties", with the header in row 0 and debtor i in row i + 1. The values
 * array for each debtor is indexed by the same column number as Columns, so the two must stay in
 * the same order and length, or cells end up under the wrong header.
 */
using System.Collections.Generic;
using UriosCommon.BusinessLayer.Export.XLSXExport;

namespace UriosCommon.BusinessLayer.Export.Debtors
{
    /// <summary>e-Boekhouden.nl relations workbook: one row per debtor.</summary>
    public class ExportDebtorsToEBoekhoudenXls : ExportDebtorsToAccountingSystem
    {
        private static readonly string[] Columns = { "Relatiecode", "Bedrijf", "Soort", "Adres", "Postcode", "Plaats", "Land", "E-mail", "BTW-nummer" };

        protected override void Write(IList<ExportedDebtor> debtors, string fileName)
        {
            var workbook = new ExcelWorkbook("Relaties");
            for (int column = 0; column < Columns.Length; column++)
                workbook.WriteCell(0, column, Columns[column]);
            for (int i = 0; i < debtors.Count; i++)
            {
                ExportedDebtor debtor = debtors[i];
                // Soort is "B" for a company and "P" for anyone else.
                string[] values = { debtor.Number, debtor.Name, debtor.IsCompany ? "B" : "P", debtor.Address, debtor.PostalCode, debtor.City, debtor.CountryCode, debtor.Email, debtor.VatNumber };
                for (int column = 0; column < values.Length; column++)
                    workbook.WriteCell(i + 1, column, values[column]);
            }
            // Widths are adjusted only after every cell is written, so they can take all values
            // into account.
            workbook.AdjustColumnWidthsToContent();
            workbook.Save(fileName, false);
        }
    }
}
