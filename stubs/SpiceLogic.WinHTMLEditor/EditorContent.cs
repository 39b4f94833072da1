// Stand-in for SpiceLogic WinHTMLEditor: the editor's HTML content and the edits made on it.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SpiceLogic.WinHTMLEditor.WinForm
{
    /// <summary>Works on the body HTML held in the editor's source box, at its selection.</summary>
    public class EditorContent
    {
        private static readonly Regex ImageSource = new Regex("(<img\\b[^>]*?\\bsrc\\s*=\\s*)([\"'])(?<src>[^\"']*)\\2", RegexOptions.IgnoreCase);
        private static readonly Regex VoidElement = new Regex("<(br|hr|img|input|meta|link)\\b([^>]*?)\\s*/?>", RegexOptions.IgnoreCase);
        private static readonly Regex Tag = new Regex("<[^>]+>");
        private readonly TextBox _source;

        internal EditorContent(TextBox source)
        {
            _source = source;
        }

        /// <summary>Puts html in place of the selection; with selectInserted the inserted HTML stays selected.</summary>
        public void InsertHtml(string html, bool selectInserted)
        {
            int start = _source.SelectionStart;
            _source.SelectedText = html ?? string.Empty;
            if (selectInserted) _source.Select(start, (html ?? string.Empty).Length);
        }

        /// <summary>The body HTML; with xhtml, empty elements such as br and img are closed ("&lt;br /&gt;").</summary>
        public string GetBodyHtml(bool xhtml)
        {
            string html = _source.Text;
            return xhtml ? VoidElement.Replace(html, m => "<" + m.Groups[1].Value + m.Groups[2].Value + " />") : html;
        }

        /// <summary>Replaces every img source that names an existing local file by a data URI holding the file.</summary>
        public void EmbedLocalImagesAsBase64()
        {
            _source.Text = ImageSource.Replace(_source.Text, m =>
            {
                string path = m.Groups["src"].Value;
                if (path.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) path = new Uri(path).LocalPath;
                if (path.StartsWith("data:", StringComparison.OrdinalIgnoreCase) || path.Contains("://") || !File.Exists(path)) return m.Value;
                return m.Groups[1].Value + m.Groups[2].Value + "data:" + MimeType(path) + ";base64," + Convert.ToBase64String(File.ReadAllBytes(path)) + m.Groups[2].Value;
            });
        }

        public string GetPlainText() => System.Net.WebUtility.HtmlDecode(Tag.Replace(Regex.Replace(_source.Text, "<(br|/p|/div|/li|/tr|/h\\d)\\b[^>]*>", "\r\n", RegexOptions.IgnoreCase), string.Empty));

        internal void Wrap(string open, string close)
        {
            int start = _source.SelectionStart;
            string selected = _source.SelectedText;
            _source.SelectedText = open + selected + close;
            _source.Select(start + open.Length, selected.Length);
        }

        internal void WrapLines(string listTag)
        {
            var lines = _source.SelectedText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            InsertHtml("<" + listTag + ">" + string.Concat(lines.Select(l => "<li>" + l + "</li>")) + "</" + listTag + ">", true);
        }

        internal void ReplaceSelection(Func<string, string> change) => InsertHtml(change(_source.SelectedText), true);

        internal static string StripTags(string html) => Tag.Replace(html, string.Empty);

        private static string MimeType(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".bmp": return "image/bmp";
                case ".svg": return "image/svg+xml";
                default: return "image/jpeg";
            }
        }
    }
}
