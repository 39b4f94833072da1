/*
 * Tests office administration against the shared database: saving tags and roles, exporting
 * invoices to several accounting formats, exporting debtors and importing payments. Because xUnit
 * builds a new instance for every test, each test inserts its own client, a debit invoice (1000 at
 * 21% and 50 at 0%) and a credit invoice (-200 at 21%), all under random numbers. The expected
 * totals follow from these lines: 1000 × 1.21 + 50 = 1260 for the debit and -200 × 1.21 = -242 for
 * the credit. Dispose removes only the export folder; the rows stay until the fixture drops the
 * database.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ClosedXML.Excel;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.BusinessLayer.Export.Debtors;
using UriosCommon.BusinessLayer.Export.Invoices;
using UriosCommon.BusinessLayer.Import.Payments;
using Xunit;

namespace UriosCommon.Tests
{
    [Collection("Database")]
    public class OfficeAdministrationTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "zenvavex_export_" + Guid.NewGuid().ToString("N"));
        private readonly Guid _debit = Guid.NewGuid();
        private readonly Guid _credit = Guid.NewGuid();
        /// <summary>
        /// A random suffix keeps invoice and client numbers unique among tests that share one
        /// database.
        /// </summary>
        private readonly string _number = "D" + Guid.NewGuid().ToString("N").Substring(0, 6);

        public OfficeAdministrationTests(DatabaseFixture db)
        {
            Directory.CreateDirectory(_folder);
            Guid client = Guid.NewGuid();
            Insert("Clients", ("GUID", client), ("Number", "R" + _number), ("Type", 2), ("CompanyName", "Jansen B.V."), ("Address", "Kerkstraat"),
                ("HouseNumber", "1"), ("PostalCode", "1234 AB"), ("City", "Utrecht"), ("VatNumber", "NL001234567B01"));
            // The credit invoice is numbered as the debit one plus "C", which the exports check
            // for.
            Invoice(_debit, client, _number, true, (1000m, 0.21m), (50m, 0m));
            Invoice(_credit, client, _number + "C", false, (-200m, 0.21m));
        }

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void TagIsSavedAndReadBackForTheKindsOfDataItIsAvailableFor()
        {
            var tag = new Tag { Code = "SPD" + _number, Name = "Spoed", Color = -65536, AvailableForCases = true, AvailableForDeadlines = true };
            // Validation below Error passes, so warnings are allowed.
            Assert.True(tag.Validate().Validation < DataValidationEnumeration.Error);
            tag.Save();

            var read = new Tag(tag.Id);
            // Only the case and deadline flags were set, so the relations flag reads back false.
            Assert.Equal(("Spoed", -65536, true, false), (read.Name, read.Color, read.AvailableForCases, read.AvailableForRelations));
            // The lookup by object kind follows the saved availability flags.
            Assert.Contains(TagList.GetAvailableTagsForObject("Case"), t => t.Id == tag.Id);
            Assert.DoesNotContain(TagList.GetAvailableTagsForObject("Client"), t => t.Id == tag.Id);
            // A new, empty tag fails validation.
            Assert.True(new Tag().Validate().Validation >= DataValidationEnumeration.Error);
        }

        [Fact]
        public void OwnRoleIsNumberedFrom100AndFoundByNumberWhileAStandardRoleCannotBeDeleted()
        {
            // The number is the larger of the first own number and one past the last used number,
            // so a new role never reuses a number.
            var role = new Role { Name = "Getuige", Code = "getuige" + _number.ToLower(), Number = Math.Max(Role.FirstOwnNumber, Role.LastNumber + 1) };
            role.Save();

            Assert.True(role.Number >= 100);
            Assert.Equal("Getuige", Role.GetByNumber(role.Number).Name);
            Assert.Equal("Cliënt", Role.GetByNumber(0).Name);
            // Role 0 is a standard role; its delete validation is Fatal, while an own role may be
            // deleted.
            Assert.Equal(DataValidationEnumeration.Fatal, Role.GetByNumber(0).DeleteValidation().Validation);
            Assert.Equal(DataValidationEnumeration.Valid, role.DeleteValidation().Validation);
            Role.Delete(role.Id);
            Assert.Null(Role.GetByNumber(role.Number));
        }

        [Fact]
        public void YukiFileHoldsBothInvoicesWithTheCreditNegative()
        {
            XDocument xml = XDocument.Load(Export(new ExportInvoicesToYuki(), "yuki.xml"));
            XNamespace ns = ExportInvoicesToYuki.Namespace;
            var invoices = xml.Root.Elements(ns + "SalesInvoice").ToList();
            // Only the two inserted invoices are exported, in order, and the credit keeps its C
            // number.
            Assert.Equal(new[] { _number, _number + "C" }, invoices.Select(i => i.Element(ns + "Reference").Value));
            // Prices are written without VAT, with a dot and two decimals, one per invoice line;
            // the credit's price is negative.
            Assert.Equal(new[] { "1000.00", "50.00" }, invoices[0].Descendants(ns + "SalesPrice").Select(p => p.Value));
            Assert.Equal("-200.00", invoices[1].Descendants(ns + "SalesPrice").Single().Value);
            // The contact code is the client's Number.
            Assert.Equal("R" + _number, invoices[1].Descendants(ns + "ContactCode").Single().Value);
        }

        [Fact]
        public void AccountViewJournalPagesBalanceAndDebtorIsExportedOnce()
        {
            XDocument xml = XDocument.Load(Export(new ExportInvoicesToAccountView(), "av.xml"));
            // Only DJ_PAGE elements directly under BusinessObject count; any elsewhere are left
            // out.
            var pages = xml.Descendants("DJ_PAGE").Where(p => p.Parent.Name == "BusinessObject").ToList();
            Assert.Equal(2, pages.Count);
            // The first line holds the gross total: 1000 + 210 VAT + 50 = 1260 for the debit and
            // -242 for the credit.
            Assert.Equal("1260.00", pages[0].Elements("DJ_LINE").First().Element("AMOUNT").Value);
            Assert.Equal("-242.00", pages[1].Elements("DJ_LINE").First().Element("AMOUNT").Value);
            // Every page must balance: the AMOUNT values plus their VAT_AMT sum to zero.
            foreach (XElement page in pages)
                Assert.Equal(0m, page.Elements("DJ_LINE").Sum(l => decimal.Parse(l.Element("AMOUNT").Value, System.Globalization.CultureInfo.InvariantCulture)
                    + (l.Element("VAT_AMT") == null ? 0m : decimal.Parse(l.Element("VAT_AMT").Value, System.Globalization.CultureInfo.InvariantCulture))));

            var debtors = new ExportDebtorsToAccountView();
            debtors.Export(new[] { _debit, _credit }, Path.Combine(_folder, "av_deb.xml"));
            // Both invoices share one client, so it is exported once.
            Assert.Equal(1, debtors.NumberOfExportedDebtors);
            Assert.Equal("Jansen B.V.", XDocument.Load(Path.Combine(_folder, "av_deb.xml")).Descendants("ACCT_NAME").Single().Value);
        }

        [Fact]
        public void TextAndCsvFilesHaveALinePerBookingOrVatRate()
        {
            string[] afas = File.ReadAllLines(Export(new ExportInvoicesToAFASProfit(), "afas.txt"), System.Text.Encoding.GetEncoding(1252));
            // One header line, three lines for the debit invoice and two for the credit, read in
            // code page 1252.
            Assert.Equal(1 + 3 + 2, afas.Length);
            Assert.Contains("1260,00", afas[1].Split('\t'));
            // The credit's first line shows 242,00 without a minus sign.
            Assert.Contains("242,00", afas[4].Split('\t'));

            string[] imuis = File.ReadAllLines(Export(new ExportInvoicesToImuis(), "imuis.txt"));
            Assert.Equal(5, imuis.Length);
            // The fourth line carries the credit total with its minus sign.
            Assert.Contains("-242,00", imuis[3].Split(';'));

            string[] acumulus = File.ReadAllLines(Export(new ExportInvoicesToAcumulus(), "acumulus.csv"));
            // One header plus a row per VAT rate per invoice: two for the debit and one for the
            // credit.
            Assert.Equal(1 + 3, acumulus.Length);
            // The credit row ends with its amount without VAT, its VAT (-200 × 0.21 = -42) and its
            // total.
            Assert.EndsWith(";-200,00;-42,00;-242,00", acumulus[3]);

            string[] zoho = File.ReadAllLines(Export(new ExportInvoicesToZohoBooks(), "zoho.csv"));
            Assert.Equal(1 + 3, zoho.Length);
            // This CSV separates fields with semicolons but writes a dot decimal.
            Assert.Contains("-200.00", zoho[3].Split(';'));
        }

        [Fact]
        public void EBoekhoudenWorkbookHasARowPerVatRateWithItsCode()
        {
            using (var workbook = new XLWorkbook(Export(new ExportInvoicesToEBoekhoudenXls(), "eb.xlsx")))
            {
                IXLWorksheet sheet = workbook.Worksheet(1);
                // One header row and three VAT-rate rows end on row 4; column 9 holds the VAT code
                // and column 11 the total.
                Assert.Equal(4, sheet.LastRowUsed().RowNumber());
                Assert.Equal("HOOG_VERK_21", sheet.Cell(2, 9).GetString());
                Assert.Equal("GEEN", sheet.Cell(3, 9).GetString());
                Assert.Equal(-242m, sheet.Cell(4, 11).GetValue<decimal>());
            }
        }

        [Fact]
        public void SnelStartPaymentIsBookedOnItsInvoiceOnce()
        {
            string file = Path.Combine(_folder, "snelstart.csv");
            // The first data row books the invoice in the Debet column. The second pays 500 on a
            // known number in the Credit column, and the third pays on a number that does not
            // exist.
            File.WriteAllLines(file, new[]
            {
                "Datum;Boekstuk;Omschrijving;Factuurnummer;Debet;Credit",
                "01-03-2024;V1;Declaratie;" + _number + ";1.260,00;",
                "15-03-2024;B7;Betaling Jansen;" + _number + ";;500,00",
                "16-03-2024;B8;Onbekend;X" + _number + ";;10,00"
            });
            var importer = new ImportPaymentsFromSnelStart { Filename = file };
            importer.ImportPayments();

            // Only the credit row for a known invoice counts as a payment; the unknown number is
            // reported back.
            Assert.Equal(1, importer.CountSuccesfulImportedPayments);
            Assert.Equal(new[] { "X" + _number }, importer.UnknownInvoiceNumbers);
            Assert.Equal(500m, PaidOn(_debit));
            // Importing the same file again books nothing, and the paid total stays 500.
            importer.ImportPayments();
            Assert.Equal(0, importer.CountSuccesfulImportedPayments);
            Assert.Equal(500m, PaidOn(_debit));
        }

        private string Export(ExportInvoicesToAccountingSystem exporter, string name)
        {
            string file = Path.Combine(_folder, name);
            // The extra random id matches no invoice, so exactly the two inserted invoices must be
            // exported.
            exporter.Export(new[] { _debit, _credit, Guid.NewGuid() }, file);
            Assert.Equal(2, exporter.NumberOfExportedInvoices);
            return file;
        }

        private static decimal PaidOn(Guid invoice)
        {
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Payments";
                cmd.AddSum("PaymentsAmount");
                cmd.Where.AddWhere("PaymentsInvoiceGUID", invoice);
                cmd.Where.AddWhere("PaymentsIsDeleted", false);
                // The sum of all non-deleted payment amounts on the invoice.
                return cmd.ReadScalarAsDecimal();
            }
        }

        private static void Invoice(Guid id, Guid client, string number, bool debit, params (decimal amount, decimal vat)[] lines)
        {
            // The invoices are final (IsConcept false), and IsDebet separates debit from credit.
            Insert("Invoices", ("GUID", id), ("Number", number), ("Date", new DateTime(2024, 3, 1)), ("ClientGUID", client),
                ("IsConcept", false), ("IsDebet", debit), ("PayWithinDays", 14), ("Concerning", "Huurgeschil"));
            foreach (var (amount, vat) in lines)
                Insert("InvoiceLines", ("GUID", Guid.NewGuid()), ("InvoiceGUID", id), ("Amount", amount), ("VatPercentage", vat));
        }

        private static void Insert(string table, params (string field, object value)[] values)
        {
            using (IDbInsertCommand cmd = DataCommandFactory.Instance.GetInsertDataCommand())
            {
                cmd.TableName = table;
                foreach (var (field, value) in values)
                    cmd.AddValue(table + field, value);
                cmd.Execute();
            }
        }
    }
}
