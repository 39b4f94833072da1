/*
 * Writes one semicolon-separated line per given id, after a header row. Each concept invoice is
 * loaded and passed to Invoice.CreateFinalInvoice to get its amounts. Each line holds the date,
 * the client name, the case numbers, the subject and three amounts; with no ids the file holds
 * only the header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Norlania.Library.Converters;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.ReportGui
{
    /// <summary>The checked concept invoices with their amounts as they would be made final, in a file Excel opens (CSV, ';').</summary>
    internal class ExportConceptInvoices
    {
        private readonly ICollection<Guid> _invoiceIds;
        private readonly string _fileName;

        public ExportConceptInvoices(ICollection<Guid> invoiceIds, string fileName)
        {
            _invoiceIds = invoiceIds;
            _fileName = fileName;
        }

        /// <summary>
        /// Wraps text in quotes and doubles any inner quotes, so a semicolon or quote in the text
        /// stays in one column; for example, a"b becomes "a""b", and null becomes "".
        /// </summary>
        private static string Field(string text) => "\"" + (text ?? string.Empty).Replace("\"", "\"\"") + "\"";

        public void CreateAndSaveExcelFile()
        {
            var lines = new List<string> { "Datum;Relatie;Dossiernummers;Inzake;Bedrag excl. btw;Btw;Totaal" };
            foreach (Guid id in _invoiceIds)
            {
                var concept = new ConceptInvoice(id);
                FinalInvoice final = Invoice.CreateFinalInvoice(concept);
                // The amounts use two decimals with the converter's Dutch format; the date is
                // written unquoted.
                lines.Add(string.Join(";", NorlaniaToStringConverter.DateToString(concept.Date), Field(concept.Client?.CompanyOrPersonFullName),
                    Field(concept.CaseNumbers), Field(concept.Concerning), final.TotalExclVat.ToString("0.00", NorlaniaTypeConverter.Dutch),
                    final.TotalVatAmount.ToString("0.00", NorlaniaTypeConverter.Dutch), final.TotalAmount.ToString("0.00", NorlaniaTypeConverter.Dutch)));
            }
            // Replaces any existing file, written as UTF-8 with a byte-order mark.
            File.WriteAllLines(_fileName, lines, Encoding.UTF8);
        }
    }
}
