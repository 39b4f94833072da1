/*
 * Writes a header and then one row per VAT line of each invoice, repeating the invoice and debtor
 * fields on every row, as UTF-8 with a byte order mark. An invoice without VAT lines gets no row
 * at all.
 */
using System.Collections.Generic;
using System.Text;
using UriosCommon.BusinessLayer.Export.Debtors;

namespace UriosCommon.BusinessLayer.Export.Invoices
{
    /// <summary>Acumulus invoices as semicolon-separated values with a header row, one row per invoice and VAT rate.</summary>
    public class ExportInvoicesToAcumulus : ExportInvoicesToAccountingSystem
    {
        private const char Separator = ';';

        protected override void Write(IList<ExportedInvoice> invoices, string fileName)
        {
            var lines = new List<string>
            {
                ExportFormat.Line(Separator, "Factuurnummer", "Factuurdatum", "Vervaldatum", "Klantnummer", "Klantnaam", "Adres", "Postcode",
                    "Plaats", "Land", "E-mail", "Btw-nummer", "Omschrijving", "Btw-tarief", "Bedrag excl. btw", "Btw-bedrag", "Bedrag incl. btw")
            };
            foreach (ExportedInvoice invoice in invoices)
            {
                ExportedDebtor debtor = invoice.Debtor;
                // The rate is written with up to two decimals and no trailing zeros. The amount
                // including VAT is computed here as Amount + VatAmount: 100.00 and 21.00 give
                // 121.00.
                foreach (ExportedVatLine line in invoice.Lines)
                    lines.Add(ExportFormat.Line(Separator, invoice.Number, ExportFormat.DutchDate(invoice.Date), ExportFormat.DutchDate(invoice.DueDate),
                        debtor.Number, debtor.Name, debtor.Address, debtor.PostalCode, debtor.City, debtor.CountryCode, debtor.Email, debtor.VatNumber,
                        invoice.Description, line.VatPercent.ToString("0.##", Norlania.Library.Converters.NorlaniaTypeConverter.Dutch),
                        ExportFormat.DutchAmount(line.Amount), ExportFormat.DutchAmount(line.VatAmount), ExportFormat.DutchAmount(line.Amount + line.VatAmount)));
            }
            ExportFormat.WriteLines(fileName, lines, new UTF8Encoding(true));
        }
    }
}
