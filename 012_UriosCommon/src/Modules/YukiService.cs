/*
 * Talks to Yuki's SOAP web services through CallForXml, which wraps an operation in an envelope,
 * posts it to the service's .asmx address and returns the operation's Result element. Each public
 * operation first calls Authenticate for a session id. DownloadPayments matches Yuki's outstanding
 * debtor items to Urios's open final invoices and saves the differences as Payment records. It
 * keeps the matched numbers in an office setting for the next run. UploadInvoiceIntoYuki exports
 * one invoice to Yuki XML, sends it to ProcessSalesInvoices, and stores any error text on the
 * invoice row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.BusinessLayer.Export.Invoices;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.Modules
{
    /// <summary>
    /// Payments from the office's Yuki administration, through Yuki's Accounting web service
    /// (SOAP; settings YukiServiceUrl, YukiAccessKey, YukiAdministrationId). Yuki lists the debtor
    /// items still open; an invoice of Urios that Yuki lists with less open than Urios has still to
    /// receive, or that Yuki listed at the previous reading and no longer lists, has been paid for
    /// the difference. Such payments are stored as synchronized payments.
    /// </summary>
    public static class YukiService
    {
        /// <summary>
        /// Namespace of the operation and parameter elements, and the prefix of every SOAPAction
        /// header.
        /// </summary>
        private const string Namespace = "http://www.theyukicompany.com/";
        /// <summary>
        /// Office setting holding the semicolon-separated invoice numbers matched at the previous
        /// reading.
        /// </summary>
        private const string SeenSetting = "YukiOpenInvoiceNumbers";

        /// <summary>
        /// The service URL is not required because CallForXml has a default.
        /// </summary>
        public static bool IsConfigured =>
            !string.IsNullOrWhiteSpace(Configuration.Instance.GetSettingAsString("YukiAccessKey")) &&
            !string.IsNullOrWhiteSpace(Configuration.Instance.GetSettingAsString("YukiAdministrationId"));

        /// <summary>Reads the payments on a background thread when Yuki is set up; the outcome goes to the log.</summary>
        public static void StartDownloadPaymentsFromYukiBackgroundWorker()
        {
            // When Yuki is not configured, no worker starts and nothing is logged.
            if (!IsConfigured) return;
            var worker = new BackgroundWorker();
            // Only these four exception kinds produce an error log entry.
            worker.DoWork += (sender, e) =>
            {
                try
                {
                    int count = DownloadPayments();
                    WriteLog(LogType.Information, count + " betaling(en) uit Yuki ingelezen.");
                }
                catch (Exception exc) when (exc is WebException || exc is IOException || exc is System.Xml.XmlException || exc is InvalidOperationException)
                {
                    WriteLog(LogType.Error, "Betalingen uit Yuki inlezen mislukt: " + exc.Message);
                }
            };
            // Returns at once; the number of payments is logged when the work finishes.
            worker.RunWorkerAsync();
        }

        /// <summary>Stores the payments made in Yuki since the last reading; returns how many.</summary>
        public static int DownloadPayments()
        {
            // The session id is the trimmed text of AuthenticateResult.
            string session = Call("Authenticate", ("accessKey", Configuration.Instance.GetSettingAsString("YukiAccessKey")));
            // Outstanding items are read oldest first, without bank transactions.
            XElement result = CallForXml("OutstandingDebtorItems", ("sessionID", session),
                ("administrationID", Configuration.Instance.GetSettingAsString("YukiAdministrationId")),
                ("includeBankTransactions", "false"), ("sortOrder", "DateAsc"));

            var invoices = new FinalInvoiceList();
            // Only final, unpaid invoices count. Grouping by number keeps the first invoice per
            // number, so duplicate numbers do not make ToDictionary throw. Invoices without a
            // number are left out.
            invoices.ReadList(new InvoiceFilter { IsConcept = false, IsPaid = NoPartialYes.No });
            Dictionary<string, FinalInvoice> openInUrios = invoices.Where(i => !string.IsNullOrEmpty(i.Number))
                                                                   .GroupBy(i => i.Number).ToDictionary(g => g.Key, g => g.First());

            Dictionary<string, decimal> openInYuki = new Dictionary<string, decimal>();
            // Every element named Item at any depth is read, whatever its namespace.
            foreach (XElement item in result.Descendants().Where(e => e.Name.LocalName == "Item"))
            {
                string reference = Value(item, "Reference");
                // An item belongs to an invoice when its Reference equals the number, or when a
                // word of its Description (split on space, colon and comma) does. For example,
                // "Invoice 1045: fees" matches 1045. The first matching key wins.
                string number = openInUrios.Keys.FirstOrDefault(n => n == reference || Value(item, "Description").Split(' ', ':', ',').Contains(n));
                if (number != null)
                    openInYuki[number] = (openInYuki.TryGetValue(number, out decimal open) ? open : 0m) + ParseAmount(Value(item, "OpenAmount"));
            }

            // Numbers matched at the previous reading, used to tell "paid in full" from "never in
            // Yuki".
            HashSet<string> seenBefore = new HashSet<string>(Configuration.Instance.GetSettingAsString(SeenSetting).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            int count = 0;
            foreach (FinalInvoice invoice in openInUrios.Values)
            {
                decimal paid;
                // Example: AmountToPay 500 with 200 still open in Yuki gives a payment of 300. An
                // invoice listed last time but gone now counts as paid in full. One never matched
                // is skipped.
                if (openInYuki.TryGetValue(invoice.Number, out decimal open))
                    paid = invoice.AmountToPay - open;
                else if (seenBefore.Contains(invoice.Number))
                    paid = invoice.AmountToPay;
                else
                    continue;
                // Differences under half a cent, or negative ones where Yuki shows more open than
                // Urios, give no payment.
                if (paid < 0.005m) continue;
                // Rounded to cents and dated today.
                new Payment { InvoiceId = invoice.Id, Date = DateTime.Today, Amount = Math.Round(paid, 2), Type = PaymentType.Synchronized, Memo = "Yuki" }.Save();
                count++;
            }
            // Replaces the previous list with this run's matches. It is written only after every
            // payment has saved.
            Configuration.Instance.SetOfficeSetting(SeenSetting, string.Join(";", openInYuki.Keys));
            // Count of payments saved in this run.
            return count;
        }

        /// <summary>
        /// Books a final invoice in the office's Yuki administration (Sales web service) when Yuki is
        /// set up; what goes wrong is kept on the invoice (the invoices tab shows it) and in the log.
        /// </summary>
        public static void UploadInvoiceIntoYuki(FinalInvoice invoice)
        {
            // Returns silently when Yuki is not configured or no invoice is given.
            if (!IsConfigured || invoice == null) return;
            string error = string.Empty;
            try
            {
                // The export writes to a temporary file, which is read back as XML and then
                // deleted.
                string file = Path.GetTempFileName();
                new ExportInvoicesToYuki().Export(new[] { invoice.Id }, file);
                XElement salesInvoices = XDocument.Load(file).Root;
                File.Delete(file);
                string session = Call("Authenticate", ("accessKey", Configuration.Instance.GetSettingAsString("YukiAccessKey")));
                // Posts to the Sales service. The XElement value nests as child XML rather than
                // escaped text.
                XElement result = CallForXml("ProcessSalesInvoices", "Sales", ("sessionId", session),
                    ("administrationId", Configuration.Instance.GetSettingAsString("YukiAdministrationId")), ("xmlDoc", salesInvoices));
                // The first Succeeded element reading false supplies the error, taken from its
                // sibling Message element.
                XElement failed = result.Descendants().FirstOrDefault(e => e.Name.LocalName == "Succeeded" && e.Value.Trim() == "false");
                if (failed != null)
                    error = Value(failed.Parent, "Message");
            }
            catch (Exception exc) when (exc is WebException || exc is IOException || exc is System.Xml.XmlException || exc is InvalidOperationException)
            {
                error = exc.Message;
            }
            // The column is written even when the error is empty, which clears an earlier message
            // after a successful upload.
            using (IDbUpdateCommand update = DataCommandFactory.Instance.GetUpdateDataCommand())
            {
                update.TableName = "Invoices";
                update.AddValue("InvoicesLastYukiErrorMessage", error);
                update.Where.AddWhere("InvoicesGUID", invoice.Id);
                update.Execute();
            }
            // Only failures are logged.
            if (error.Length > 0)
                WriteLog(LogType.Error, "Declaratie " + invoice.Number + " niet in Yuki geboekt: " + error);
        }

        /// <summary>
        /// Trimmed text of the first direct child with this local name; empty when there is none.
        /// </summary>
        private static string Value(XElement item, string name) => item.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value.Trim() ?? string.Empty;

        /// <summary>
        /// Invariant culture, so "1,234.56" reads as 1234.56; text that cannot be parsed gives 0.
        /// </summary>
        private static decimal ParseAmount(string text) => decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal amount) ? amount : 0m;

        /// <summary>
        /// For Accounting operations whose answer is plain text, such as a session id.
        /// </summary>
        private static string Call(string operation, params (string Name, object Value)[] parameters) => CallForXml(operation, "Accounting", parameters).Value.Trim();

        /// <summary>Calls an operation of the Accounting service and gives its result element.</summary>
        private static XElement CallForXml(string operation, params (string Name, object Value)[] parameters) => CallForXml(operation, "Accounting", parameters);

        /// <summary>Calls an operation of a Yuki web service (Accounting, Sales) and gives its result element.</summary>
        private static XElement CallForXml(string operation, string service, params (string Name, object Value)[] parameters)
        {
            // Builds soap:Envelope/soap:Body/operation, with one child element per parameter, all
            // in the Yuki namespace.
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            XNamespace yuki = Namespace;
            var envelope = new XDocument(new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap),
                new XElement(soap + "Body", new XElement(yuki + operation, parameters.Select(p => new XElement(yuki + p.Name, p.Value))))));

            string url = Configuration.Instance.GetSettingAsString("YukiServiceUrl", "https://api.yukiworks.nl/ws/").TrimEnd('/') + "/" + service + ".asmx";
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers.Add("SOAPAction", "\"" + Namespace + operation + "\"");
            byte[] body = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            // A SOAP fault comes back as an HTTP error, which GetResponse raises as a
            // WebException.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                // The Result element is found by local name anywhere in the response. When it is
                // missing, an InvalidOperationException is thrown, which the callers catch.
                XElement result = XDocument.Load(stream).Descendants().FirstOrDefault(e => e.Name.LocalName == operation + "Result");
                return result ?? throw new InvalidOperationException("Yuki gaf geen antwoord op " + operation + ".");
            }
        }

        private static void WriteLog(LogType type, string description)
        {
            // Log entries carry component Yuki and the current Windows user name.
            new Log { Type = type, Component = "Yuki", Description = description, User = Environment.UserName }.Save();
        }
    }
}
