/*
 * Builds printable documents for report objects and retainer requests from XML templates in the
 * insolvency template folder, shows them in a preview form, and prints or deletes them from that
 * form. Each generation path loads a DocumentTemplate into a DocumentGenerator and attaches a body
 * object as its TemplateBody. It then sets the entity on that body before each GenerateDocument
 * call. Template load failures show a message box and yield an empty list or null instead of
 * throwing. Preview buttons are wired to delete handlers that read the form's CurrentSourceId, and
 * to a print handler that closes the form after printing.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Norlania.BusinessLogic;
using Norlania.Library.Printing;
using ZenvaVex.Forms;
using ZenvaVex.Forms.PrintPreviewGui;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.Printing;
using Norlania.Library.DataTypes;

namespace ZenvaVex.Commands
{
    internal static class RecofaReportCommands
    {
        public static void ShowReport(Guid reportId)
        {
            // An empty id opens nothing and shows no message.
            if (reportId == Guid.Empty) return;
            ShowReport(new RecofaReport(reportId));
        }
        public static void ShowReport(RecofaReport report)
        {
            // The report is wrapped in a one-item list so the multi-report generator can be
            // reused. If the template fails to load, that generator returns an empty list and the
            // preview opens with no pages.
            var reports = new List<IBusinessObject>(1);
            reports.Add(report);
            IList<PrintableDocument> documents = GeneratePrintableRecofaReports(reports);
            var previewForm = new PrintPreviewForm(documents);
            previewForm.PreviewOnly = true;
            previewForm.IsInvoiceNumberVisible = false;
            previewForm.IsSpecificationCheckVisible = false;
            previewForm.IsDeleteDocumentVisible = true;
            // Deletion is resolved per shown document: the handler finds the report from the form
            // itself, not from the report captured here.
            previewForm.DeleteDocumentClicked += OnDeleteReportClicked;
            // The anonymous handler captures this documents list and this form, so printing sends
            // exactly the pages generated here and then closes this preview.
            previewForm.PrintClicked += delegate { PrintDocuments(documents, previewForm); };
            GuiMethods.ShowForm(previewForm);
        }
        private static void OnDeleteReportClicked(object sender, EventArgs e)
        {
            // The sender is a control on the preview, so FindForm walks up to the PrintPreviewForm
            // that raised the event. CurrentSourceId then names the report of the page being
            // viewed.
            var form = (PrintPreviewForm)((Control)sender).FindForm();
            Guid reportId = form.CurrentSourceId;
            if (reportId == Guid.Empty)
            {
                MessageBox.Show("Geen verslag.");
                return;
            }
            var report = new RecofaReport(reportId);
            // The confirmation shows the report number and its begin and end dates so the user can
            // check which report goes. Only a Yes answer deletes it and closes the preview; any
            // other answer leaves both untouched.
            if (MessageBox.Show("Weet u zeker dat u verslag:" +
                Environment.NewLine +
                "Nummer: " + report.Number + Environment.NewLine +
                "Periode: " + DateTools.ToLongDutchDate(report.BeginDate, false) + " t/m " + DateTools.ToLongDutchDate(report.EndDate, false) + Environment.NewLine +
                "wilt verwijderen?", "Verslag verwijderen?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                report.Delete();
                form.Close();
            }
        }

        private static void OnDeleteRetainerRequestClicked(object sender, EventArgs e)
        {
            // Same flow as report deletion, but the id is read as a retainer request and the
            // confirmation lists its first and last report numbers instead of a single number.
            var form = (PrintPreviewForm)((Control)sender).FindForm();
            Guid requestId = form.CurrentSourceId;
            if (requestId == Guid.Empty)
            {
                MessageBox.Show("Geen voorschotverzoeken.");
                return;
            }
            var request = new RecofaRetainerRequest(requestId);
            if (MessageBox.Show("Weet u zeker dat u het voorschotverzoek:" +
                Environment.NewLine +
                "Verslagen: " + request.FirstReportNumber + " t/m " + request.LastReportNumber + Environment.NewLine +
                "Periode: " + DateTools.ToLongDutchDate(request.BeginDate, false) + " t/m " + DateTools.ToLongDutchDate(request.EndDate, false) + Environment.NewLine +
                "wilt verwijderen?", "Voorschotverzoek verwijderen?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                request.Delete();
                form.Close();
            }
        }

        public static void PrintReport(RecofaReport report)
        {
            PrinterSettings printerSettings;
            // The printer dialog comes first, so cancelling it returns before any template is
            // read.
            if (!GuiMethods.ShowPrinterDialog(out printerSettings)) return;
            InsolvencyRecofaReportBody body;
            DocumentGenerator generator;
            // On template failure the helper has already shown a message, so returning here just
            // stops silently.
            if (!CreateGeneratorAndBody(out generator, out body)) return;
            body.RecofaReport = report;
            var documents = new List<PrintableDocument>();
            // Unlike the reminder path, which passes a background fetched for the sender, null is
            // passed to GenerateDocument here.
            documents.Add(generator.GenerateDocument(null));
            var documentPrinter = new DocumentPrinter() { Documents = documents };
            documentPrinter.Print(printerSettings);
        }
        public static void PrintDocuments(IList<PrintableDocument> documents, PrintPreviewForm previewForm)
        {
            PrinterSettings printerSettings;
            if (!GuiMethods.ShowPrinterDialog(out printerSettings)) return;
            var documentPrinter = new DocumentPrinter() { Documents = documents };
            documentPrinter.Print(printerSettings);
            // The preview closes only after Print returns; cancelling the printer dialog leaves it
            // open.
            previewForm.Close();
        }
        public static bool CreateGeneratorAndBody(out DocumentGenerator generator, out InsolvencyRecofaReportBody body)
        {
            // Both out values are assigned before the try, so callers get non-null objects even
            // when false is returned. In that case the generator has no usable template.
            body = new InsolvencyRecofaReportBody();
            generator = new DocumentGenerator();
            string templateFilename = Path.Combine(Global.InsolvencyTemplatePath, "TijdregistratiePerTijdschrijfgroep.xml");
            try
            {
                generator.Template = new DocumentTemplate(templateFilename);
                // The body becomes the generator's TemplateBody by reference. This is why callers
                // can set RecofaReport on the body afterwards and have GenerateDocument render
                // that report.
                generator.TemplateBody = body;
            }
            catch (IOException ex)
            {
                MessageBox.Show("Fout tijdens laden van het sjabloon 'TijdregistratiePerTijdschrijfgroep'. " +
                    "Controleer of '" + templateFilename + "' beschikbaar is en correct gespeld is." +
                    Environment.NewLine + ex.Message, "Geen sjabloon");
                return false;
            }
            catch (XmlException ex)
            {
                MessageBox.Show("Fout tijdens laden van het sjabloon 'TijdregistratiePerTijdschrijfgroep'. " +
                    "Controleer in het XML bestand " + ex.SourceUri + " de syntax op regel " +
                    ex.LineNumber + " positie " + ex.LinePosition + "." +
                    Environment.NewLine + ex.Message, "Fout in sjabloon");
                return false;
            }
            return true;
        }
        public static IList<PrintableDocument> GeneratePrintableRecofaReports(IEnumerable<IBusinessObject> reports)
        {
            InsolvencyRecofaReportBody body;
            DocumentGenerator generator;
            if (!CreateGeneratorAndBody(out generator, out body)) return new List<PrintableDocument>(0);
            var documents = new List<PrintableDocument>();
            // Each item is cast to RecofaReport, so any other IBusinessObject in the sequence
            // raises InvalidCastException. One body is reused and re-pointed at each report before
            // each generation, so documents come out in input order, one per report.
            foreach (RecofaReport report in reports)
            {
                body.RecofaReport = report;
                documents.Add(generator.GenerateDocument(null));
            }
            return documents;
        }
        public static void ShowRetainerRequest(Guid requestId)
        {
            if (requestId == Guid.Empty) return;
            ShowRetainerRequest(new RecofaRetainerRequest(requestId));
        }
        public static void ShowRetainerRequest(RecofaRetainerRequest request)
        {
            // GenerateRecofaRetainerRequest returns null when its template fails to load.
            PrintableDocument document = GenerateRecofaRetainerRequest(request);
            var documents = new List<PrintableDocument>(1);
            documents.Add(document);
            var previewForm = new PrintPreviewForm(document);
            previewForm.PreviewOnly = true;
            previewForm.IsInvoiceNumberVisible = false;
            previewForm.IsSpecificationCheckVisible = false;
            previewForm.IsDeleteDocumentVisible = true;
            previewForm.DeleteDocumentClicked += OnDeleteRetainerRequestClicked;
            previewForm.PrintClicked += delegate { PrintDocuments(documents, previewForm); };
            GuiMethods.ShowForm(previewForm);
        }
        public static PrintableDocument GenerateRecofaRetainerRequest(RecofaRetainerRequest request)
        {
            var body = new InsolvencyRetainerFeeRequestBody();
            var generator = new DocumentGenerator();

            string templateFile = "VerzoekVoorschotOpSalaris";
            // The court setting picks the template variant. A value of "amsterdam" in any letter
            // case gives VerzoekVoorschotOpSalarisAmsterdam.xml; any other value gives
            // VerzoekVoorschotOpSalaris.xml. Both are looked up under the insolvency template
            // path.
            if ("Amsterdam".Equals(Configuration.Instance.GetSettingAsString("OfficeCourt"), StringComparison.OrdinalIgnoreCase))
                templateFile += "Amsterdam";
            templateFile += ".xml";
            templateFile = Path.Combine(Global.InsolvencyTemplatePath, templateFile);

            try
            {
                generator.Template = new DocumentTemplate(templateFile);
                generator.TemplateBody = body;
            }
            catch (IOException ex)
            {
                MessageBox.Show("Fout tijdens laden van het sjabloon. " +
                        "Controleer of '" + templateFile + "' beschikbaar is en correct gespeld is." +
                        Environment.NewLine + ex.Message, "Geen sjabloon");
                return null;
            }
            catch (XmlException ex)
            {
                MessageBox.Show("Fout tijdens laden van het sjabloon. " +
                        "Controleer in het XML bestand " + ex.SourceUri + " de syntax op regel " +
                        ex.LineNumber + " positie " + ex.LinePosition + "." +
                        Environment.NewLine + ex.Message, "Fout in sjabloon");
                return null;
            }

            // The request is set on the body only after the template has loaded, so a failed load
            // returns before the body is touched.
            body.RetainerRequest = request;
            return generator.GenerateDocument(null);
        }
    }
}
