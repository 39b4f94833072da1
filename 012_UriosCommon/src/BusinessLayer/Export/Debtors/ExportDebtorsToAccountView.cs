/*
 * Builds one XML tree, with a CONTACT element per debtor under a BusinessObject named CONTACT, and
 * saves it with a UTF-8 declaration. Values are put in as they are, with escaping left to
 * XElement. ADDRESS1 gets the joined street and house number, and no company flag is written.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace UriosCommon.BusinessLayer.Export.Debtors
{
    /// <summary>AccountView COM Talk XML of the debtors (CONTACT records of the debtors' sub-administration).</summary>
    public class ExportDebtorsToAccountView : ExportDebtorsToAccountingSystem
    {
        protected override void Write(IList<ExportedDebtor> debtors, string fileName)
        {
            var root = new XElement("AccountView",
                new XElement("BusinessObject", new XAttribute("Name", "CONTACT"), debtors.Select(debtor =>
                    new XElement("CONTACT",
                        new XElement("SUB_NR", debtor.Number),
                        new XElement("ACCT_NAME", debtor.Name),
                        new XElement("ADDRESS1", debtor.Address),
                        new XElement("POST_CODE", debtor.PostalCode),
                        new XElement("CITY", debtor.City),
                        new XElement("CNT_CODE", debtor.CountryCode),
                        new XElement("MAIL_BUS", debtor.Email),
                        new XElement("VAT_NO", debtor.VatNumber)))));
            // XDocument.Save writes the declaration first and replaces an existing file of that
            // name.
            new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(fileName);
        }
    }
}
