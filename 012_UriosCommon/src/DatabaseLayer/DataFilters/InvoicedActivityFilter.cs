namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects activities as billed on invoices.</summary>
    public class InvoicedActivityFilter : InvoiceItemFilter
    {
        public InvoicedActivityFilter() : base("InvoicedActivities") { }
    }
}
