namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Fixed amounts of invoices that are not deleted, in their order on the invoice.</summary>
    public class FixedTurnoverList : EntityList<FixedTurnover>
    {
        public FixedTurnoverList() : base("FixedTurnover", true, "FixedTurnoverInvoiceGUID", "FixedTurnoverOrderNumber") { }
    }
}
