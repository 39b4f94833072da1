namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Escrow account mutations that are not deleted, by date.</summary>
    public class ThirdPartyPaymentList : EntityList<ThirdPartyPayment>
    {
        public ThirdPartyPaymentList() : base("EscrowAccount", true, "EscrowAccountDate") { }
    }
}
