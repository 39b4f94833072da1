/*
 * Turns a delimited text export with a header row into ImportedPayment records that
 * PaymentImporter.ImportPayments books. ReadPayments picks the separator from the header, finds
 * each column through Find using the name lists that subclasses supply, and cuts each row with the
 * quote-aware Split. Rows are produced lazily, so the file is read, and a missing column reported,
 * only when the sequence is enumerated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UriosCommon.BusinessLayer.Import.Payments
{
    /// <summary>
    /// Reads payments from delimited text with a header row (separator ';', tab or ','): the columns
    /// are found by their names. A row pays the amount received on the debtor's account: the credit
    /// column minus the debit column, or else the amount column (where a debit/credit column says
    /// D the row is no payment).
    /// </summary>
    public abstract class DelimitedPaymentImporter : PaymentImporter
    {
        /// <summary>
        /// Names are compared exactly with the trimmed, lowercased header, so they must be
        /// lowercase.
        /// </summary>
        protected abstract string[] DateColumns { get; }
        protected abstract string[] InvoiceColumns { get; }
        protected virtual string[] AmountColumns => new[] { "bedrag", "amount", "amnt" };
        protected virtual string[] CreditColumns => new[] { "credit" };
        protected virtual string[] DebitColumns => new[] { "debet", "debit" };
        protected virtual string[] DebitCreditColumns => new[] { "amnttp", "d/c", "debet/credit" };
        protected virtual string[] DescriptionColumns => new[] { "omschrijving", "description", "desc" };

        protected override IEnumerable<ImportedPayment> ReadPayments()
        {
            // Blank lines are dropped everywhere, so the first non-blank line is the header.
            string[] lines = File.ReadAllLines(Filename, Encoding.Default).Where(line => line.Trim().Length > 0).ToArray();
            if (lines.Length == 0)
                yield break;
            // The candidate that occurs most often in the header wins, and ties go to ';', then
            // tab, then ','. Example: "datum,factuur;bedrag,credit" has two commas and one ';', so
            // the separator is ','.
            char separator = new[] { ';', '\t', ',' }.OrderByDescending(c => lines[0].Count(ch => ch == c)).First();
            List<string> header = Split(lines[0], separator).Select(name => name.Trim().ToLowerInvariant()).ToList();
            int date = Find(header, DateColumns), invoice = Find(header, InvoiceColumns), amount = Find(header, AmountColumns),
                credit = Find(header, CreditColumns), debit = Find(header, DebitColumns), debitCredit = Find(header, DebitCreditColumns),
                description = Find(header, DescriptionColumns);
            if (date < 0 || invoice < 0 || (amount < 0 && credit < 0))
                throw new InvalidDataException("Het bestand " + Path.GetFileName(Filename) + " heeft niet de verwachte kolommen (datum, factuurnummer, bedrag).");
            foreach (string line in lines.Skip(1))
            {
                List<string> fields = Split(line, separator);
                // Missing trailing fields and absent columns (index -1) read as empty, which
                // ParseAmount turns into 0.
                string Field(int index) => index >= 0 && index < fields.Count ? fields[index] : string.Empty;
                // A credit column wins: credit "100,00" minus debit "25,00" is 75.00, and no debit
                // column counts as 0. Otherwise a D in the debit/credit column gives 0, which
                // ImportPayments skips.
                decimal value = credit >= 0
                    ? ParseAmount(Field(credit)) - ParseAmount(Field(debit))
                    : (Field(debitCredit).Trim().StartsWith("D", StringComparison.OrdinalIgnoreCase) ? 0m : ParseAmount(Field(amount)));
                yield return new ImportedPayment
                {
                    Date = ParseDate(Field(date)),
                    InvoiceNumber = Field(invoice),
                    Amount = value,
                    Description = Field(description)
                };
            }
        }

        /// <summary>
        /// The first listed name that is present wins, so the list order sets the preference, not
        /// the column order; -1 when none is present.
        /// </summary>
        private static int Find(List<string> header, string[] names)
        {
            foreach (string name in names)
            {
                int index = header.IndexOf(name);
                if (index >= 0)
                    return index;
            }
            return -1;
        }

        /// <summary>Splits a line at the separator outside double quotes.</summary>
        private static List<string> Split(string line, char separator)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                // Inside quotes a doubled quote is one literal quote; any other quote toggles
                // quoting and is dropped. Example with ';': "a;b";"c""d" gives a;b and c"d.
                if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"') { field.Append('"'); i++; }
                else if (c == '"') quoted = !quoted;
                else if (c == separator && !quoted) { fields.Add(field.ToString()); field.Clear(); }
                else field.Append(c);
            }
            // The last field is always added: an empty line gives one empty field, and a trailing
            // separator gives an empty last field.
            fields.Add(field.ToString());
            return fields;
        }
    }
}
