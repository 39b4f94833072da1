namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Payments that are not deleted, by date.</summary>
    public class PaymentList : EntityList<Payment>
    {
        public PaymentList() : base("Payments", true, "PaymentsDate") { }
    }
}
