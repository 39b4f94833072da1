/*
 * Checks single e-mail addresses, strips the payment-button element out of HTML mail bodies, and
 * sends mail over SMTP with the server and sender taken from an EmailSettingsLegalEntity.
 * SendEmail refuses to start without a server, a sender or a recipient. It turns the failures it
 * catches into a false result with a Dutch message instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;
using UriosCommon.Modules;

namespace UriosCommon
{
    public static partial class MailTools
    {
        /// <summary>True for one e-mail address as a mail server takes it (name@domain.tld), without a display name.</summary>
        public static bool ValidateEmailAddress(string address)
        {
            // Null, empty or blank input gives false before MailAddress is tried.
            if (string.IsNullOrWhiteSpace(address))
                return false;
            string text = address.Trim();
            try
            {
                var parsed = new MailAddress(text);
                int at = parsed.Address.LastIndexOf('@');
                return parsed.Address == text && at > 0 && parsed.Address.IndexOf('.', at) > at + 1 && !parsed.Address.EndsWith(".");
            }
            catch (System.FormatException)
            {
                // MailAddress throws FormatException for text it cannot parse.
                return false;
            }
        }

        /// <summary>Removes from an HTML mail body the element whose class is payment-button, with its content.</summary>
        public static string RemovePayOnlineButton(string html)
        {
            // Only the first element whose class attribute holds payment-button as a whole word is
            // matched, in any case. Group 1 captures its tag name so the closing tag can be found.
            Match open = Regex.Match(html, @"<(\w+)[^>]*\bclass\s*=\s*[""'][^""']*\bpayment-button\b[^""']*[""'][^>]*>", RegexOptions.IgnoreCase);
            if (!open.Success)
                return html;
            string tag = open.Groups[1].Value;
            // Case-insensitive search for the first "</tag" after the opening tag.
            int end = html.IndexOf("</" + tag, open.Index + open.Length, StringComparison.OrdinalIgnoreCase);
            if (end < 0)
                return html.Remove(open.Index, open.Length);
            int close = html.IndexOf('>', end);
            // Removes everything from the opening tag through the '>' of the closing tag. If that
            // '>' is missing, the rest of the text is removed.
            return html.Remove(open.Index, (close < 0 ? html.Length : close + 1) - open.Index);
        }

        /// <summary>
        /// Sends a mail (HTML when the body holds markup) with files attached, from the sender of the
        /// settings; returns whether it went and, if not, why.
        /// </summary>
        public static Tuple<bool, string> SendEmail(MailAddressCollection to, MailAddressCollection cc, MailAddressCollection bcc, string subject,
                                                    string body, List<string> files, EmailSettingsLegalEntity settings, int timeoutSeconds)
        {
            // These checks come before any message or connection is built.
            if (settings == null || settings.IsEmpty)
                return Tuple.Create(false, "Er is geen mailserver of afzender ingesteld. Vul deze in bij de e-mailinstellingen.");
            if (to == null || to.Count == 0)
                return Tuple.Create(false, "Er is geen geadresseerde opgegeven.");
            try
            {
                // The using blocks dispose the message, which closes its attachment files, and the
                // client. Timeout is in milliseconds, so 30 seconds gives 30000.
                using (var message = new MailMessage { From = new MailAddress(settings.SenderAddress, settings.SenderName), Subject = subject ?? string.Empty })
                using (var client = new SmtpClient(settings.SmtpServer, settings.SmtpPort) { EnableSsl = settings.UseSsl, Timeout = timeoutSeconds * 1000 })
                {
                    foreach (MailAddress address in to)
                        message.To.Add(address);
                    // A null cc or bcc is treated as empty.
                    foreach (MailAddress address in cc ?? new MailAddressCollection())
                        message.CC.Add(address);
                    foreach (MailAddress address in bcc ?? new MailAddressCollection())
                        message.Bcc.Add(address);
                    message.Body = body ?? string.Empty;
                    // Any tag-like text such as "<p>" or "<br/>" makes the body HTML. "a < b" does
                    // not match, because a word character must follow '<'.
                    message.IsBodyHtml = Regex.IsMatch(message.Body, @"<\w+[^>]*>");
                    foreach (string file in files ?? new List<string>())
                        message.Attachments.Add(new Attachment(file));
                    // Credentials are set only when a user name is configured; otherwise the mail
                    // is sent without authentication.
                    if (!string.IsNullOrEmpty(settings.UserName))
                        client.Credentials = new NetworkCredential(settings.UserName, settings.Password);
                    client.Send(message);
                }
                return Tuple.Create(true, string.Empty);
            }
            catch (Exception e) when (e is SmtpException || e is System.IO.IOException || e is FormatException || e is InvalidOperationException)
            {
                // Only these four exception types are caught; others propagate to the caller. The
                // inner message is preferred because it usually holds the underlying cause.
                return Tuple.Create(false, "De e-mail kon niet worden verzonden: " + (e.InnerException?.Message ?? e.Message));
            }
        }
    }
}
