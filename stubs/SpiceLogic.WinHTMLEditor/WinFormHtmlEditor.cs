// Stand-in for SpiceLogic WinHTMLEditor: an HTML editor control that holds its body HTML in a source box, with toolbars and a preview.
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SpiceLogic.HtmlEditorControl.Domain.BOs.Entities.SpellCheck;

namespace SpiceLogic.WinHTMLEditor.WinForm
{
    public class ToolbarSeparators
    {
        public ToolStripSeparator Separator1 { get; } = new ToolStripSeparator();
    }

    /// <summary>Every toolbar button of the editor, to hide or retitle.</summary>
    public class ToolbarItems
    {
        public ToolbarSeparators Separators { get; } = new ToolbarSeparators();
        public ToolStripButton New { get; internal set; }
        public ToolStripButton Open { get; internal set; }
        public ToolStripButton Save { get; internal set; }
        public ToolStripButton Print { get; internal set; }
        public ToolStripButton Search { get; internal set; }
        public ToolStripButton Cut { get; internal set; }
        public ToolStripButton Copy { get; internal set; }
        public ToolStripButton Paste { get; internal set; }
        public ToolStripButton PasteFromMSWord { get; internal set; }
        public ToolStripButton Undo { get; internal set; }
        public ToolStripButton Redo { get; internal set; }
        public ToolStripButton SpellCheck { get; internal set; }
        public ToolStripButton Hyperlink { get; internal set; }
        public ToolStripButton Image { get; internal set; }
        public ToolStripButton YouTubeVideo { get; internal set; }
        public ToolStripButton Table { get; internal set; }
        public ToolStripButton Symbol { get; internal set; }
        public ToolStripButton HorizontalRule { get; internal set; }
        public ToolStripButton Bold { get; internal set; }
        public ToolStripButton Italic { get; internal set; }
        public ToolStripButton Underline { get; internal set; }
        public ToolStripButton StrikeThrough { get; internal set; }
        public ToolStripButton Subscript { get; internal set; }
        public ToolStripButton SuperScript { get; internal set; }
        public ToolStripButton FormatReset { get; internal set; }
        public ToolStripButton FontColor { get; internal set; }
        public ToolStripButton HighlightColor { get; internal set; }
        public ToolStripButton OrderedList { get; internal set; }
        public ToolStripButton UnOrderedList { get; internal set; }
        public ToolStripButton AlignLeft { get; internal set; }
        public ToolStripButton AlignCenter { get; internal set; }
        public ToolStripButton AlignRight { get; internal set; }
        public ToolStripButton Indent { get; internal set; }
        public ToolStripButton Outdent { get; internal set; }
        public ToolStripButton BodyStyle { get; internal set; }
        public ToolStripButton HtmlPreview { get; internal set; }
        public ToolStripButton WYSIWYGDesign { get; internal set; }
        public ToolStripButton HTMLSourceEdit { get; internal set; }
    }

    public class ToolbarItemOverrider
    {
        public ToolbarItems ToolbarItems { get; } = new ToolbarItems();
    }

    /// <summary>
    /// The body HTML is edited as source in a text box; the toolbar buttons insert or wrap HTML at
    /// the selection, and the preview shows the rendered document.
    /// </summary>
    public class WinFormHtmlEditor : UserControl
    {
        private readonly TextBox _source;
        private WebBrowser _preview;

        public WinFormHtmlEditor()
        {
            // The body is edited as raw HTML in a plain multiline text box, while the real editor
            // edits the rendered document in a WYSIWYG design view; every toolbar action in this
            // stub inserts or wraps source text at the text box selection.
            _source = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, AcceptsReturn = true, AcceptsTab = true, HideSelection = false, Dock = DockStyle.Fill };
            Content = new EditorContent(_source);
            Toolbar1 = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, LayoutStyle = ToolStripLayoutStyle.Flow, Dock = DockStyle.Top };
            Toolbar2 = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, LayoutStyle = ToolStripLayoutStyle.Flow, Dock = DockStyle.Top };
            BuildToolbars(ToolbarItemOverrider.ToolbarItems);
            Controls.Add(_source);
            Controls.Add(Toolbar2);
            Controls.Add(Toolbar1);
        }

        public ToolStrip Toolbar1 { get; }
        public ToolStrip Toolbar2 { get; }
        public ToolbarItemOverrider ToolbarItemOverrider { get; } = new ToolbarItemOverrider();
        public SpellCheckOptions SpellCheckOptions { get; } = new SpellCheckOptions();
        public EditorContent Content { get; }

        /// <summary>Inline CSS for the body element of the whole document.</summary>
        public string BodyStyle { get; set; } = string.Empty;

        public string BodyHtml
        {
            get => _source.Text;
            set => _source.Text = value ?? string.Empty;
        }

        public string DocumentHtml =>
            "<!DOCTYPE html>\r\n<html><head><meta charset=\"utf-8\" /></head><body style=\"" + BodyStyle + "\">" + BodyHtml + "</body></html>";

        private void BuildToolbars(ToolbarItems items)
        {
            items.New = Add(Toolbar1, "Nieuw", () => BodyHtml = string.Empty);
            items.Open = Add(Toolbar1, "Openen", OpenFile);
            items.Save = Add(Toolbar1, "Opslaan", SaveFile);
            // This prints the body as plain text with the tags stripped and paged by measuring
            // what fits in the margins, while the real editor prints the rendered document.
            items.Print = Add(Toolbar1, "Afdrukken", PrintText);
            items.Search = Add(Toolbar1, "Zoeken", FindNext);
            Toolbar1.Items.Add(items.Separators.Separator1);
            items.Cut = Add(Toolbar1, "Knippen", _source.Cut);
            items.Copy = Add(Toolbar1, "Kopiëren", _source.Copy);
            items.Paste = Add(Toolbar1, "Plakken", _source.Paste);
            // This only inserts the HTML fragment between the clipboard's StartFragment and
            // EndFragment markers, unchanged, while the real button cleans Word markup before
            // inserting it.
            items.PasteFromMSWord = Add(Toolbar1, "Plakken uit Word", PasteHtml);
            items.Undo = Add(Toolbar1, "Ongedaan maken", _source.Undo);
            // The text box's undo buffer holds one step, so undoing again redoes it.
            items.Redo = Add(Toolbar1, "Opnieuw", _source.Undo);
            items.SpellCheck = Add(Toolbar1, "Spelling", CheckSpelling);
            items.Hyperlink = Add(Toolbar1, "Link", () => Content.ReplaceSelection(s => "<a href=\"" + (Regex.IsMatch(s, "^\\w+://") ? s : "http://") + "\">" + s + "</a>"));
            items.Image = Add(Toolbar1, "Afbeelding", InsertImage);
            items.YouTubeVideo = Add(Toolbar1, "Video", () => Content.ReplaceSelection(s =>
                "<iframe width=\"560\" height=\"315\" src=\"https://www.youtube.com/embed/" + Regex.Match(s, "(?:v=|youtu\\.be/|embed/)([\\w-]+)").Groups[1].Value + "\"></iframe>"));
            items.Table = Add(Toolbar1, "Tabel", () => Content.InsertHtml("<table border=\"1\"><tr><td></td><td></td></tr><tr><td></td><td></td></tr></table>", false));
            items.Symbol = Add(Toolbar1, "Symbool", ShowSymbols);
            items.HorizontalRule = Add(Toolbar1, "Lijn", () => Content.InsertHtml("<hr />", false));

            items.Bold = Add(Toolbar2, "B", () => Content.Wrap("<strong>", "</strong>"));
            items.Italic = Add(Toolbar2, "I", () => Content.Wrap("<em>", "</em>"));
            items.Underline = Add(Toolbar2, "U", () => Content.Wrap("<u>", "</u>"));
            items.StrikeThrough = Add(Toolbar2, "S", () => Content.Wrap("<s>", "</s>"));
            items.Subscript = Add(Toolbar2, "x₂", () => Content.Wrap("<sub>", "</sub>"));
            items.SuperScript = Add(Toolbar2, "x²", () => Content.Wrap("<sup>", "</sup>"));
            items.FormatReset = Add(Toolbar2, "Opmaak wissen", () => Content.ReplaceSelection(EditorContent.StripTags));
            items.FontColor = Add(Toolbar2, "Tekstkleur", () => WrapInColor("color"));
            items.HighlightColor = Add(Toolbar2, "Markeren", () => WrapInColor("background-color"));
            items.OrderedList = Add(Toolbar2, "1.", () => Content.WrapLines("ol"));
            items.UnOrderedList = Add(Toolbar2, "•", () => Content.WrapLines("ul"));
            items.AlignLeft = Add(Toolbar2, "Links", () => Content.Wrap("<p style=\"text-align:left\">", "</p>"));
            items.AlignCenter = Add(Toolbar2, "Midden", () => Content.Wrap("<p style=\"text-align:center\">", "</p>"));
            items.AlignRight = Add(Toolbar2, "Rechts", () => Content.Wrap("<p style=\"text-align:right\">", "</p>"));
            items.Indent = Add(Toolbar2, "Inspringen", () => Content.Wrap("<blockquote>", "</blockquote>"));
            items.Outdent = Add(Toolbar2, "Uitspringen", () => Content.ReplaceSelection(s => Regex.Replace(s, "^\\s*<blockquote>(.*)</blockquote>\\s*$", "$1", RegexOptions.Singleline | RegexOptions.IgnoreCase)));
            items.BodyStyle = Add(Toolbar2, "Lettertype", ChooseBodyFont);
            items.HtmlPreview = Add(Toolbar2, "Voorbeeld", ShowPreview);
            // The design button opens the same source text box as the code button, because this
            // stub has no WYSIWYG design view like the real editor's.
            items.WYSIWYGDesign = Add(Toolbar2, "Bewerken", ShowSource);
            items.HTMLSourceEdit = Add(Toolbar2, "Code", ShowSource);
        }

        private static ToolStripButton Add(ToolStrip strip, string text, Action action)
        {
            var button = new ToolStripButton(text) { DisplayStyle = ToolStripItemDisplayStyle.Text, ToolTipText = text };
            button.Click += (sender, e) => action();
            strip.Items.Add(button);
            return button;
        }

        private void OpenFile()
        {
            using (var dialog = new OpenFileDialog { Filter = "HTML-bestanden|*.htm;*.html|Alle bestanden|*.*" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                string html = File.ReadAllText(dialog.FileName);
                Match body = Regex.Match(html, "<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                BodyHtml = body.Success ? body.Groups[1].Value : html;
            }
        }

        private void SaveFile()
        {
            using (var dialog = new SaveFileDialog { Filter = "HTML-bestanden|*.html", DefaultExt = "html" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK) File.WriteAllText(dialog.FileName, DocumentHtml);
            }
        }

        private void PrintText()
        {
            string remaining = Content.GetPlainText();
            using (var document = new PrintDocument())
            using (var dialog = new PrintDialog { Document = document })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                document.PrintPage += (sender, e) =>
                {
                    e.Graphics.MeasureString(remaining, Font, e.MarginBounds.Size, StringFormat.GenericTypographic, out int chars, out _);
                    e.Graphics.DrawString(remaining.Substring(0, chars), Font, Brushes.Black, e.MarginBounds, StringFormat.GenericTypographic);
                    remaining = remaining.Substring(chars);
                    e.HasMorePages = remaining.Length > 0 && chars > 0;
                };
                document.Print();
            }
        }

        /// <summary>Selects the next place where the selected text occurs again, from the top when none follows.</summary>
        private void FindNext()
        {
            string wanted = _source.SelectedText;
            if (wanted.Length == 0) return;
            int index = _source.Text.IndexOf(wanted, _source.SelectionStart + 1, StringComparison.CurrentCultureIgnoreCase);
            if (index < 0) index = _source.Text.IndexOf(wanted, StringComparison.CurrentCultureIgnoreCase);
            _source.Select(index, wanted.Length);
            _source.ScrollToCaret();
        }

        private void PasteHtml()
        {
            if (!Clipboard.ContainsText(TextDataFormat.Html))
            {
                _source.Paste();
                return;
            }
            string clip = Clipboard.GetText(TextDataFormat.Html);
            Match fragment = Regex.Match(clip, "<!--StartFragment-->(.*)<!--EndFragment-->", RegexOptions.Singleline);
            Content.InsertHtml(fragment.Success ? fragment.Groups[1].Value : clip, false);
        }

        private void CheckSpelling()
        {
            try
            {
                var words = Regex.Matches(Content.GetPlainText(), "\\p{L}+").Cast<Match>().Select(m => m.Value);
                var unknown = SpellCheckOptions.FindUnknownWords(words);
                MessageBox.Show(this, unknown.Count == 0 ? "Geen spelfouten gevonden." : "Onbekende woorden:" + Environment.NewLine + string.Join(Environment.NewLine, unknown), "Spellingscontrole");
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is UnauthorizedAccessException)
            {
                MessageBox.Show(this, ex.Message, "Spellingscontrole");
            }
        }

        private void InsertImage()
        {
            using (var dialog = new OpenFileDialog { Filter = "Afbeeldingen|*.png;*.jpg;*.jpeg;*.gif;*.bmp" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK) Content.InsertHtml("<img src=\"" + new Uri(dialog.FileName).AbsoluteUri + "\" />", false);
            }
        }

        private void ShowSymbols()
        {
            var menu = new ContextMenuStrip();
            foreach (string symbol in new[] { "€", "©", "®", "™", "§", "°", "±", "½" })
            {
                menu.Items.Add(symbol, null, (sender, e) => Content.InsertHtml(symbol, false));
            }
            ToolStripItem button = ToolbarItemOverrider.ToolbarItems.Symbol;
            menu.Show(Toolbar1, new Point(button.Bounds.Left, button.Bounds.Bottom));
        }

        private void WrapInColor(string cssProperty)
        {
            using (var dialog = new ColorDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK) Content.Wrap("<span style=\"" + cssProperty + ":" + ColorTranslator.ToHtml(Color.FromArgb(dialog.Color.ToArgb())) + "\">", "</span>");
            }
        }

        private void ChooseBodyFont()
        {
            using (var dialog = new FontDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK) BodyStyle = $"font-family:'{dialog.Font.FontFamily.Name}';font-size:{dialog.Font.SizeInPoints}pt";
            }
        }

        private void ShowPreview()
        {
            if (_preview == null)
            {
                _preview = new WebBrowser { Dock = DockStyle.Fill, IsWebBrowserContextMenuEnabled = false };
                Controls.Add(_preview);
                _preview.BringToFront();
            }
            _preview.DocumentText = DocumentHtml;
            _preview.Visible = true;
            _source.Visible = false;
        }

        private void ShowSource()
        {
            if (_preview != null) _preview.Visible = false;
            _source.Visible = true;
            _source.Focus();
        }
    }
}
