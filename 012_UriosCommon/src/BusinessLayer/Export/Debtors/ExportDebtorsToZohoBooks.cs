/*
 * Writes a header with Zoho's column names, then one semicolon-separated line per debtor.
 * UTF8Encoding(true) makes File.WriteAllLines start the file with a byte order mark.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UriosCommon.BusinessLayer.Export.Debtors
{
    /// <summary>Zoho Books contact import: semicolon-separated values with Zoho's column names.</summary>
    public class ExportDebtorsToZohoBooks : ExportDebtorsToAccountingSystem
    {
        protected override void Write(IList<ExportedDebtor> debtors, string fileName)
        {
            var lines = new List<string>
            {
                ExportFormat.Line(';', "Display Name", "Company Name", "Contact Type", "Customer Number", "EmailID", "Billing Address",
                    "Billing City", "Billing Code", "Billing Country", "Tax Registration Number")
            };
            // Display Name always gets the debtor's name, while Company Name is filled only for
            // companies. Contact Type is always "customer".
            lines.AddRange(debtors.Select(debtor => ExportFormat.Line(';', debtor.Name, debtor.IsCompany ? debtor.Name : string.Empty, "customer",
                debtor.Number, debtor.Email, debtor.Address, debtor.City, debtor.PostalCode, debtor.CountryCode, debtor.VatNumber)));
            ExportFormat.WriteLines(fileName, lines, new UTF8Encoding(true));
        }
    }
}
