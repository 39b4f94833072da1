/*
 * Turns exported invoices into one Yuki SalesInvoices XML document. Each invoice becomes a
 * SalesInvoice that carries the debtor as its contact and one invoice line per VAT line. Every
 * line has quantity 1 and the line's amount excluding VAT as sales price, so a credit invoice's
 * lines carry negative prices. All lines book on the same revenue account. The VAT percentage
 * comes from the line, and the VAT type is mapped through VatType.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace UriosCommon.BusinessLayer.Export.Invoices
{
    /// <summary>Yuki sales invoices XML: one SalesInvoice per invoice with its contact and one line per VAT percentage.</summary>
    public class ExportInvoicesToYuki : ExportInvoicesToAccountingSystem
    {
        /// <summary>
        /// Every element in Write is created in this namespace.
        /// </summary>
        public static readonly XNamespace Namespace = "urn:xmlns:http://www.theyukicompany.com:salesinvoices";

        protected override void Write(IList<ExportedInvoice> invoices, string fileName)
        {
            XNamespace ns = Namespace;
            // Read once; every line of every invoice uses this ledger account.
            string account = ExportFormat.RevenueAccount;
            // The invoice description is repeated as the product description on each line, and
            // VATIncluded is false because SalesPrice is the amount excluding VAT.
            var root = new XElement(ns + "SalesInvoices", invoices.Select(invoice =>
                new XElement(ns + "SalesInvoice",
                    new XElement(ns + "Reference", invoice.Number),
                    new XElement(ns + "Subject", invoice.Description),
                    new XElement(ns + "PaymentMethod", "ElectronicTransfer"),
                    new XElement(ns + "Process", "true"),
                    new XElement(ns + "EmailToCustomer", "false"),
                    new XElement(ns + "Date", ExportFormat.IsoDate(invoice.Date)),
                    new XElement(ns + "DueDate", ExportFormat.IsoDate(invoice.DueDate)),
                    new XElement(ns + "Contact",
                        new XElement(ns + "ContactCode", invoice.Debtor.Number),
                        new XElement(ns + "FullName", invoice.Debtor.Name),
                        new XElement(ns + "CountryCode", invoice.Debtor.CountryCode),
                        new XElement(ns + "City", invoice.Debtor.City),
                        new XElement(ns + "Zipcode", invoice.Debtor.PostalCode),
                        new XElement(ns + "AddressLine_1", invoice.Debtor.Address),
                        new XElement(ns + "EmailAddress", invoice.Debtor.Email),
                        new XElement(ns + "ContactType", invoice.Debtor.IsCompany ? "Company" : "Person"),
                        new XElement(ns + "VATNumber", invoice.Debtor.VatNumber)),
                    new XElement(ns + "InvoiceLines", invoice.Lines.Select(line =>
                        new XElement(ns + "InvoiceLine",
                            new XElement(ns + "ProductQuantity", "1"),
                            new XElement(ns + "Product",
                                new XElement(ns + "Description", invoice.Description),
                                new XElement(ns + "SalesPrice", ExportFormat.Amount(line.Amount)),
                                new XElement(ns + "VATPercentage", ExportFormat.Amount(line.VatPercent)),
                                new XElement(ns + "VATIncluded", "false"),
                                new XElement(ns + "VATType", VatType(line.VatPercentage)),
                                new XElement(ns + "GLAccountCode", account))))))));
            // Saved with a utf-8 declaration under the given name.
            new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(fileName);
        }

        /// <summary>Yuki's VAT types: 1 high, 2 low, 3 zero rate.</summary>
        private static int VatType(decimal vatPercentage)
        {
            // Maps the shared VAT level to Yuki's numbering: level 2 gives 1, level 1 gives 2, and
            // level 0 or any other value gives 3.
            switch (ExportFormat.VatLevel(vatPercentage))
            {
                case 2: return 1;
                case 1: return 2;
                default: return 3;
            }
        }
    }
}
