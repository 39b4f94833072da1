/*
 * Tests rule helpers: IBAN checks, an insertion-ordered Set, template text checks, and joining
 * text into lists. It also runs documents through DocumentGenerator, from an XML template written
 * to a temporary file and a dictionary-backed template body. The generated documents are then
 * checked page by page, written to PDF and split into print jobs per printer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Norlania.Library.DataStructure;
using Norlania.Library.DataTypes;
using Norlania.Library.Iban;
using Norlania.Library.Printing;
using Xunit;

namespace Norlania.Library.Tests
{
    public class RulesTests
    {
        [Theory]
        [InlineData("NL91 ABNA 0417 1643 00", true)]
        [InlineData("nl91abna0417164300", true)]
        [InlineData("BE68 5390 0754 7034", true)]
        [InlineData("NL92 ABNA 0417 1643 00", false)]
        [InlineData("NL91 ABNA 0417 1643 0", false)]
        [InlineData("", false)]
        public void IbanCheck(string iban, bool valid)
        {
            // Spaces and lowercase letters are accepted; a changed check digit, a missing digit or
            // an empty string fails.
            Assert.Equal(valid, IbanValidator.IsValid(iban));
        }

        [Fact]
        public void SetKeepsFirstInsertionOrder()
        {
            // Duplicates are dropped, order follows the first insertion, and Add returns false for
            // an existing item.
            var set = new Set<string>(new[] { "b", "a", "b", "c" });
            Assert.False(set.Add("a"));
            Assert.Equal(new[] { "b", "a", "c" }, set.ToArray());
        }

        [Fact]
        public void TemplateCheckNeedsEveryGroupAndNoForbiddenText()
        {
            // Every list is a group. The text must hold one entry from each group, and entries
            // that start with "NOT " must be absent. The test passes with only the second address
            // placeholder present, so the entries of a group are alternatives.
            var conjuncts = StringTools.ConjunctsBuilder(new List<string> { "ReportHead" },
                new List<string> { "[%letter.address%]", "[%brief.adres%]" }, new List<string> { "NOT [%reminder." });
            Assert.True(StringTools.ContainsConjuncts("<ReportHead/>[%brief.adres%]", conjuncts));
            Assert.False(StringTools.ContainsConjuncts("<ReportHead/>[%brief.adres%][%reminder.date%]", conjuncts));
            Assert.False(StringTools.ContainsConjuncts("[%brief.adres%]", conjuncts));
            // Null and whitespace-only parts are skipped along with their separators.
            Assert.Equal("A, B", StringTools.JoinSkipEmpty(", ", "A", " ", null, "B"));
            // The last two items are joined with the given word, the others with commas.
            Assert.Equal("A, B en C", new[] { "A", "B", "C" }.CreateEnumerationText("en"));
        }

        private class Body : ITemplateBody
        {
            public Dictionary<string, string> Values = new Dictionary<string, string>();
            public List<ITemplateBody> Rows = new List<ITemplateBody>();
            public string GetValue(string key) => Values.TryGetValue(key, out var v) ? v : null;
            /// <summary>
            /// Rows exist only for the source "invoice.lines"; any other source gets null.
            /// </summary>
            public IEnumerable<ITemplateBody> GetRows(string source) => source == "invoice.lines" ? Rows : null;
        }

        private static PrintableDocument Generate(int rows)
        {
            // DocumentTemplate is built from a path, so the template text goes to a temporary file
            // that is deleted after generation.
            string file = Path.GetTempFileName();
            // ReportHead is laid out on the first page, PageHead on the following pages and Page
            // on every page; page.number and page.count are filled per page.
            File.WriteAllText(file, @"<Template FontSize='10'>
  <ReportHead><Text X='20' Y='50' Width='90' Height='20'>Declaratie [%invoice.number%]</Text></ReportHead>
  <PageHead><Text X='20' Y='20' Width='90' Height='5'>Vervolg [%invoice.number%]</Text></PageHead>
  <Page><Text X='20' Y='285' Width='170' Height='5'>Pagina [%page.number%] van [%page.count%]</Text></Page>
  <Table Source='invoice.lines' X='20' Y='100' Bottom='150' ContinueY='40' RowHeight='10'>
    <Column Width='100' Header='Omschrijving'>[%line.text%]</Column>
  </Table>
</Template>");
            var body = new Body();
            body.Values["invoice.number"] = "2024-0007";
            body.Values["t.+salary"] = "Salaris";
            for (int i = 0; i < rows; i++)
                body.Rows.Add(new Body { Values = { ["line.text"] = i == 0 ? "[%t.+salary%]" : "Regel " + i } });
            var document = new DocumentGenerator { Template = new DocumentTemplate(file), TemplateBody = body }.GenerateDocument(null);
            File.Delete(file);
            return document;
        }

        [Fact]
        public void GeneratorFillsFieldsAndFlowsRowsOverPages()
        {
            // Header at 100, rows from 115 in steps of 10 up to 150: 3 rows on page one, then from 55 on.
            PrintableDocument document = Generate(6);
            // With six rows, three fit on page one and the other three move to page two.
            Assert.Equal(2, document.Pages.Count);
            string first = document.Pages[0].GetText();
            Assert.Contains("Declaratie 2024-0007", first);
            Assert.Contains("Salaris", first);
            Assert.Contains("Pagina 1 van 2", first);
            string second = document.Pages[1].GetText();
            Assert.Contains("Vervolg 2024-0007", second);
            Assert.Contains("Regel 5", second);
            // The report head must not be repeated on the next page.
            Assert.DoesNotContain("Declaratie", second);
        }

        [Fact]
        public void PdfFacadeWritesAPdfFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The test does not create the output folder, so CreatePdfFile has to create it.
            var facade = new PdfFacade { OutputFolder = folder, FileName = "test.pdf", PrintableDocuments = new[] { Generate(4) } };
            facade.CreatePdfFile(null);
            byte[] bytes = File.ReadAllBytes(facade.OutputFile);
            // A PDF file starts with the ASCII signature %PDF.
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void PrinterSendsFirstPagesAndExtraPagesToTheirOwnPrinters()
        {
            var first = new System.Drawing.Printing.PrinterSettings();
            var extra = new System.Drawing.Printing.PrinterSettings();
            // The six-row document has two pages and the one-row document has one.
            var printer = new DocumentPrinter { Documents = new[] { Generate(6), Generate(1) }, PrinterSettingsFirstPage = first, PrinterSettingExtraPages = extra };
            var jobs = printer.CreateJobs();
            // Each document's first page goes to the first-page printer and the rest to the
            // extra-pages printer, one job per page in document order.
            Assert.Equal(new[] { first, extra, first }, jobs.Select(j => j.Key).ToArray());
            Assert.Equal(new[] { 1, 1, 1 }, jobs.Select(j => j.Value.Count).ToArray());
        }
    }
}
