namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Incasso claims that are not deleted, by date.</summary>
    public class IncassoClaimList : EntityList<IncassoClaim>
    {
        public IncassoClaimList() : base("IncassoClaims", true, "IncassoClaimsDate") { }
    }
}
