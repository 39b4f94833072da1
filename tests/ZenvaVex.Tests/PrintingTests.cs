using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Norlania.Library.Printing;
using Norlania.BusinessLogic;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using Xunit;
using ZenvaVex.Commands;
using ZenvaVex.Forms.PrintPreviewGui;

namespace ZenvaVex.Tests
{
    /// <summary>Print previews and printing on paper, as the program opens them for its documents.</summary>
    [Collection("Database")]
    public class PrintingTests
    {
        public PrintingTests(DatabaseFixture db) { }

        /// <summary>A new insolvency case's Recofa report over a month of 2026, shown in its print preview as the program shows it.</summary>
        private static PrintPreviewForm ShowMonthReport(string caseName, string insolvencyNumber, int month, out RecofaReport report)
        {
            var curator = new Employee { FullName = "Curator " + caseName, ShortName = "CU" + month };
            curator.Save();
            var c = new Case { Name = caseName, CaseType = CaseType.Insolvency, EmployeeId = curator.Id, InsolvencyNumber = insolvencyNumber };
            c.Save();
            report = RecofaTools.NewReport(c);
            report.BeginDate = new DateTime(2026, month, 1);
            report.EndDate = report.BeginDate.AddMonths(1).AddDays(-1);
            RecofaTools.SaveReport(report);
            RecofaReportCommands.ShowReport(report);
            Application.DoEvents();
            return Application.OpenForms.OfType<PrintPreviewForm>().Last();
        }

        /// <summary>The Recofa report's preview draws its text: blanking the texts takes dark pixels off the page.</summary>
        [Fact]
        public void PreviewDrawsTheTextOfItsPage()
        {
            PrintPreviewForm preview = ShowMonthReport("Failliet Drukkerij BV", "F.01/26/15", 3, out RecofaReport report);

            int withText = DarkPixels(preview);
            PrintableDocument document = RecofaReportCommands.GeneratePrintableRecofaReports(new IBusinessObject[] { report }).Single();
            foreach (TextElement text in document.Pages.SelectMany(page => page.Elements.OfType<TextElement>())) text.Text = string.Empty;
            preview.SetPrintableDocuments(new[] { document });
            preview.RefreshPreview();
            int withoutText = DarkPixels(preview);
            preview.Close();

            Assert.True(withText > withoutText + 1000, withText + " dark pixels with the text, " + withoutText + " without");
        }

        /// <summary>
        /// "Afdrukken" in the report's preview, OK in the printer dialog: the pages go to the default printer, the
        /// PDF printer of CUPS (.ci/setup), which writes them as a PDF file into ~/PDF.
        /// </summary>
        [Fact]
        public void PrintedOnPaperTheReportEndsAsAPdfFromThePdfPrinter()
        {
            string output = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            DateTime printed = DateTime.Now.AddSeconds(-1);
            PrintPreviewForm preview = ShowMonthReport("Failliet Papier BV", "F.01/26/16", 4, out _);

            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    Form dialog = Application.OpenForms.OfType<Form>().FirstOrDefault(form => form.Modal && form.AcceptButton != null);
                    if (dialog == null) return;
                    timer.Stop();
                    dialog.AcceptButton.PerformClick();
                };
                timer.Start();
                preview.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(button => button.Text.Trim() == "Afdrukken").PerformClick();
            }
            Assert.True(preview.IsDisposed);

            FileInfo pdf = null;
            for (int i = 0; i < 60 && pdf == null; i++, System.Threading.Thread.Sleep(500))
                pdf = Directory.Exists(output) ? new DirectoryInfo(output).GetFiles("*.pdf").FirstOrDefault(file => file.LastWriteTime >= printed) : null;
            Assert.NotNull(pdf);
            Assert.StartsWith("%PDF", File.ReadAllText(pdf.FullName).Substring(0, 4));
        }

        /// <summary>Dark pixels of the preview's page panel.</summary>
        private static int DarkPixels(Form form)
        {
            Panel page = form.Controls.OfType<Panel>().First(panel => panel.Dock == DockStyle.Fill);
            using (var bitmap = new Bitmap(page.Width, page.Height))
            {
                page.DrawToBitmap(bitmap, new Rectangle(0, 0, page.Width, page.Height));
                int count = 0;
                for (int x = 0; x < bitmap.Width; x++)
                    for (int y = 0; y < bitmap.Height; y++)
                        if (bitmap.GetPixel(x, y).GetBrightness() < 0.3f) count++;
                return count;
            }
        }
    }
}
