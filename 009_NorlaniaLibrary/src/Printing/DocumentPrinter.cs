using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Norlania.Library.Printing
{
    /// <summary>
    /// Prints PrintableDocuments on System.Drawing printers. The first page of every document goes
    /// to PrinterSettingsFirstPage (e.g. the tray with letter paper), the other pages to
    /// PrinterSettingExtraPages when that is set.
    /// </summary>
    public class DocumentPrinter
    {
        public IList<PrintableDocument> Documents { get; set; } = new List<PrintableDocument>();
        public string JobTitle { get; set; } = "Urios";
        /// <summary>Prints every page landscape, whatever the documents say.</summary>
        public bool Landscape { get; set; }
        public PrinterSettings PrinterSettingsFirstPage { get; set; }
        public PrinterSettings PrinterSettingExtraPages { get; set; }

        public void Print(PrinterSettings printerSettings)
        {
            PrinterSettingsFirstPage = printerSettings;
            PrinterSettingExtraPages = null;
            Print();
        }

        public void Print()
        {
            foreach (var job in CreateJobs())
            {
                using (var printDocument = new PrintDocument())
                {
                    printDocument.DocumentName = JobTitle;
                    printDocument.PrinterSettings = job.Key;
                    if (printDocument.PrinterSettings.PrintRange != PrintRange.AllPages) printDocument.PrinterSettings.PrintRange = PrintRange.AllPages;
                    int index = 0;
                    printDocument.QueryPageSettings += (sender, e) =>
                    {
                        e.PageSettings = (PageSettings)job.Key.DefaultPageSettings.Clone();
                        e.PageSettings.Landscape = Landscape || job.Value[index].Document.Landscape;
                    };
                    printDocument.PrintPage += (sender, e) =>
                    {
                        var item = job.Value[index++];
                        // The origin lies on the printer's hard margin (in 1/100 inch); shift back to the paper edge.
                        DrawPage(e.Graphics, item.Document.Pages[item.PageIndex], -e.PageSettings.HardMarginX * 0.254f, -e.PageSettings.HardMarginY * 0.254f);
                        e.HasMorePages = index < job.Value.Count;
                    };
                    printDocument.Print();
                }
            }
        }

        /// <summary>Consecutive pages for the same printer form one job.</summary>
        internal List<KeyValuePair<PrinterSettings, List<(PrintableDocument Document, int PageIndex)>>> CreateJobs()
        {
            var jobs = new List<KeyValuePair<PrinterSettings, List<(PrintableDocument, int)>>>();
            PrinterSettings first = PrinterSettingsFirstPage ?? new PrinterSettings();
            foreach (var document in Documents.Where(d => d != null))
            {
                for (int i = 0; i < document.Pages.Count; i++)
                {
                    PrinterSettings settings = i > 0 && PrinterSettingExtraPages != null ? PrinterSettingExtraPages : first;
                    if (jobs.Count == 0 || jobs[jobs.Count - 1].Key != settings)
                        jobs.Add(new KeyValuePair<PrinterSettings, List<(PrintableDocument, int)>>(settings, new List<(PrintableDocument, int)>()));
                    jobs[jobs.Count - 1].Value.Add((document, i));
                }
            }
            return jobs;
        }

        /// <summary>Draws one page in mm, shifted by offsetX and offsetY mm.</summary>
        public static void DrawPage(Graphics graphics, PrintablePage page, float offsetX = 0, float offsetY = 0)
        {
            var state = graphics.Save();
            graphics.PageUnit = GraphicsUnit.Millimeter;
            graphics.TranslateTransform(offsetX, offsetY);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            var canvas = new GdiCanvas(graphics);
            foreach (var element in page.Elements) element.Draw(canvas);
            graphics.Restore(state);
        }

        private class GdiCanvas : IPageCanvas
        {
            private readonly Graphics _graphics;

            public GdiCanvas(Graphics graphics)
            {
                _graphics = graphics;
            }

            public void DrawText(TextElement text)
            {
                var style = (text.Bold ? FontStyle.Bold : FontStyle.Regular) | (text.Italic ? FontStyle.Italic : FontStyle.Regular);
                // Mono's libgdiplus lays DrawString out in device units whatever the PageUnit, so the text is filled as an
                // outline in millimetres instead; at 100 times its size under a 1/100 scale, as libgdiplus also strokes a
                // filled path one unit wide.
                using (var font = new Font(text.FontName, text.FontSize, style, GraphicsUnit.Point))
                using (var format = new StringFormat(StringFormatFlags.LineLimit))
                using (var path = new GraphicsPath())
                {
                    format.Alignment = text.Alignment == HorizontalAlignment.Center ? StringAlignment.Center
                        : text.Alignment == HorizontalAlignment.Right ? StringAlignment.Far : StringAlignment.Near;
                    path.AddString(text.Text, font.FontFamily, (int)font.Style, text.FontSize * 25.4f / 72 * 100,
                        new RectangleF(text.X * 100, text.Y * 100, text.Width * 100, text.Height * 100), format);
                    var state = _graphics.Save();
                    // Kept in its box, as DrawString did and the PDF output does: only the lines that fit whole are laid out
                    // (LineLimit), and the clip cuts off what still runs out of it.
                    _graphics.IntersectClip(new RectangleF(text.X, text.Y, text.Width, text.Height));
                    _graphics.ScaleTransform(0.01f, 0.01f);
                    _graphics.FillPath(Brushes.Black, path);
                    _graphics.Restore(state);
                }
            }

            public void DrawLine(LineElement line)
            {
                using (var pen = new Pen(Color.Black, line.Width))
                    _graphics.DrawLine(pen, line.X1, line.Y1, line.X2, line.Y2);
            }

            public void DrawImage(ImageElement image)
            {
                using (var stream = new MemoryStream(image.Image))
                using (var bitmap = Image.FromStream(stream))
                    _graphics.DrawImage(bitmap, image.X, image.Y, image.Width, image.Height);
            }
        }
    }
}
