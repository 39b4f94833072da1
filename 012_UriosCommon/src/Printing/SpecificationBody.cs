/*
 * Fills an invoice specification template, reusing everything InvoiceBody answers. It adds one
 * key, the total invoiced duration, and two row sets, one for activities and one for
 * disbursements; any other key or source goes to the base.
 */
using System.Collections.Generic;
using System.Linq;
using Norlania.Library.Converters;
using Norlania.Library.Printing;

namespace UriosCommon.Printing
{
    /// <summary>
    /// The fields of an invoice's specification: those of the invoice, with the rows
    /// "specification.activities" and "specification.disbursements".
    /// </summary>
    public class SpecificationBody : InvoiceBody
    {
        /// <summary>
        /// The new modifier hides InvoiceBody.GetBody, so only a call through SpecificationBody
        /// returns a specification body.
        /// </summary>
        public static new SpecificationBody GetBody() => new SpecificationBody();

        public override string GetValue(string key)
        {
            // The sum of all invoiced activity minutes, e.g. 90 plus 45 gives 135, formatted as a
            // clock value.
            if (Invoice != null && key == "specification.duration")
                return NorlaniaToStringConverter.MinutesToDigitalClock(Invoice.InvoicedActivities.Sum(a => a.Duration));
            return base.GetValue(key);
        }

        public override IEnumerable<ITemplateBody> GetRows(string source)
        {
            // Without an invoice, even the base sources invoice.lines and invoice.vat return null.
            if (Invoice == null) return null;
            switch (source)
            {
                case "specification.activities":
                    // The rows follow InvoicedActivitiesSorted. The case number and case name are
                    // null for an activity without a case, and so is the employee field for an
                    // activity without an employee.
                    return Invoice.InvoicedActivitiesSorted.Select(a => (ITemplateBody)new FieldsBody(this,
                        "activity.date", a.Date.DateToString(),
                        "activity.case", a.Case?.Number,
                        "activity.casename", a.Case?.Name,
                        "activity.employee", a.Employee?.FullName,
                        "activity.description", a.Description,
                        "activity.duration", NorlaniaToStringConverter.MinutesToDigitalClock(a.Duration),
                        "activity.factor", NorlaniaToStringConverter.FormatFactor(a.Factor),
                        "activity.hourfee", Money(a.HourFee),
                        "activity.amount", Money(a.Amount))).ToList();
                case "specification.disbursements":
                    // The printed amount is AmountInvoiced, taken from the sorted disbursement
                    // list.
                    return Invoice.InvoicedDisbursementsSorted.Select(d => (ITemplateBody)new FieldsBody(this,
                        "disbursement.date", d.Date.DateToString(),
                        "disbursement.case", d.Case?.Number,
                        "disbursement.description", d.Description,
                        "disbursement.vatpercentage", d.VatPercentage.PercentageToPrintableString(),
                        "disbursement.amount", Money(d.AmountInvoiced))).ToList();
                default:
                    // Keeps the invoice's own row sets available in specification templates.
                    return base.GetRows(source);
            }
        }
    }
}
