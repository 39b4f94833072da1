using System.Collections.Generic;
using System.Linq;

namespace UriosCommon.BusinessLayer.Export.Debtors
{
    /// <summary>iMUIS debtors as semicolon-separated text without header: number, name, address, postal code, city, country, e-mail, VAT number.</summary>
    public class ExportDebtorsToImuis : ExportDebtorsToAccountingSystem
    {
        protected override void Write(IList<ExportedDebtor> debtors, string fileName)
        {
            ExportFormat.WriteLines(fileName, debtors.Select(debtor => ExportFormat.Line(';', debtor.Number, debtor.Name, debtor.Address,
                debtor.PostalCode, debtor.City, debtor.CountryCode, debtor.Email, debtor.VatNumber)), ExportFormat.Windows1252);
        }
    }
}
