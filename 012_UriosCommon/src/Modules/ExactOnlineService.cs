/*
 * Books one final invoice at a time. It reads the invoice's exported form, finds the Exact account
 * whose code is the debtor number with a GET, and posts a sales entry with one line per invoice
 * line. Every request goes through Request, which builds the URL from the division setting and
 * sends the stored access token as a bearer token. Failures of the caught kinds are written to the
 * log instead of thrown, so the caller sees no error.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Export.Invoices;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.Modules
{
    /// <summary>
    /// Books final invoices as sales entries in Exact Online (REST API) while the user is signed in
    /// to Exact Online (access token of this session) and a division is set; the debtor is the Exact
    /// account whose code is the relation's debtor number. Problems go to the log.
    /// </summary>
    public static class ExactOnlineService
    {
        /// <summary>
        /// Trimmed setting value; the fallback is passed on to the configuration.
        /// </summary>
        private static string Setting(string key, string fallback = "") => Configuration.Instance.GetSettingAsString(key, fallback).Trim();

        /// <summary>
        /// Needs both a non-blank access token and a division.
        /// </summary>
        public static bool IsConnected => Configuration.Instance.GetSettingAsString("ExactOnlineAccessToken").Trim().Length > 0 && Setting("ExactOnlineDivision").Length > 0;

        public static void UploadInvoiceToExactOnline(FinalInvoice invoice)
        {
            // Returns silently when not connected or when no invoice is given.
            if (!IsConnected || invoice == null) return;
            try
            {
                // Without an export record for the invoice, nothing is booked.
                ExportedInvoice exported = ExportedInvoice.Read(new[] { invoice.Id }).FirstOrDefault();
                if (exported == null) return;
                // OData filter on the trimmed Code. Single quotes are doubled, so O'Brien becomes
                // 'O''Brien' and stays one literal. $select=ID keeps the response small.
                JToken accounts = Request("GET", "crm/Accounts?$select=ID&$filter=trim(Code) eq '" + exported.Debtor.Number.Replace("'", "''") + "'", null);
                // Expects d.results[0].ID; any missing step gives null.
                string customer = (string)accounts?["d"]?["results"]?.FirstOrDefault()?["ID"];
                if (customer == null)
                    throw new InvalidOperationException("debiteur " + exported.Debtor.Number + " bestaat niet in Exact Online.");
                // Journal falls back to "70". The VAT code setting is keyed by percentage: 21
                // gives ExactOnlineVatCode21 and 9.5 gives ExactOnlineVatCode9.5. All lines share
                // one revenue GL account and the invoice description.
                var entry = new JObject
                {
                    ["Journal"] = Setting("ExactOnlineSalesJournal", "70"),
                    ["Customer"] = customer,
                    ["EntryDate"] = exported.Date.ToString("yyyy-MM-dd"),
                    ["YourRef"] = exported.Number,
                    ["Description"] = exported.Description,
                    ["SalesEntryLines"] = new JArray(exported.Lines.Select(line => new JObject
                    {
                        ["GLAccount"] = Setting("ExactOnlineRevenueGLAccount"),
                        ["AmountFC"] = line.Amount,
                        ["VATCode"] = Setting("ExactOnlineVatCode" + line.VatPercent.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)),
                        ["Description"] = exported.Description
                    }))
                };
                // The response of the POST is not used.
                Request("POST", "salesentry/SalesEntries", entry);
            }
            catch (Exception exc) when (exc is WebException || exc is IOException || exc is InvalidOperationException || exc is Newtonsoft.Json.JsonException)
            {
                // The log entry names the invoice number and the exception message.
                new Log { Type = LogType.Error, Component = "Exact Online", Description = "Declaratie " + invoice.Number + " niet in Exact Online geboekt: " + exc.Message, User = Environment.UserName }.Save();
            }
        }

        private static JToken Request(string method, string path, JObject body)
        {
            string url = Setting("ExactOnlineUrl", "https://start.exactonline.nl").TrimEnd('/') + "/api/v1/" + Setting("ExactOnlineDivision") + "/" + path;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Accept = "application/json";
            request.Headers.Add("Authorization", "Bearer " + Configuration.Instance.GetSettingAsString("ExactOnlineAccessToken").Trim());
            if (body != null)
            {
                request.ContentType = "application/json";
                // Compact JSON, sent as UTF-8.
                byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Newtonsoft.Json.Formatting.None));
                using (Stream stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }
            // GetResponse throws WebException on HTTP error statuses, which the caller catches.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                string text = reader.ReadToEnd();
                // An empty body gives null, which callers handle with null-conditional access.
                return text.Length == 0 ? null : JToken.Parse(text);
            }
        }
    }
}
