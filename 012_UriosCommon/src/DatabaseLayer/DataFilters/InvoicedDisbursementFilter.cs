namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects disbursements as billed on invoices.</summary>
    public class InvoicedDisbursementFilter : InvoiceItemFilter
    {
        public InvoicedDisbursementFilter() : base("InvoicedDisbursements") { }
    }
}
