using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Norlania.Library.Printing
{
    /// <summary>
    /// A document laid out in pages, in millimetres from the top left corner of the paper. It is
    /// printed by DocumentPrinter and written to PDF by PdfFacade.
    /// </summary>
    public class PrintableDocument
    {
        public const float A4Width = 210f;
        public const float A4Height = 297f;

        /// <summary>Id of the invoice, reminder or report the document was made for.</summary>
        public Guid SourceId { get; set; }
        public string Title { get; set; }
        public bool Landscape { get; set; }
        /// <summary>PDF file whose first page lies under every page of the PDF output (stationery); not printed.</summary>
        public string PdfBackground { get; set; }
        public List<PrintablePage> Pages { get; } = new List<PrintablePage>();

        /// <summary>Paper width in mm, taking Landscape into account.</summary>
        public float PageWidth => Landscape ? A4Height : A4Width;
        public float PageHeight => Landscape ? A4Width : A4Height;

        public PrintablePage AddPage()
        {
            var page = new PrintablePage();
            Pages.Add(page);
            return page;
        }
    }

    public class PrintablePage
    {
        public List<PrintElement> Elements { get; } = new List<PrintElement>();

        public TextElement AddText(string text, float x, float y, float width, float height, string fontName = "Arial",
            float fontSize = 10, bool bold = false, bool italic = false, HorizontalAlignment alignment = HorizontalAlignment.Left)
        {
            var element = new TextElement
            {
                Text = text ?? string.Empty, X = x, Y = y, Width = width, Height = height, FontName = fontName,
                FontSize = fontSize, Bold = bold, Italic = italic, Alignment = alignment
            };
            Elements.Add(element);
            return element;
        }

        public LineElement AddLine(float x1, float y1, float x2, float y2, float width = 0.2f)
        {
            var element = new LineElement { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Width = width };
            Elements.Add(element);
            return element;
        }

        public ImageElement AddImage(byte[] image, float x, float y, float width, float height)
        {
            var element = new ImageElement { Image = image, X = x, Y = y, Width = width, Height = height };
            Elements.Add(element);
            return element;
        }

        /// <summary>All text on the page, top to bottom; handy for searching and for tests.</summary>
        public string GetText()
        {
            return string.Join(System.Environment.NewLine, Elements.OfType<TextElement>().OrderBy(t => t.Y).ThenBy(t => t.X).Select(t => t.Text));
        }
    }

    public abstract class PrintElement
    {
        internal abstract void Draw(IPageCanvas canvas);
    }

    public class TextElement : PrintElement
    {
        public string Text;
        public float X, Y, Width, Height;
        public string FontName;
        public float FontSize;
        public bool Bold, Italic;
        public HorizontalAlignment Alignment;

        internal override void Draw(IPageCanvas canvas) => canvas.DrawText(this);
    }

    public class LineElement : PrintElement
    {
        public float X1, Y1, X2, Y2, Width;

        internal override void Draw(IPageCanvas canvas) => canvas.DrawLine(this);
    }

    public class ImageElement : PrintElement
    {
        public byte[] Image;
        public float X, Y, Width, Height;

        internal override void Draw(IPageCanvas canvas) => canvas.DrawImage(this);
    }

    /// <summary>Something a page can be drawn on: a printer page or a PDF page.</summary>
    internal interface IPageCanvas
    {
        void DrawText(TextElement text);
        void DrawLine(LineElement line);
        void DrawImage(ImageElement image);
    }

    public static class FontAwesomeFactory
    {
        /// <summary>Font Awesome "sticky note" glyph, shown where a relation has a memo.</summary>
        public const string MemoCode = "\uf249";
    }
}
