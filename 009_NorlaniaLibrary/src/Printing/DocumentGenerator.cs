/*
 * Lays out a PrintableDocument from an XML template and a data source: the first page gets
 * ReportHead, later pages PageHead, and every page the Page section. An optional Table is filled
 * row by row from TemplateBody.GetRows, breaking to a new page where a row would pass Bottom, and
 * ReportFoot follows the table. Page number and count go in as markers and are replaced once all
 * pages exist, as the count is unknown during layout. Template and TemplateBody must be set before
 * GenerateDocument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace Norlania.Library.Printing
{
    /// <summary>Fills a DocumentTemplate with the values of a TemplateBody and lays it out in pages.</summary>
    public class DocumentGenerator
    {
        private static readonly Regex Field = new Regex(@"\[%(.+?)%\]");
        private const string PageNumber = "\u0001page\u0001";
        private const string PageCount = "\u0001count\u0001";

        public DocumentTemplate Template { get; set; }
        public ITemplateBody TemplateBody { get; set; }

        /// <summary>Makes the document; pdfBackground (may be null) is the stationery for PDF output.</summary>
        public PrintableDocument GenerateDocument(string pdfBackground)
        {
            if (Template == null || TemplateBody == null) throw new InvalidOperationException("Sjabloon en gegevens moeten gezet zijn.");
            // SourceId is Guid.Empty when the body has no parsable document.sourceid value.
            var document = new PrintableDocument { PdfBackground = pdfBackground, Landscape = Template.Landscape, SourceId = Guid.TryParse(TemplateBody.GetValue("document.sourceid"), out Guid sourceId) ? sourceId : Guid.Empty };
            var page = NewPage(document, true);

            float y = 0;
            XmlElement table = Template.Element("Table");
            if (table != null)
            {
                // Defaults for missing attributes: X 20, Y 100, Bottom page height minus 30,
                // ContinueY 30 on later pages, RowHeight 5.
                float x = DocumentTemplate.Number(table, "X", 20);
                y = DocumentTemplate.Number(table, "Y", 100);
                float bottom = DocumentTemplate.Number(table, "Bottom", document.PageHeight - 30);
                float continueY = DocumentTemplate.Number(table, "ContinueY", 30);
                float rowHeight = DocumentTemplate.Number(table, "RowHeight", 5);
                var columns = table.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Column").ToList();

                y = DrawHeader(page, columns, x, y, rowHeight);
                foreach (ITemplateBody row in TemplateBody.GetRows(table.GetAttribute("Source")) ?? Enumerable.Empty<ITemplateBody>())
                {
                    var cells = columns.Select(c => Resolve(c.InnerText, row)).ToList();
                    // Height grows with the most lines in any cell: RowHeight 5 and a cell of
                    // three lines give 15.
                    float height = rowHeight * Math.Max(1, cells.Max(c => c.Split('\n').Length));
                    // A row that would end below bottom moves to a new page, where the header is
                    // drawn again from continueY.
                    if (y + height > bottom)
                    {
                        page = NewPage(document, false);
                        y = DrawHeader(page, columns, x, continueY, rowHeight);
                    }
                    float cellX = x;
                    for (int i = 0; i < columns.Count; i++)
                    {
                        float width = DocumentTemplate.Number(columns[i], "Width", 30);
                        AddText(page, columns[i], cells[i], cellX, y, width, height);
                        cellX += width;
                    }
                    y += height;
                }

                XmlElement foot = Template.Element("ReportFoot");
                // Height on ReportFoot reserves space: if the foot would pass bottom, it starts on
                // a new page at continueY.
                if (foot != null && y + DocumentTemplate.Number(foot, "Height", 0) > bottom)
                {
                    page = NewPage(document, false);
                    y = continueY;
                }
            }
            // The foot's Y values are offsets from where the table ended; without a Table, y is 0
            // and they are page positions.
            AddElements(page, Template.Section("ReportFoot"), TemplateBody, y);

            // Only TextElement text is rewritten; page i gets number i + 1 and every page the
            // final count.
            for (int i = 0; i < document.Pages.Count; i++)
                foreach (var text in document.Pages[i].Elements.OfType<TextElement>())
                    text.Text = text.Text.Replace(PageNumber, (i + 1).ToString()).Replace(PageCount, document.Pages.Count.ToString());
            return document;
        }

        private PrintablePage NewPage(PrintableDocument document, bool first)
        {
            var page = document.AddPage();
            AddElements(page, Template.Section(first ? "ReportHead" : "PageHead"), TemplateBody, 0);
            AddElements(page, Template.Section("Page"), TemplateBody, 0);
            return page;
        }

        private float DrawHeader(PrintablePage page, List<XmlElement> columns, float x, float y, float rowHeight)
        {
            // Without any Header attribute no header row is drawn and no space is taken.
            if (!columns.Any(c => c.HasAttribute("Header"))) return y;
            foreach (var column in columns)
            {
                float width = DocumentTemplate.Number(column, "Width", 30);
                AddText(page, column, Resolve(column.GetAttribute("Header"), TemplateBody), x, y, width, rowHeight, true);
                x += width;
            }
            // x has passed every column, so subtracting the summed widths gives the left edge;
            // from y 100 with RowHeight 5 the rule lies at 105 and rows start at 107.5.
            page.AddLine(x - columns.Sum(c => DocumentTemplate.Number(c, "Width", 30)), y + rowHeight, x, y + rowHeight);
            return y + rowHeight * 1.5f;
        }

        private void AddElements(PrintablePage page, IEnumerable<XmlElement> elements, ITemplateBody body, float offsetY)
        {
            foreach (var element in elements)
            {
                float x = DocumentTemplate.Number(element, "X", 0), y = DocumentTemplate.Number(element, "Y", 0) + offsetY;
                switch (element.Name)
                {
                    case "Text":
                        AddText(page, element, Resolve(element.InnerText, body), x, y,
                            DocumentTemplate.Number(element, "Width", 100), DocumentTemplate.Number(element, "Height", 5));
                        break;
                    case "Line":
                        // Y1 and Y2 default to the element's own Y and, like given values, are
                        // shifted by offsetY; X1 and X2 default to X.
                        page.AddLine(DocumentTemplate.Number(element, "X1", x), DocumentTemplate.Number(element, "Y1", y - offsetY) + offsetY,
                            DocumentTemplate.Number(element, "X2", x), DocumentTemplate.Number(element, "Y2", y - offsetY) + offsetY,
                            DocumentTemplate.Number(element, "Width", 0.2f));
                        break;
                    case "Image":
                        byte[] image = Template.LoadImage(element.GetAttribute("Source"));
                        if (image != null)
                            page.AddImage(image, x, y, DocumentTemplate.Number(element, "Width", 30), DocumentTemplate.Number(element, "Height", 15));
                        break;
                }
            }
        }

        private void AddText(PrintablePage page, XmlElement element, string text, float x, float y, float width, float height, bool bold = false)
        {
            string align = element.GetAttribute("Align");
            // GetAttribute gives an empty string when the attribute is missing, so the length test
            // falls back to the template font; Bold and Italic need exactly "true", and any other
            // Align than Right or Center means left.
            page.AddText(text, x, y, width, height,
                element.GetAttribute("FontName") is string font && font.Length > 0 ? font : Template.FontName,
                DocumentTemplate.Number(element, "FontSize", Template.FontSize),
                bold || element.GetAttribute("Bold") == "true", element.GetAttribute("Italic") == "true",
                align == "Right" ? HorizontalAlignment.Right : align == "Center" ? HorizontalAlignment.Center : HorizontalAlignment.Left);
        }

        /// <summary>Fills [%key%] fields from the row, then from the main body; values may hold fields themselves.</summary>
        private string Resolve(string text, ITemplateBody body)
        {
            // Line breaks become \n only, which the row-height code splits on.
            text = (text ?? string.Empty).Trim().Replace("\r\n", "\n");
            // Each pass expands fields that earlier values brought in, up to five levels; a field
            // left after that, such as one whose value names itself, stays in the text literally.
            for (int depth = 0; depth < 5 && Field.IsMatch(text); depth++)
            {
                text = Field.Replace(text, match =>
                {
                    string key = match.Groups[1].Value.Trim();
                    if (key == "page.number") return PageNumber;
                    if (key == "page.count") return PageCount;
                    // Lookup goes to the given body, then to the main TemplateBody when body is a
                    // table row, else an empty string, so unknown keys vanish.
                    return body.GetValue(key) ?? (body != TemplateBody ? TemplateBody.GetValue(key) : null) ?? string.Empty;
                });
            }
            return text;
        }
    }
}
