/*
 * Builds one UBL document for a single final invoice, as an Invoice or, for a credit invoice, a
 * CreditNote, and keeps its text in XmlString. CreateExportFile re-reads the invoice through
 * ExportedInvoice.Read, so the amounts per VAT rate and the debtor come from the database. The
 * supplier comes from the FinalInvoice's sender and the office settings in Configuration.
 * XmlString stays null until CreateExportFile has run. CreateAndSaveExportFile runs it, writes the
 * text to a file and turns the expected failures into false.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UriosCommon.BusinessLayer.Entities;

namespace UriosCommon.BusinessLayer.Export.Invoices
{
    /// <summary>
    /// A final invoice as UBL 2.1 (SI-UBL) XML for e-invoicing through eConnect, with its PDF embedded
    /// as attachment; a credit invoice becomes a CreditNote.
    /// </summary>
    public class ExportInvoicesToEConnect
    {
        /// <summary>
        /// Basic and aggregate component namespaces, declared with the cbc and cac prefixes on the
        /// root element.
        /// </summary>
        private static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        private static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        /// <summary>
        /// Only its Id and Sender are used; all amounts come from the re-read ExportedInvoice.
        /// </summary>
        private readonly FinalInvoice _invoice;
        /// <summary>
        /// Path of the PDF to embed; when no file exists there, the document gets no attachment.
        /// </summary>
        private readonly string _pdfFile;

        public ExportInvoicesToEConnect(FinalInvoice invoice, string pdfFile)
        {
            _invoice = invoice;
            _pdfFile = pdfFile;
        }

        public string XmlString { get; private set; }

        public void CreateExportFile()
        {
            // Read returns nothing for a concept, deleted or unknown invoice, which stops the
            // export with a UriosException that carries a Dutch user message.
            ExportedInvoice invoice = ExportedInvoice.Read(new[] { _invoice.Id }).FirstOrDefault()
                                      ?? throw new UriosException("Invoice " + _invoice.Id + " is not final.", "Alleen definitieve declaraties kunnen naar eVerbinding.");
            string kind = invoice.IsCredit ? "CreditNote" : "Invoice";
            // The root namespace follows the document kind, so Invoice and CreditNote each get
            // their own.
            XNamespace root = "urn:oasis:names:specification:ubl:schema:xsd:" + kind + "-2";
            // ExportedInvoice stores credit amounts as negative values; multiplying by -1 writes
            // them positive in a CreditNote, so a line of -100.00 becomes 100.00.
            decimal sign = invoice.IsCredit ? -1m : 1m;
            // Every monetary element goes through this helper, so each carries currencyID EUR and
            // the credit sign.
            XElement Amount(string name, decimal value) => new XElement(Cbc + name, new XAttribute("currencyID", "EUR"), ExportFormat.Amount(sign * value));
            // LINQ to XML skips null children, so a blank VAT number leaves out PartyTaxScheme and
            // a blank number leaves out the legal entity's CompanyID.
            XElement Party(string name, string number, string street, string postalCode, string city, string country, string vatNumber) =>
                new XElement(Cac + "Party",
                    new XElement(Cac + "PartyName", new XElement(Cbc + "Name", name)),
                    new XElement(Cac + "PostalAddress", new XElement(Cbc + "StreetName", street), new XElement(Cbc + "CityName", city),
                        new XElement(Cbc + "PostalZone", postalCode), new XElement(Cac + "Country", new XElement(Cbc + "IdentificationCode", country))),
                    string.IsNullOrWhiteSpace(vatNumber) ? null : new XElement(Cac + "PartyTaxScheme", new XElement(Cbc + "CompanyID", vatNumber),
                        new XElement(Cac + "TaxScheme", new XElement(Cbc + "ID", "VAT"))),
                    new XElement(Cac + "PartyLegalEntity", new XElement(Cbc + "RegistrationName", name), string.IsNullOrWhiteSpace(number) ? null : new XElement(Cbc + "CompanyID", number)));
            ILetterSender sender = _invoice.Sender;
            Configuration config = Configuration.Instance;
            // DueDate is left out on a credit note, and the PDF is base64-embedded only when the
            // file exists. The supplier's country is fixed to NL. Each VAT line gives a
            // TaxSubtotal and a document line, with category Z at 0% and S otherwise. Lines are
            // numbered from 1 with quantity 1 and the line amount as price. UBL fixes the order of
            // these children, so any new element must go in its place in that sequence.
            var document = new XElement(root + kind,
                new XAttribute(XNamespace.Xmlns + "cbc", Cbc), new XAttribute(XNamespace.Xmlns + "cac", Cac),
                new XElement(Cbc + "UBLVersionID", "2.1"),
                new XElement(Cbc + "CustomizationID", "urn:cen.eu:en16931:2017#compliant#urn:fdc:nen.nl:nlcius:v1.0"),
                new XElement(Cbc + "ID", invoice.Number),
                new XElement(Cbc + "IssueDate", ExportFormat.IsoDate(invoice.Date)),
                invoice.IsCredit ? null : new XElement(Cbc + "DueDate", ExportFormat.IsoDate(invoice.DueDate)),
                new XElement(Cbc + (invoice.IsCredit ? "CreditNoteTypeCode" : "InvoiceTypeCode"), invoice.IsCredit ? "381" : "380"),
                new XElement(Cbc + "Note", invoice.Description),
                new XElement(Cbc + "DocumentCurrencyCode", "EUR"),
                File.Exists(_pdfFile) ? new XElement(Cac + "AdditionalDocumentReference", new XElement(Cbc + "ID", invoice.Number),
                    new XElement(Cac + "Attachment", new XElement(Cbc + "EmbeddedDocumentBinaryObject", new XAttribute("mimeCode", "application/pdf"),
                        new XAttribute("filename", Path.GetFileName(_pdfFile)), Convert.ToBase64String(File.ReadAllBytes(_pdfFile))))) : null,
                new XElement(Cac + "AccountingSupplierParty", Party(sender.FullName, sender.TradeRegisterNumber, config.GetSettingAsString("OfficeAddress"),
                    config.GetSettingAsString("OfficePostcode"), config.GetSettingAsString("OfficeTown"), "NL", sender.VatNumber)),
                new XElement(Cac + "AccountingCustomerParty", Party(invoice.Debtor.Name, invoice.Debtor.Number, invoice.Debtor.Address,
                    invoice.Debtor.PostalCode, invoice.Debtor.City, invoice.Debtor.CountryCode, invoice.Debtor.VatNumber)),
                new XElement(Cac + "TaxTotal", Amount("TaxAmount", invoice.VatAmount), invoice.Lines.Select(line =>
                    new XElement(Cac + "TaxSubtotal", Amount("TaxableAmount", line.Amount), Amount("TaxAmount", line.VatAmount),
                        new XElement(Cac + "TaxCategory", new XElement(Cbc + "ID", line.VatPercentage == 0 ? "Z" : "S"),
                            new XElement(Cbc + "Percent", ExportFormat.Amount(line.VatPercent)), new XElement(Cac + "TaxScheme", new XElement(Cbc + "ID", "VAT")))))),
                new XElement(Cac + "LegalMonetaryTotal", Amount("LineExtensionAmount", invoice.AmountExclVat), Amount("TaxExclusiveAmount", invoice.AmountExclVat),
                    Amount("TaxInclusiveAmount", invoice.Total), Amount("PayableAmount", invoice.Total)),
                invoice.Lines.Select((line, i) => new XElement(Cac + (invoice.IsCredit ? "CreditNoteLine" : "InvoiceLine"),
                    new XElement(Cbc + "ID", i + 1),
                    new XElement(Cbc + (invoice.IsCredit ? "CreditedQuantity" : "InvoicedQuantity"), new XAttribute("unitCode", "C62"), "1"),
                    Amount("LineExtensionAmount", line.Amount),
                    new XElement(Cac + "Item", new XElement(Cbc + "Name", invoice.Description),
                        new XElement(Cac + "ClassifiedTaxCategory", new XElement(Cbc + "ID", line.VatPercentage == 0 ? "Z" : "S"),
                            new XElement(Cbc + "Percent", ExportFormat.Amount(line.VatPercent)), new XElement(Cac + "TaxScheme", new XElement(Cbc + "ID", "VAT")))),
                    new XElement(Cac + "Price", Amount("PriceAmount", line.Amount)))));
            // Serializes the document to XmlString; this is the only place it is set.
            XmlString = new XDocument(new XDeclaration("1.0", "UTF-8", null), document).ToString();
        }

        /// <summary>Writes the XML to file; false when the invoice cannot be exported (it is then not attached).</summary>
        public bool CreateAndSaveExportFile(string file)
        {
            // Only a UriosException (invoice not final) or a file error gives false; any other
            // exception reaches the caller.
            try
            {
                CreateExportFile();
                File.WriteAllText(file, XmlString);
                return true;
            }
            catch (Exception exc) when (exc is UriosException || exc is IOException || exc is UnauthorizedAccessException)
            {
                // False tells the caller that no XML file was written for this invoice.
                return false;
            }
        }
    }
}
