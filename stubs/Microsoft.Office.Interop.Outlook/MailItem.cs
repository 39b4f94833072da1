// Stand-in for Microsoft.Office.Interop.Outlook (Outlook, the add-in's host): a mail item that holds its data and saves itself to a file.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Outlook's OlSaveAsType also has olRTF (1), olTemplate (2), olDoc (4), olVCard (6), olVCal
    /// (7) and olICal (8); this stub defines only these five, with Outlook's numbers.
    /// </summary>
    public enum OlSaveAsType { olTXT = 0, olMSG = 3, olHTML = 5, olMSGUnicode = 9, olMHTML = 10 }

    public class MailItem
    {
        public string Subject { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;
        public string HTMLBody { get; set; } = string.Empty;
        /// <summary>
        /// SenderName, SenderEmailAddress, ReceivedTime and SentOn are read-only in Outlook, but
        /// this stub lets callers set them.
        /// </summary>
        public string SenderName { get; set; } = string.Empty;
        public string SenderEmailAddress { get; set; } = string.Empty;
        public DateTime ReceivedTime { get; set; }
        public DateTime SentOn { get; set; }
        public Recipients Recipients { get; } = new Recipients();
        public Attachments Attachments { get; } = new Attachments();

        /// <summary>Names of the To recipients, separated by "; ", as Outlook shows them.</summary>
        public string To => Names(OlMailRecipientType.olTo);
        public string CC => Names(OlMailRecipientType.olCC);
        public string BCC => Names(OlMailRecipientType.olBCC);

        /// <summary>
        /// Writes the item to path: olTXT as headers and plain body, olHTML as the HTML body, and
        /// the message types (olMSG, olMSGUnicode, olMHTML) as a MIME message with its attachments.
        /// </summary>
        public void SaveAs(string path, OlSaveAsType type = OlSaveAsType.olMSG)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentException("A path is required.", nameof(path));
            switch (type)
            {
                case OlSaveAsType.olTXT:
                    File.WriteAllText(path, $"Van: {SenderName} <{SenderEmailAddress}>\r\nVerzonden: {SentOn:g}\r\nAan: {To}\r\nCC: {CC}\r\nOnderwerp: {Subject}\r\n\r\n{Body}", Encoding.UTF8);
                    break;
                case OlSaveAsType.olHTML:
                    File.WriteAllText(path, string.IsNullOrEmpty(HTMLBody) ? "<html><body><pre>" + WebUtility.HtmlEncode(Body) + "</pre></body></html>" : HTMLBody, Encoding.UTF8);
                    break;
                default:
                    // In Outlook, olMSG and olMSGUnicode write a binary .msg file and olMHTML
                    // writes MHTML; this stub writes all three as the same ASCII MIME text.
                    File.WriteAllText(path, ToMime(), Encoding.ASCII);
                    break;
            }
        }

        private string Names(OlMailRecipientType type) => string.Join("; ", Recipients.Where(r => r.Type == type).Select(r => r.Name));

        private string ToMime()
        {
            string boundary = "----=_Part_" + Guid.NewGuid().ToString("N");
            var mime = new StringBuilder();
            mime.Append("From: ").Append(Encode(SenderName)).Append(" <").Append(SenderEmailAddress).Append(">\r\n");
            foreach (var type in new[] { OlMailRecipientType.olTo, OlMailRecipientType.olCC })
            {
                var recipients = Recipients.Where(r => r.Type == type).Select(r => Encode(r.Name) + " <" + r.Address + ">").ToList();
                if (recipients.Count > 0) mime.Append(type == OlMailRecipientType.olTo ? "To: " : "Cc: ").Append(string.Join(", ", recipients)).Append("\r\n");
            }
            mime.Append("Subject: ").Append(Encode(Subject)).Append("\r\n");
            mime.Append("Date: ").Append((SentOn == default ? ReceivedTime : SentOn).ToString("ddd, dd MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture))
                .Append((SentOn == default ? ReceivedTime : SentOn).ToString("zzz", CultureInfo.InvariantCulture).Replace(":", string.Empty)).Append("\r\n");
            mime.Append("MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"").Append(boundary).Append("\"\r\n\r\n");

            bool html = !string.IsNullOrEmpty(HTMLBody);
            AppendPart(mime, boundary, html ? "text/html; charset=utf-8" : "text/plain; charset=utf-8", null, Encoding.UTF8.GetBytes(html ? HTMLBody : Body));
            foreach (Attachment attachment in Attachments)
            {
                AppendPart(mime, boundary, "application/octet-stream; name=\"" + Encode(attachment.FileName) + "\"", attachment.FileName, attachment.GetData());
            }
            mime.Append("--").Append(boundary).Append("--\r\n");
            return mime.ToString();
        }

        private static void AppendPart(StringBuilder mime, string boundary, string contentType, string fileName, byte[] data)
        {
            mime.Append("--").Append(boundary).Append("\r\nContent-Type: ").Append(contentType).Append("\r\nContent-Transfer-Encoding: base64\r\n");
            if (fileName != null) mime.Append("Content-Disposition: attachment; filename=\"").Append(Encode(fileName)).Append("\"\r\n");
            mime.Append("\r\n").Append(Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks)).Append("\r\n");
        }

        // Non-ASCII header text becomes an RFC 2047 encoded word.
        private static string Encode(string text)
        {
            text = text ?? string.Empty;
            return text.All(c => c >= 32 && c < 127 && c != '"') ? text : "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(text)) + "?=";
        }
    }
}
