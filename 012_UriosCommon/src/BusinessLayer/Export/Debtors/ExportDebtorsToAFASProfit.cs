/*
 * Writes a header row, then one tab-separated line per debtor in the order given, encoded as
 * Windows-1252. ExportFormat.Line quotes any field that holds a tab, a quote or a line break.
 */
using System.Collections.Generic;
using System.Linq;

namespace UriosCommon.BusinessLayer.Export.Debtors
{
    /// <summary>AFAS Profit debtors as tab-separated text with a header row.</summary>
    public class ExportDebtorsToAFASProfit : ExportDebtorsToAccountingSystem
    {
        private const char Tab = '\t';

        protected override void Write(IList<ExportedDebtor> debtors, string fileName)
        {
            var lines = new List<string> { ExportFormat.Line(Tab, "Debiteurnummer", "Naam", "Adres", "Huisnummer", "Postcode", "Woonplaats", "Land", "E-mail", "Btw-nummer", "Organisatie") };
            // Street and house number go in separate columns here, not as the joined Address.
            // Organisatie is "J" for a company and "N" otherwise.
            lines.AddRange(debtors.Select(debtor => ExportFormat.Line(Tab, debtor.Number, debtor.Name, debtor.Street, debtor.HouseNumber,
                debtor.PostalCode, debtor.City, debtor.CountryCode, debtor.Email, debtor.VatNumber, debtor.IsCompany ? "J" : "N")));
            ExportFormat.WriteLines(fileName, lines, ExportFormat.Windows1252);
        }
    }
}
