namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Fee policies that are not deleted, by name.</summary>
    public class FeePolicyList : EntityList<FeePolicy>
    {
        public FeePolicyList() : base("FeePolicies", true, "FeePoliciesName") { }
    }
}
