/*
 * Helpers shared by the debtor and invoice exports. The ledger accounts and sales journal are
 * fetched from configuration on each access, with the literal passed as the second argument.
 * Amounts and dates are formatted with a fixed pattern. VatLevel sorts percentages into three
 * levels. CountryCode normalises country names. Line builds one delimited text line, and
 * WriteLines writes such lines to a file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Norlania.Library.Converters;


namespace UriosCommon.BusinessLayer.Export
{
    /// <summary>What the export files share: ledger accounts from the settings, amounts, dates, country codes and delimited lines.</summary>
    internal static class ExportFormat
    {
        public static readonly Encoding Windows1252 = Encoding.GetEncoding(1252);

        public static string RevenueAccount => Configuration.Instance.GetSettingAsString("ExportLedgerRevenue", "8000");
        public static string DebtorsAccount => Configuration.Instance.GetSettingAsString("ExportLedgerDebtors", "1300");
        public static string SalesJournal => Configuration.Instance.GetSettingAsString("ExportJournalSales", "VRK");

        /// <summary>
        /// Two decimals with a point and no thousands separator: 1234.5 gives "1234.50" and -7
        /// gives "-7.00".
        /// </summary>
        public static string Amount(decimal amount) => amount.ToString("0.00", CultureInfo.InvariantCulture);

        /// <summary>
        /// Same pattern as Amount, but formatted with the NorlaniaTypeConverter.Dutch provider.
        /// </summary>
        public static string DutchAmount(decimal amount) => amount.ToString("0.00", NorlaniaTypeConverter.Dutch);

        public static string IsoDate(DateTime date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        /// <summary>
        /// The pattern puts day, month and four-digit year with dashes. Invariant culture keeps the
        /// Gregorian calendar whatever the machine's settings.
        /// </summary>
        public static string DutchDate(DateTime date) => date.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);

        /// <summary>0 for no VAT, 1 for a low and 2 for the high rate (21% and up).</summary>
        public static int VatLevel(decimal vatPercentage) => vatPercentage <= 0m ? 0 : vatPercentage < 0.2m ? 1 : 2;

        private static readonly Dictionary<string, string> Countries = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Nederland", "NL" }, { "The Netherlands", "NL" }, { "Netherlands", "NL" }, { "België", "BE" }, { "Belgie", "BE" },
            { "Duitsland", "DE" }, { "Frankrijk", "FR" }, { "Luxemburg", "LU" }, { "Spanje", "ES" }, { "Italië", "IT" },
            { "Oostenrijk", "AT" }, { "Zwitserland", "CH" }, { "Verenigd Koninkrijk", "GB" }, { "Engeland", "GB" },
            { "Verenigde Staten", "US" }, { "Denemarken", "DK" }, { "Zweden", "SE" }, { "Polen", "PL" }, { "Portugal", "PT" }
        };

        /// <summary>
        /// Blank input gives "NL". A two-letter value is taken as a code and upper-cased, so "be"
        /// gives "BE". Names in the table match regardless of case, and any other value comes back
        /// trimmed but unchanged: "Canada" stays "Canada".
        /// </summary>
        public static string CountryCode(string country)
        {
            if (string.IsNullOrWhiteSpace(country))
                return "NL";
            country = country.Trim();
            if (country.Length == 2)
                return country.ToUpperInvariant();
            return Countries.TryGetValue(country, out string code) ? code : country;
        }

        /// <summary>Fields joined by the separator; a field holding it, a quote or a line break is quoted.</summary>
        public static string Line(char separator, params object[] fields)
        {
            // Each field is converted with the invariant culture and a null becomes "". With ';'
            // as the separator, a field a;b is written as "a;b" in quotes, and a quote inside a
            // field is doubled.
            return string.Join(separator.ToString(), fields.Select(field =>
            {
                string text = Convert.ToString(field, CultureInfo.InvariantCulture) ?? string.Empty;
                if (text.IndexOfAny(new[] { separator, '"', '\r', '\n' }) >= 0)
                    text = "\"" + text.Replace("\"", "\"\"") + "\"";
                return text;
            }));
        }

        public static void WriteLines(string fileName, IEnumerable<string> lines, Encoding encoding)
        {
            // File.WriteAllLines replaces an existing file and ends every line, the last included,
            // with a line break.
            File.WriteAllLines(fileName, lines, encoding);
        }
    }
}
