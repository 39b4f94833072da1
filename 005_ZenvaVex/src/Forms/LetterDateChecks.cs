/*
 * Warns before a path wizard goes on with letters whose dates look wrong. Warnings are gathered
 * for letters dated more than a month after or before today, and, when invoices are among them,
 * for final invoices dated later; all of them appear in one Yes/No box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;

namespace ZenvaVex.Forms
{
    internal static class LetterDateChecks
    {
        /// <summary>
        /// Asks the user to confirm letters dated more than a month from today, or (invoices, numbered
        /// in date order) before the newest final invoice; false when the user stops.
        /// </summary>
        public static bool CheckLetterDates(this PathWizard wizard, ICollection<IEditableLetter> letters)
        {
            var messages = new List<string>();
            // A letter dated exactly one calendar month ahead passes; only later dates warn.
            if (letters.Any(letter => letter.Date > DateTime.Today.AddMonths(1)))
                messages.Add("Er zijn brieven gedateerd meer dan een maand na vandaag.");
            if (letters.Any(letter => letter.Date < DateTime.Today.AddMonths(-1)))
                messages.Add("Er zijn brieven gedateerd meer dan een maand voor vandaag.");
            if (letters.OfType<Invoice>().Any())
            {
                var finals = new FinalInvoiceList();
                // Min cannot fail here because the invoice check guarantees at least one letter.
                // FromDate is the day after the earliest letter's date, so earliest day 3 gives
                // day 4.
                finals.ReadList(new InvoiceFilter { IsConcept = false, FromDate = letters.Min(letter => letter.Date).AddDays(1) });
                if (finals.Count > 0)
                    messages.Add("Er zijn al definitieve declaraties met een latere datum; de nummering volgt dan niet de datum.");
            }
            // With no warnings no box appears and the result is true; otherwise only Yes returns
            // true.
            return messages.Count == 0 || MessageBox.Show(string.Join(Environment.NewLine, messages) + Environment.NewLine + "Wilt u doorgaan?",
                       "Datum controleren", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }
    }
}
