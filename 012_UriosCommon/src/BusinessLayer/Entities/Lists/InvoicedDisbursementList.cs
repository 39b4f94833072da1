namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Disbursements as billed on invoices, by date.</summary>
    public class InvoicedDisbursementList : EntityList<InvoicedDisbursement>
    {
        public InvoicedDisbursementList() : base("InvoicedDisbursements", true, "InvoicedDisbursementsDate") { }
    }
}
