using System;
using System.Collections.Generic;
using System.Linq;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace UriosCommon.BusinessLayer
{
    /// <summary>Operations on several disbursements at once.</summary>
    public static class DisbursementLogic
    {
        /// <summary>The labels made available for disbursements.</summary>
        public static TagList DisbursementTags => TagList.GetAvailableTagsForObject("Disbursement");

        /// <summary>Moves the disbursements to another case; false, with the reason, when one of them is billed.</summary>
        public static bool MoveDisbursementsToCase(ICollection<Guid> disbursementIds, Guid caseId, out string message)
        {
            return ActivityOrDisbursement<DisbursementClient>.MoveToCase<Disbursement>(disbursementIds, caseId, "verschotten", out message);
        }

        /// <summary>The ids of the case's disbursements that are not billed, cancelled or deleted.</summary>
        public static ICollection<Guid> GetListOfNonBilledDisbursementsByCase(Guid caseId)
        {
            return ActivityOrDisbursement<DisbursementClient>.ReadNonBilledOfCase<Disbursement>(caseId)
                .Where(disbursement => !disbursement.IsCanceled).Select(disbursement => disbursement.Id).ToList();
        }

        /// <summary>Splits every disbursement of the case that is not billed yet over the clients by the given shares.</summary>
        public static void ApplyClientRatio(Guid caseId, IDictionary<Guid, decimal> percentages)
        {
            ActivityOrDisbursement<DisbursementClient>.ApplyClientRatio<Disbursement>(caseId, percentages);
        }
    }
}
