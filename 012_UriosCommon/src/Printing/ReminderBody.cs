/*
 * Fills a reminder template the same way InvoiceBody fills an invoice. GetValue checks t.* in the
 * reminder's language (Dutch without a reminder) and office.* settings before it needs a reminder.
 * After that come the reminder's own fields, and finally client.* through InvoiceBody.ClientValue.
 * The one row set lists the reminded invoices as FieldsBody rows; their invoice.* keys exist only
 * inside those rows, and any other key goes back to this body.
 */
using System.Collections.Generic;
using System.Linq;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using Norlania.Library.Printing;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.VariableDefinitions;
using UriosCommon.DatabaseLayer.ValueTypes;

namespace UriosCommon.Printing
{
    /// <summary>
    /// The fields of a reminder for its template: reminder.*, letter.*, client.*, sender.*,
    /// office.* and t.*, with the rows "reminder.invoices".
    /// </summary>
    public class ReminderBody : ITemplateBody
    {
        public Reminder Reminder { get; set; }

        public static ReminderBody GetBody() => new ReminderBody();

        private static string Money(decimal amount) => TemplateValues.Money(amount);

        public string GetValue(string key)
        {
            // The Dutch fallback applies only when no reminder is set, because this test runs
            // before the null-reminder check.
            if (key.StartsWith("t.")) return TemplateVariables.Translate(key.Substring(2), Reminder?.Language ?? Language.Dutch);
            if (key.StartsWith("office.")) return TemplateValues.OfficeSetting(key);
            if (Reminder == null) return null;
            switch (key)
            {
                case "document.sourceid": return Reminder.Id.ToString();
                case "reminder.date":
                case "letter.date": return Reminder.Date.DateToString();
                case "reminder.type": return Reminder.Type.LongName;
                // The setting name gets the suffix "Last" for a final reminder and "Second" for a
                // second reminder; any other type gets "First". The text is taken in the
                // reminder's language.
                case "reminder.head": return Configuration.Instance.GetSettingAsLanguageString("ReminderHead" + (Reminder.Type == ReminderType.FinalReminder ? "Last" : Reminder.Type == ReminderType.SecondReminder ? "Second" : "First"), Reminder.Language);
                case "letter.concerning": return Reminder.Concerning;
                case "letter.yourreference": return Reminder.YourReference;
                case "letter.ourreference": return Reminder.OurReference;
                case "reminder.introduction":
                case "letter.introduction": return Reminder.IntroducingSentence;
                case "reminder.closing":
                case "letter.closing": return Reminder.GetClosingSentence();
                case "reminder.invoicessum": return Money(Reminder.InvoicesSum);
                case "reminder.paymentssum": return Money(Reminder.PaymentsSum);
                case "reminder.administrationcosts": return Money(Reminder.AdministrationCosts);
                case "reminder.collectioncosts": return Money(Reminder.CollectionCosts);
                case "reminder.interestcosts": return Money(Reminder.InterestCosts);
                // The total is CurrentTotalAmount, not a sum of the costs printed above it.
                case "reminder.total": return Money(Reminder.CurrentTotalAmount);
                case "letter.address": return !string.IsNullOrWhiteSpace(Reminder.Address) ? Reminder.Address : Reminder.Client?.FullAddress;
                // Like InvoiceBody, the sender keys need a reminder that has a sender.
                case "sender.name": return Reminder.Sender.FullName;
                case "sender.vatnumber": return Reminder.Sender.VatNumber;
            }
            // The prefix "client." is seven characters long, so the substring passes only the
            // field name.
            if (key.StartsWith("client.")) return InvoiceBody.ClientValue(Reminder.Client, key.Substring(7));
            return null;
        }

        public IEnumerable<ITemplateBody> GetRows(string source)
        {
            // Null when there is no reminder and for any source other than the invoice list.
            if (Reminder == null || source != "reminder.invoices") return null;
            // One row per invoice that GetInvoices returns. The expiry date is the invoice date
            // plus its payment term, as in InvoiceBody.
            return Reminder.GetInvoices().Select(invoice => (ITemplateBody)new InvoiceBody.FieldsBody(this,
                "invoice.number", invoice.Number,
                "invoice.date", invoice.Date.DateToString(),
                "invoice.expirydate", invoice.Date.AddDays(invoice.PayWithinDays).DateToString(),
                "invoice.concerning", invoice.Concerning,
                "invoice.total", Money(invoice.TotalAmount),
                "invoice.amountpaid", Money(invoice.AmountPaid),
                "invoice.amounttopay", Money(invoice.AmountToPay))).ToList();
        }
    }
}
