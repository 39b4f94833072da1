/*
 * Builds styled FlowDocument paragraphs for reports: a title, two heading levels, standard text
 * and its bold, right-aligned, italic and rotated variants. Four shared ParagraphLayout fields
 * hold the styles; they are loaded from configuration with built-in defaults when the class is
 * first used and can be reloaded later. Each factory creates a new Paragraph, applies one layout
 * through ApplyLayout and adds the text. Layout sizes are stored in points and converted to WPF
 * pixels when applied.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using IxdeRel.WpfDocument;

namespace IxdeRel.WpfDocument {
    public static class ReportParagraphs {
        /// <summary>
        /// WPF pixels are 1/96 inch and points 1/72 inch, so 96/72 converts points to pixels; for
        /// example 12pt becomes 16px.
        /// </summary>
        const double PT_to_PX = 1.3333333333333333;

        public static ParagraphLayout ParagraphLayoutTitle;
        public static ParagraphLayout ParagraphLayoutH1;
        public static ParagraphLayout ParagraphLayoutH2;
        public static ParagraphLayout ParagraphLayoutStandard;

        /// <summary>
        /// Runs once before the first use of any member, so the layout fields are set before any
        /// factory reads them.
        /// </summary>
        static ReportParagraphs() {
            ReadParagraphsSettings();
        }

        /// <summary>
        /// Public so settings can be reloaded after a configuration change; only paragraphs created
        /// afterwards pick up the new layouts.
        /// </summary>
        public static void ReadParagraphsSettings() {
            ParagraphLayoutTitle = ParagraphLayout.ReadFromConfiguration("ReportTitle", new ParagraphLayout {
                BrushColor = "#FF0F243E",
                FontName = "Cambria",
                FontSize = 16,
                LineHeight = 19,
            });
            ParagraphLayoutH1 = ParagraphLayout.ReadFromConfiguration("ReportH1", new ParagraphLayout {
                BrushColor = "#FF17365D",
                FontName = "Cambria",
                FontSize = 16,
                LineHeight = 17,
            });
            ParagraphLayoutH2 = ParagraphLayout.ReadFromConfiguration("ReportH2", new ParagraphLayout {
                BrushColor = "#FF1F497D",
                FontName = "Cambria",
                FontSize = 12,
                LineHeight = 15,
            });
            ParagraphLayoutStandard = ParagraphLayout.ReadFromConfiguration("ReportStandard", new ParagraphLayout {
                BrushColor = "#FF000000",
                FontName = "Cambria",
                FontSize = 10,
                LineHeight = 12,
            });
            
            // Caps the configured standard size at 10pt, so a stored value such as 14 is used as
            // 10.
            if (ParagraphLayoutStandard.FontSize > 10) {
                ParagraphLayoutStandard.FontSize = 10;
            }
        }

        public static Paragraph DocumentTitle(string title) {
            var p = new Paragraph();
            p.ApplyLayout(ParagraphLayoutTitle);
            p.Inlines.Add(title);
            return p;
        }

        public static Paragraph H1(string title) {
            var p = new Paragraph();
            p.ApplyLayout(ParagraphLayoutH1);
            p.Inlines.Add(title);
            // Keeps the heading on the same page as the block that follows it.
            p.KeepWithNext = true;
            return p;
        }

        public static Paragraph H2(string title) {
            var p = new Paragraph();
            p.ApplyLayout(ParagraphLayoutH2);
            p.Inlines.Add(title);
            p.KeepWithNext = true;
            return p;
        }

        /// <summary>
        /// Generates a standard text paragraph.
        /// </summary>
        /// <param name="text">Text to be added to the <c>Paragraph</c></param>
        /// <returns>Standard paragraph item</returns>
        public static Paragraph Standard(string text) {
            var p = new Paragraph();
            p.ApplyLayout(ParagraphLayoutStandard);
            p.TextAlignment = System.Windows.TextAlignment.Left;
            // A null text gives an empty styled paragraph with no inlines.
            if (text == null) { return p; }

            /* Between the lines separated by \r\n,\n\r,\n we add a <LineBreak> */
            bool first = true;
            // The separators are tried in array order, so "\r\n" is matched as one break before
            // "\n". For "a\r\nb\nc" the inlines become a, LineBreak, b, LineBreak, c; a lone "\r"
            // stays inside the text.
            foreach(string s in text.Split(new string[] { "\r\n", "\n\r", "\n", }, StringSplitOptions.None)) {
                if (!first) {
                    p.Inlines.Add(new LineBreak());
                }
                p.Inlines.Add(s);
                first = false;
            }
            return p;
        }

        /// <summary>
        /// Generates a standard text paragraph rotated counterclockwise 90 degrees.
        /// </summary>
        /// <param name="text">Text to be added to the <c>Paragraph</c></param>
        /// <returns>Standard rotated paragraph item</returns>
        public static Paragraph Rotate90Degrees(string text, bool bold = false) {
            // Uses the configured standard size, so at 10pt the run is drawn at about 13.33px.
            return Rotate90Degrees(text, bold, ParagraphLayoutStandard.FontSize);
        }

        /// <summary>
        /// Generates a standard text paragraph rotated counterclockwise 90 degrees.
        /// </summary>
        /// <param name="text">Text to be added to the <c>Paragraph</c></param>
        /// <returns>Standard rotated paragraph item</returns>
        /// <remarks>
        /// Source: http://stackoverflow.com/a/8046831
        /// </remarks>
        public static Paragraph Rotate90Degrees(string text, bool bold, decimal fontSize) {
            var r = new Run(text);
            r.FontFamily = ParagraphLayoutStandard.Font;
            // The run takes the standard font and color but not its line height.
            r.FontSize = PixelFromPoint(fontSize);
            r.Foreground = ParagraphLayoutStandard.Brush;
            if (bold) {
                r.FontWeight = FontWeights.Bold;
            }

            TextEffectCollection effectCollection = new TextEffectCollection();
            TextEffect e1 = new TextEffect();
            e1.Transform = new RotateTransform(90);
            // Both effects start at position 0 and cover 100 positions, so only the first 100
            // characters of the text get the rotation and the shift of 10px upward.
            e1.PositionCount = 100;
            effectCollection.Add(e1);
            TextEffect e2 = new TextEffect();
            e2.Transform = new TranslateTransform(0, -10);
            e2.PositionCount = 100;
            effectCollection.Add(e2);

            // The collection initializer sets TextEffects on the paragraph's first inline, which
            // is the run created above.
            var p = new Paragraph(r){ Inlines = { FirstInline = { TextEffects = effectCollection } }};

            return p;
        }

        public static Paragraph StandardBold(string text) {
            // Built on Standard, so line splitting and null handling are the same.
            var p = Standard(text);
            p.FontWeight = System.Windows.FontWeights.Bold;
            return p;
        }

        public static Paragraph StandardAlignedRight(string text) {
            var p = Standard(text);
            p.TextAlignment = System.Windows.TextAlignment.Right;
            return p;
        }
        
        public static Paragraph StandardBoldAlignedRight(string text) {
            var p = StandardBold(text);
            p.TextAlignment = System.Windows.TextAlignment.Right;
            return p;
        }

        /// <summary>
        /// Returns an italic paragraph
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static Paragraph Italic(string text) {
            var p = Standard(text);
            p.FontStyle = System.Windows.FontStyles.Italic;
            return p;
        }

        /// <summary>
        /// The decimal and int overloads cast to double and route here, so every conversion uses
        /// the same factor.
        /// </summary>
        static double PixelFromPoint(double pt) {
            return pt * PT_to_PX;
        }
        static double PixelFromPoint(decimal pt) {
            return PixelFromPoint((double)pt);
        }
        static double PixelFromPoint(int pt) {
            return PixelFromPoint((double)pt);
        }

        public static void ApplyLayout(this Paragraph p, ParagraphLayout layout) {
            p.FontFamily = layout.Font;
            // Both font size and line height are stored in points, so both are converted; for
            // example the H1 default of 16pt with 17pt line height becomes about 21.33px and
            // 22.67px.
            p.FontSize = PixelFromPoint(layout.FontSize);
            p.LineHeight = PixelFromPoint(layout.LineHeight);
            p.Foreground = layout.Brush;
        }
    }
}
