using System;
using System.Collections.Generic;
using System.Linq;
using UriosCommon.BusinessLayer.Entities;

namespace UriosCommon.BusinessLayer
{
    /// <summary>Operations on several activities at once.</summary>
    public static class ActivityLogic
    {
        /// <summary>Moves the activities to another case; false, with the reason, when one of them is billed.</summary>
        public static bool MoveActivitiesToCase(ICollection<Guid> activityIds, Guid caseId, out string message)
        {
            return ActivityOrDisbursement<ActivityClient>.MoveToCase<Activity>(activityIds, caseId, "tijdregels", out message);
        }

        /// <summary>The ids of the case's activities that are not billed, cancelled or deleted.</summary>
        public static ICollection<Guid> GetListOfNonBilledActivitiesByCase(Guid caseId)
        {
            return ActivityOrDisbursement<ActivityClient>.ReadNonBilledOfCase<Activity>(caseId)
                .Where(activity => !activity.IsCanceled).Select(activity => activity.Id).ToList();
        }

        /// <summary>Splits every activity of the case that is not billed yet over the clients by the given shares.</summary>
        public static void ApplyClientRatio(Guid caseId, IDictionary<Guid, decimal> percentages)
        {
            ActivityOrDisbursement<ActivityClient>.ApplyClientRatio<Activity>(caseId, percentages);
        }
    }
}
