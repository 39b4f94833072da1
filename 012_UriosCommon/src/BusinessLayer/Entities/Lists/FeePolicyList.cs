using System;
using System.Collections.Generic;
using Norlania.BusinessLogic;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Fee policies that are not deleted, by name.</summary>
    public class FeePolicyList : EntityList<FeePolicy>, ICoupleDataList
    {
        public FeePolicyList() : base("FeePolicies", true, "FeePoliciesName") { }

        /// <summary>The policies plus the deleted one whose id is given (a Guid, or null), e.g. the one a case still has.</summary>
        public void ReadListContainingAtLeast(object feePolicyId)
        {
            ReadAll();
            if (feePolicyId is Guid id && id != Guid.Empty && !Exists(policy => policy.Id == id))
            {
                Add(new FeePolicy(id));
                Sort();
            }
        }

        /// <summary>Id and name of each policy, for a search-as-you-type list.</summary>
        public Dictionary<Guid, string> GetCoupleDataDictionary() => CoupleData(policy => policy.Name);
    }
}
