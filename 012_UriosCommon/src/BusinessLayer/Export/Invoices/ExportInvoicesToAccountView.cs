/*
 * Builds one DJ_PAGE per invoice with the journal, the period taken from the invoice month and the
 * description. Each page holds a debtor line with the total and one revenue line per VAT line,
 * saved with a UTF-8 declaration. The three configured codes are read once before the pages are
 * built, so every page uses the same accounts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace UriosCommon.BusinessLayer.Export.Invoices
{
    /// <summary>
    /// AccountView COM Talk XML: a sales journal page (DJ_PAGE) per invoice, with a debtor line of
    /// the total and a revenue line per VAT code; debit amounts positive, credit negative.
    /// </summary>
    public class ExportInvoicesToAccountView : ExportInvoicesToAccountingSystem
    {
        protected override void Write(IList<ExportedInvoice> invoices, string fileName)
        {
            string journal = ExportFormat.SalesJournal;
            string debtors = ExportFormat.DebtorsAccount;
            string revenue = ExportFormat.RevenueAccount;
            // In each page, the debtor line passes a null VAT code and Line omits VAT_CODE and
            // VAT_AMT for it, because XElement ignores null content. Revenue lines are negated: a
            // VAT line of 100.00 with 21.00 VAT gives AMOUNT -100.00 and VAT_AMT -21.00.
            var root = new XElement("AccountView",
                new XElement("BusinessObject", new XAttribute("Name", "DJ_PAGE"), invoices.Select(invoice =>
                    new XElement("DJ_PAGE",
                        new XElement("DJ_CODE", journal),
                        new XElement("PERIOD", invoice.Date.Month),
                        new XElement("HDR_DESC", invoice.Description),
                        Line(invoice, debtors, invoice.Total, null, 0m),
                        invoice.Lines.Select(line => Line(invoice, revenue, -line.Amount, VatCode(line.VatPercentage), -line.VatAmount))))));
            new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(fileName);
        }

        private static XElement Line(ExportedInvoice invoice, string account, decimal amount, string vatCode, decimal vatAmount)
        {
            // SUB_NR carries the debtor number on every line, revenue lines included. Amounts use
            // the invariant format with a point.
            return new XElement("DJ_LINE",
                new XElement("TRN_DATE", ExportFormat.IsoDate(invoice.Date)),
                new XElement("ACCT_NR", account),
                new XElement("SUB_NR", invoice.Debtor.Number),
                new XElement("INV_NR", invoice.Number),
                new XElement("TRN_DESC", invoice.Description),
                new XElement("AMOUNT", ExportFormat.Amount(amount)),
                vatCode == null ? null : new XElement("VAT_CODE", vatCode),
                vatCode == null ? null : new XElement("VAT_AMT", ExportFormat.Amount(vatAmount)),
                new XElement("EXP_DATE", ExportFormat.IsoDate(invoice.DueDate)));
        }

        /// <summary>AccountView's sales VAT codes: 0 none, 1 low, 2 high.</summary>
        private static string VatCode(decimal vatPercentage) => ExportFormat.VatLevel(vatPercentage).ToString();
    }
}
