/*
 * Produces PDF files in two ways. CreatePdfFile draws the pages of PrintableDocuments itself with
 * PDFsharp: one A4 page per printable page, optionally over a stationery PDF, with each element
 * drawing itself through the private PdfCanvas. WpfReportToPdf instead runs a caller's print
 * action against a PDF printer queue. It then waits for the new file that queue writes in
 * PrinterOutputFolder and moves it to OutputFile. Both methods end by writing OutputFile, built
 * from OutputFolder and FileName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Norlania.Library.Printing;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;

namespace Norlania.Library.DataTypes
{
    /// <summary>
    /// Writes PrintableDocuments to a PDF file (PDFsharp), optionally on top of the stationery in
    /// PrintableDocument.PdfBackground. WPF reports go through the PDF printer PrinterName.
    /// </summary>
    public class PdfFacade
    {
        /// <summary>Print queue that turns print jobs into PDF files.</summary>
        public static string PrinterName { get; set; } = System.Environment.OSVersion.Platform == PlatformID.Win32NT ? "Microsoft Print to PDF" : "PDF";
        /// <summary>Folder in which PrinterName leaves its files (CUPS-PDF: ~/PDF).</summary>
        public static string PrinterOutputFolder { get; set; } = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "PDF");
        /// <summary>
        /// How long WpfReportToPdf keeps polling for the printer's file before it throws.
        /// </summary>
        public static TimeSpan PrinterTimeout { get; set; } = TimeSpan.FromSeconds(60);

        public string FileName { get; set; }
        public string OutputFolder { get; set; }
        public IList<PrintableDocument> PrintableDocuments { get; set; } = new List<PrintableDocument>();
        public bool UsePdfBackground { get; set; }
        public bool Landscape { get; set; }

        /// <summary>FileName in OutputFolder (FileName alone when it holds a whole path or no folder is set).</summary>
        public string OutputFile => PathTools.Combine(OutputFolder, FileName);

        /// <summary>Writes OutputFile; informUser (may be null) shows the page being written.</summary>
        public void CreatePdfFile(Control informUser)
        {
            // Runs before any page is drawn, because PdfCanvas creates XFont objects for the text
            // elements.
            PdfFonts.Register();
            using (var pdf = new PdfDocument())
            {
                pdf.Info.Title = Path.GetFileNameWithoutExtension(FileName ?? string.Empty);
                // Flattens all documents into (document, page) pairs in order, skipping null
                // documents. The progress count therefore covers pages across all documents, and
                // each page keeps the settings of its own document.
                var pages = PrintableDocuments.Where(d => d != null).SelectMany(d => d.Pages.Select(p => (Document: d, Page: p))).ToList();
                // Each stationery file is opened once per call and then reused for every page that
                // names it.
                var backgrounds = new Dictionary<string, XPdfForm>();
                for (int i = 0; i < pages.Count; i++)
                {
                    if (informUser != null)
                    {
                        informUser.Text = $"Bezig pdf-bestand te genereren . . .{System.Environment.NewLine}Pagina {i + 1} van {pages.Count}";
                        // Refresh repaints the control at once, so the page count shows while the
                        // loop is still running.
                        informUser.Refresh();
                    }
                    var (document, page) = pages[i];
                    // The facade-wide setting overrides a document's own setting in one direction
                    // only: it can turn pages to landscape, never back to portrait. Landscape
                    // swaps the A4 millimetre width and height.
                    bool landscape = Landscape || document.Landscape;
                    var pdfPage = pdf.AddPage();
                    pdfPage.Width = XUnit.FromMillimeter(landscape ? PrintableDocument.A4Height : PrintableDocument.A4Width);
                    pdfPage.Height = XUnit.FromMillimeter(landscape ? PrintableDocument.A4Width : PrintableDocument.A4Height);
                    using (var graphics = XGraphics.FromPdfPage(pdfPage))
                    {
                        // A missing or empty stationery path is skipped without an error, and the
                        // page is drawn without a background.
                        if (UsePdfBackground && !string.IsNullOrEmpty(document.PdfBackground) && File.Exists(document.PdfBackground))
                        {
                            if (!backgrounds.TryGetValue(document.PdfBackground, out var form))
                                backgrounds[document.PdfBackground] = form = XPdfForm.FromFile(document.PdfBackground);
                            // The stationery is stretched to fill the whole page.
                            graphics.DrawImage(form, 0, 0, pdfPage.Width.Point, pdfPage.Height.Point);
                        }
                        var canvas = new PdfCanvas(graphics);
                        // Each element calls back the matching Draw method of the canvas for its
                        // own type.
                        foreach (var element in page.Elements) element.Draw(canvas);
                    }
                }
                // PDFsharp cannot save a document with no pages, so input with no pages still
                // gives a file with one blank page.
                if (pdf.PageCount == 0) pdf.AddPage();
                // GetFullPath makes a bare file name resolve to the current directory.
                // CreateDirectory does nothing when the folder already exists.
                string folder = Path.GetDirectoryName(Path.GetFullPath(OutputFile));
                Directory.CreateDirectory(folder);
                pdf.Save(OutputFile);
            }
        }

        /// <summary>
        /// Lets print() send a WPF document to the PDF printer, then moves the file that printer
        /// writes in PrinterOutputFolder to OutputFile.
        /// </summary>
        public void WpfReportToPdf(Action print)
        {
            Directory.CreateDirectory(PrinterOutputFolder);
            // Records the PDFs already present, so the printer's new file can be recognised among
            // them.
            var before = new HashSet<string>(Directory.GetFiles(PrinterOutputFolder, "*.pdf"));
            print();
            DateTime until = DateTime.Now + PrinterTimeout;
            while (DateTime.Now < until)
            {
                // Takes the first new PDF that is finished, meaning it can be opened exclusively
                // and is not empty. A file the printer is still writing is passed over until the
                // next poll.
                string created = Directory.GetFiles(PrinterOutputFolder, "*.pdf").FirstOrDefault(f => !before.Contains(f) && IsComplete(f));
                if (created != null)
                {
                    // File.Move fails when the target already exists, so an earlier OutputFile is
                    // deleted first.
                    if (File.Exists(OutputFile)) File.Delete(OutputFile);
                    File.Move(created, OutputFile);
                    return;
                }
                Thread.Sleep(250);
            }
            throw new IOException($"De pdf-printer '{PrinterName}' heeft binnen {PrinterTimeout.TotalSeconds} seconden geen bestand gemaakt in {PrinterOutputFolder}.");
        }

        private static bool IsComplete(string file)
        {
            try
            {
                // An exclusive open fails while another process still has the file open; that
                // IOException counts as not finished.
                using (new FileStream(file, FileMode.Open, System.IO.FileAccess.Read, FileShare.None)) return new FileInfo(file).Length > 0;
            }
            catch (IOException)
            {
                return false;
            }
        }

        private class PdfCanvas : IPageCanvas
        {
            /// <summary>
            /// Element positions and sizes are in millimetres: 72 points per inch divided by 25.4
            /// mm per inch is about 2.835 points per mm.
            /// </summary>
            private const double PointsPerMm = 72 / 25.4;
            private readonly XGraphics _graphics;

            public PdfCanvas(XGraphics graphics)
            {
                _graphics = graphics;
            }

            public void DrawText(TextElement text)
            {
                // Chooses the font style from the Bold and Italic flags; with neither set it is
                // regular.
                var style = text.Bold && text.Italic ? XFontStyleEx.BoldItalic : text.Bold ? XFontStyleEx.Bold : text.Italic ? XFontStyleEx.Italic : XFontStyleEx.Regular;
                var font = new XFont(text.FontName ?? "Arial", text.FontSize, style);
                var formatter = new XTextFormatter(_graphics)
                {
                    Alignment = text.Alignment == HorizontalAlignment.Center ? XParagraphAlignment.Center
                        : text.Alignment == HorizontalAlignment.Right ? XParagraphAlignment.Right : XParagraphAlignment.Left
                };
                // XTextFormatter wraps the text inside the element's rectangle and only accepts
                // the top-left string format. Any alignment other than Center or Right is drawn
                // left-aligned.
                formatter.DrawString(text.Text, font, XBrushes.Black,
                    new XRect(text.X * PointsPerMm, text.Y * PointsPerMm, text.Width * PointsPerMm, text.Height * PointsPerMm), XStringFormats.TopLeft);
            }

            public void DrawLine(LineElement line)
            {
                _graphics.DrawLine(new XPen(XColors.Black, line.Width * PointsPerMm),
                    line.X1 * PointsPerMm, line.Y1 * PointsPerMm, line.X2 * PointsPerMm, line.Y2 * PointsPerMm);
            }

            public void DrawImage(ImageElement image)
            {
                // The image bytes are decoded again on every draw; the stream and image are
                // disposed as soon as the drawing is done.
                using (var stream = new MemoryStream(image.Image))
                using (var xImage = XImage.FromStream(stream))
                    _graphics.DrawImage(xImage, image.X * PointsPerMm, image.Y * PointsPerMm, image.Width * PointsPerMm, image.Height * PointsPerMm);
            }
        }
    }
}
