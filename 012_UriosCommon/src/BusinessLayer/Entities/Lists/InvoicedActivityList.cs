namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Activities as billed on invoices, by date.</summary>
    public class InvoicedActivityList : EntityList<InvoicedActivity>
    {
        public InvoicedActivityList() : base("InvoicedActivities", true, "InvoicedActivitiesDate", "InvoicedActivitiesDayOrder") { }
    }
}
