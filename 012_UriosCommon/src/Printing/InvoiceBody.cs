/*
 * Fills an invoice template by turning each key into text. GetValue tries t.* translations first
 * and office.* settings next, then the invoice's own fields, and finally client.* through
 * ClientValue, which ReminderBody also uses. GetRows builds one FieldsBody per invoice line, or
 * one per VAT rate; each row holds its own keys and hands every other key or row source back to
 * this body. SpecificationBody derives from this class, and its overrides fall back to these
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using Norlania.Library.Printing;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.VariableDefinitions;

namespace UriosCommon.Printing
{
    /// <summary>
    /// The fields of an invoice for its template: invoice.*, letter.*, client.*, sender.*,
    /// office.* (office settings) and t.* (standard texts), with the rows "invoice.lines" and
    /// "invoice.vat" (one per VAT rate).
    /// </summary>
    public class InvoiceBody : ITemplateBody
    {
        public FinalInvoice Invoice { get; set; }

        public static InvoiceBody GetBody() => new InvoiceBody();

        /// <summary>
        /// Dutch when no invoice is set, so translations still resolve before an invoice is
        /// assigned.
        /// </summary>
        protected Language Language => Invoice?.Language ?? Language.Dutch;

        protected static string Money(decimal amount) => TemplateValues.Money(amount);

        public virtual string GetValue(string key)
        {
            // Checked before the null-invoice test, so t.* and office.* keys work even without an
            // invoice.
            if (key.StartsWith("t.")) return TemplateVariables.Translate(key.Substring(2), Language);
            // Whatever follows "office." names the setting, e.g. "office.name" reads "OfficeName";
            // a bare "office." reads "Office".
            if (key.StartsWith("office.")) return TemplateValues.OfficeSetting(key);
            if (Invoice == null) return null;
            switch (key)
            {
                case "document.sourceid": return Invoice.Id.ToString();
                case "invoice.number": return Invoice.Number;
                case "invoice.date":
                case "letter.date": return Invoice.Date.DateToString();
                // Invoice date plus the payment term, e.g. 1 March plus 30 days gives 31 March.
                case "invoice.expirydate": return Invoice.Date.AddDays(Invoice.PayWithinDays).DateToString();
                case "invoice.paywithindays": return Invoice.PayWithinDays.ToString(CultureInfo.InvariantCulture);
                // The setting name depends on IsDebet, and the text is taken in the invoice's
                // language.
                case "invoice.head": return Configuration.Instance.GetSettingAsLanguageString(Invoice.IsDebet ? "InvoiceHeadDebet" : "InvoiceHeadCredit", Language);
                case "invoice.concerning":
                case "letter.concerning": return Invoice.Concerning;
                case "invoice.casenumbers": return Invoice.CaseNumbers;
                case "invoice.yourreference":
                case "letter.yourreference": return Invoice.YourReference;
                case "invoice.ourreference":
                case "letter.ourreference": return Invoice.OurReference;
                case "invoice.introduction":
                case "letter.introduction": return Invoice.IntroducingSentence;
                case "invoice.closing":
                case "letter.closing": return Invoice.GetClosingSentence();
                case "invoice.totalexclvat": return Money(Invoice.TotalExclVat);
                case "invoice.vat": return Money(Invoice.TotalVatAmount);
                case "invoice.total": return Money(Invoice.TotalAmount);
                case "invoice.amountpaid": return Money(Invoice.AmountPaid);
                case "invoice.amounttopay": return Money(Invoice.AmountToPay);
                // The amount to pay plus the lines that do not count in the total, e.g. 100.00 to
                // pay plus a 25.00 non-counting line gives 125.00.
                case "invoice.remindtotal": return Money(Invoice.AmountToPay + Invoice.GetAllLines().Where(l => !l.CountsInTotal).Sum(l => l.Amount));
                case "invoice.memo": return Invoice.Memo;
                // Always empty, so the template prints nothing here.
                case "invoice.pay-online-url": return string.Empty;
                // An address typed on the invoice wins, unless it is blank; otherwise the client's
                // address is used, or null when there is no client.
                case "letter.address": return !string.IsNullOrWhiteSpace(Invoice.Address) ? Invoice.Address : Invoice.Client?.FullAddress;
                // The sender keys read Invoice.Sender without a null check, so they need an
                // invoice that has a sender.
                case "sender.name": return Invoice.Sender.FullName;
                case "sender.vatnumber": return Invoice.Sender.VatNumber;
                case "sender.traderegisternumber": return Invoice.Sender.TradeRegisterNumber;
            }
            // Only client.* keys that matched nothing above reach this point; the prefix is cut
            // off before the lookup.
            if (key.StartsWith("client.")) return ClientValue(Invoice.Client, key.Substring(7));
            return null;
        }

        /// <summary>
        /// Null both for a missing client and for a field name outside this list.
        /// </summary>
        internal static string ClientValue(Client client, string field)
        {
            if (client == null) return null;
            switch (field)
            {
                case "number": return client.Number;
                case "name": return client.CompanyOrPersonFullName;
                case "formalname": return client.FormalName;
                case "companyname": return client.CompanyFullName;
                case "address": return client.FullAddress;
                case "vatnumber": return client.VatNumber;
                case "salutation": return client.SalutationFemaleMale;
                default: return null;
            }
        }

        public virtual IEnumerable<ITemplateBody> GetRows(string source)
        {
            // Null for every source when no invoice is set, and for unknown sources below.
            if (Invoice == null) return null;
            switch (source)
            {
                case "invoice.lines":
                    // Every line gets a row, including lines that do not count in the total.
                    return Invoice.GetAllLines().Select(line => (ITemplateBody)new FieldsBody(this,
                        "line.description", line.Description,
                        "line.amount", Money(line.Amount),
                        "line.vatpercentage", line.VatPercentage.PercentageToPrintableString(),
                        "line.vat", Money(line.VatAmount),
                        "line.amountinclvat", Money(line.AmountInclVat))).ToList();
                case "invoice.vat":
                    // Only lines that count in the total take part, grouped by percentage with the
                    // highest rate first. The VAT is computed from each group's summed amount, not
                    // from the lines' VatAmount, and rounded half away from zero. For example,
                    // 12.50 at 0.21 gives 2.625, which becomes 2.63.
                    return Invoice.GetAllLines().Where(l => l.CountsInTotal).GroupBy(l => l.VatPercentage).OrderByDescending(g => g.Key)
                        .Select(group => (ITemplateBody)new FieldsBody(this,
                            "vat.percentage", group.Key.PercentageToPrintableString(),
                            "vat.amount", Money(group.Sum(l => l.Amount)),
                            "vat.vat", Money(Math.Round(group.Sum(l => l.Amount) * group.Key, 2, MidpointRounding.AwayFromZero)))).ToList();
                default:
                    return null;
            }
        }

        /// <summary>A row: its own fields, others from the body it belongs to.</summary>
        protected internal class FieldsBody : ITemplateBody
        {
            private readonly ITemplateBody _parent;
            private readonly Dictionary<string, string> _fields = new Dictionary<string, string>();

            /// <summary>
            /// Arguments come as key, value pairs. A trailing key without a value is skipped, and
            /// for a duplicate key the last value wins.
            /// </summary>
            public FieldsBody(ITemplateBody parent, params string[] keysAndValues)
            {
                _parent = parent;
                for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
                    _fields[keysAndValues[i]] = keysAndValues[i + 1];
            }

            /// <summary>
            /// A key stored with a null value still counts as found and returns null; it does not
            /// fall back to the parent.
            /// </summary>
            public string GetValue(string key) => _fields.TryGetValue(key, out string value) ? value : _parent.GetValue(key);

            /// <summary>
            /// Row sources are answered by the parent, so a row can list the same sets as the body
            /// it belongs to.
            /// </summary>
            public IEnumerable<ITemplateBody> GetRows(string source) => _parent.GetRows(source);
        }
    }
}
