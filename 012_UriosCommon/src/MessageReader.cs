/*
 * Reads the subject, the sender and the To recipients of saved .msg and .eml files into a
 * MessageReaderInfo, using the MsgReader library. Its MIME parser handles .eml files and its
 * Outlook storage reader handles .msg files. Missing values come back as empty strings.
 */
using System;
using System.IO;
using System.Linq;
using MsgReader.Outlook;

namespace UriosCommon
{
    /// <summary>Subject, recipients and sender of a stored e-mail.</summary>
    public class MessageReaderInfo
    {
        public string Subject { get; set; } = string.Empty;
        public string To { get; set; } = string.Empty;
        public string From { get; set; } = string.Empty;
    }

    /// <summary>Reads the headers of e-mails saved as files: Outlook .msg and MIME .eml.</summary>
    public static class MessageReader
    {
        /// <summary>
        /// Upper case and without a dot, to match the normalized input.
        /// </summary>
        private static readonly string[] _extensions = { "MSG", "EML" };

        /// <summary>True for a file type (extension, with or without dot, any case) this reader reads.</summary>
        public static bool IsSupportedExtension(string fileType)
        {
            // For example, " .msg " becomes "MSG"; null becomes "", which is not supported.
            string type = (fileType ?? string.Empty).Trim().TrimStart('.').ToUpperInvariant();
            return _extensions.Contains(type);
        }

        /// <summary>
        /// Throws NotSupportedException for other extensions. The extension alone decides which
        /// parser is used, not the file's content.
        /// </summary>
        public static MessageReaderInfo GetMessageReaderInfo(string file)
        {
            string type = Path.GetExtension(file);
            if (!IsSupportedExtension(type))
                throw new NotSupportedException("Bestand '" + file + "' is geen e-mailbericht.");
            // Any other supported type, that is .msg, is read as Outlook storage below.
            if (type.TrimStart('.').Equals("EML", StringComparison.OrdinalIgnoreCase))
            {
                MsgReader.Mime.Message eml = MsgReader.Mime.Message.Load(new FileInfo(file));
                // All To addresses are joined with "; ".
                return new MessageReaderInfo
                {
                    Subject = eml.Headers.Subject ?? string.Empty,
                    From = eml.Headers.From?.ToString() ?? string.Empty,
                    To = string.Join("; ", eml.Headers.To.Select(address => address.ToString())),
                };
            }
            // Disposing the storage message releases the file.
            using (var msg = new Storage.Message(file))
            {
                // The sender is written as "Name <address>", or as the bare address when the
                // display name is blank.
                return new MessageReaderInfo
                {
                    Subject = msg.Subject ?? string.Empty,
                    From = msg.Sender == null ? string.Empty : string.IsNullOrWhiteSpace(msg.Sender.DisplayName) ? msg.Sender.Email : msg.Sender.DisplayName + " <" + msg.Sender.Email + ">",
                    To = msg.GetEmailRecipients(RecipientType.To, false, false) ?? string.Empty,
                };
            }
        }
    }
}
