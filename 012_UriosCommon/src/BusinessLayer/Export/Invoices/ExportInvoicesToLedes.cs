/*
 * Builds a LEDES XML document for one final invoice directly from its FinalInvoice data. The firm
 * element carries the sender's VAT number and name. The client element carries the firm's contact
 * names from configuration settings. The invoice holds one matter per case. Activities and
 * disbursements are split over the matters by CaseId, and their fee and expense ids count from 1
 * within each matter. CreateDocument only builds the document; CreateExportFile builds it and
 * saves it to the file given to the constructor.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using UriosCommon.BusinessLayer.Entities;

namespace UriosCommon.BusinessLayer.Export.Invoices
{
    /// <summary>
    /// A final invoice as LEDES XML 2000 for TyMetrix e-billing: the firm, the client with the
    /// firm's contact, and the invoice with one matter per case, its activities as fees and its
    /// disbursements as expenses.
    /// </summary>
    public class ExportInvoicesToLedes
    {
        private readonly FinalInvoice _invoice;
        /// <summary>
        /// Written as app_version in the firm element.
        /// </summary>
        private readonly string _appVersion;
        private readonly string _file;

        public ExportInvoicesToLedes(FinalInvoice invoice, string appVersion, string file)
        {
            _invoice = invoice;
            _appVersion = appVersion;
            _file = file;
        }

        /// <summary>
        /// All LEDES dates use this compact year-month-day form with invariant digits.
        /// </summary>
        private static string Date(DateTime date) => date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

        public XDocument CreateDocument()
        {
            Configuration config = Configuration.Instance;
            FinalInvoice invoice = _invoice;
            ILetterSender sender = invoice.Sender;
            var activities = invoice.InvoicedActivitiesSorted;
            var disbursements = invoice.InvoicedDisbursementsSorted;
            // The billing period runs from the earliest to the latest activity or disbursement
            // date. With neither, both ends fall back to the invoice date, so Min and Max never
            // see an empty sequence.
            DateTime start = activities.Select(a => a.Date).Concat(disbursements.Select(d => d.Date)).DefaultIfEmpty(invoice.Date).Min();
            DateTime end = activities.Select(a => a.Date).Concat(disbursements.Select(d => d.Date)).DefaultIfEmpty(invoice.Date).Max();
            // With no case ids, a single matter with Guid.Empty is made. It takes every activity
            // and disbursement and uses the invoice's case numbers and concerning text in place of
            // a case's.
            var matters = invoice.GetAllCaseIds().DefaultIfEmpty(Guid.Empty).Select(caseId =>
            {
                // Each matter opens its own Case, so a case's number and name replace the
                // invoice's fallbacks.
                Case c = caseId == Guid.Empty ? null : new Case(caseId);
                // Units turn minutes into hours, so 90 minutes gives 1.5. The ids come from the
                // index within the filtered sequence, so they restart at 1 in each matter.
                return new XElement("matter",
                    new XElement("lf_matter_id", c?.Number ?? invoice.CaseNumbers),
                    new XElement("matter_name", c?.Name ?? invoice.Concerning),
                    activities.Where(a => caseId == Guid.Empty || a.CaseId == caseId).Select((a, i) => new XElement("fee",
                        new XElement("fee_id", i + 1),
                        new XElement("charge_date", Date(a.Date)),
                        new XElement("tk_id", a.EmployeeId),
                        new XElement("charge_desc", a.Description),
                        new XElement("units", ExportFormat.Amount(a.Duration / 60m)),
                        new XElement("rate", ExportFormat.Amount(a.HourFee)),
                        new XElement("total_amount", ExportFormat.Amount(a.Amount)))),
                    disbursements.Where(d => caseId == Guid.Empty || d.CaseId == caseId).Select((d, i) => new XElement("expense",
                        new XElement("expense_id", i + 1),
                        new XElement("charge_date", Date(d.Date)),
                        new XElement("charge_desc", d.Description),
                        new XElement("total_amount", ExportFormat.Amount(d.Amount)))));
            });
            // The due date is the invoice date plus PayWithinDays, and the net due is the
            // invoice's TotalAmount, not a sum of the fees and expenses written here.
            var root = new XElement("ledesxml",
                new XElement("firm",
                    new XElement("lf_tax_id", sender.VatNumber),
                    new XElement("lf_name", sender.FullName),
                    new XElement("source_app", "Urios"),
                    new XElement("app_version", _appVersion),
                    new XElement("client",
                        new XElement("cl_id", invoice.Client.Number),
                        new XElement("cl_name", invoice.Client.CompanyOrPersonFullName),
                        new XElement("lf_contact_lname", config.GetSettingAsString("LedesContactLName")),
                        new XElement("lf_contact_fname", config.GetSettingAsString("LedesContactFName")),
                        new XElement("invoice",
                            new XElement("inv_id", invoice.Number),
                            new XElement("inv_date", Date(invoice.Date)),
                            new XElement("inv_due_date", Date(invoice.Date.AddDays(invoice.PayWithinDays))),
                            new XElement("inv_currency", "EUR"),
                            new XElement("inv_start_date", Date(start)),
                            new XElement("inv_end_date", Date(end)),
                            new XElement("inv_desc", invoice.Concerning),
                            new XElement("inv_total_net_due", ExportFormat.Amount(invoice.TotalAmount)),
                            matters))));
            return new XDocument(new XDeclaration("1.0", "UTF-8", null), root);
        }

        /// <summary>
        /// Builds the document anew on each call and overwrites the file.
        /// </summary>
        public void CreateExportFile() => CreateDocument().Save(_file);
    }
}
