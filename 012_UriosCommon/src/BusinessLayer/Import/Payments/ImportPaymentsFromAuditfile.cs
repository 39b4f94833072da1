namespace UriosCommon.BusinessLayer.Import.Payments
{
    /// <summary>
    /// An ADF auditfile in its flat (text) form: one transaction line per row under a header with the
    /// auditfile's field names (trDt, invRef, desc, amnt, amntTp) or their Dutch names.
    /// </summary>
    public class ImportPaymentsFromAuditfile : DelimitedPaymentImporter
    {
        protected override string Source => "ADF auditfile";
        protected override string[] DateColumns => new[] { "trdt", "datum", "transactiedatum" };
        protected override string[] InvoiceColumns => new[] { "invref", "factuurnummer", "factuur" };
    }
}
