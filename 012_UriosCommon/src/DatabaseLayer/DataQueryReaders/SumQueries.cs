using System;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.DatabaseLayer.DataQueryReaders
{
    /// <summary>Minutes summed over the activities of a case; deleted and cancelled activities don't count.</summary>
    public static class SumQueries
    {
        /// <summary>
        /// The billable minutes of the case not billed yet: for one client its share of every
        /// activity whose share is not billed, for Guid.Empty the unbilled part of every activity.
        /// </summary>
        public static int SumNonBilledActivities(Guid clientId, Guid caseId)
        {
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Activities";
                if (clientId == Guid.Empty)
                {
                    cmd.AddSumAs("ActivitiesDuration*ActivitiesRateFactor*(1-ActivitiesIsBilled)", "Minutes");
                }
                else
                {
                    cmd.AddInnerJoin("ActivityForClient", "ActivityForClientActivityGUID", "ActivitiesGUID", true);
                    cmd.AddSumAs("ActivitiesDuration*ActivitiesRateFactor*ActivityForClientPercentage", "Minutes");
                    cmd.Where.AddWhere("ActivityForClientClientGUID", clientId);
                    cmd.Where.AddWhere("ActivityForClientIsBilled", false);
                }
                AddCaseActivities(cmd, caseId);
                return (int)Math.Round(cmd.ReadScalarAsDecimal(), MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>All minutes written on the case, optionally only those from and/or through a date.</summary>
        public static int CalculateTotalTimeOfCase(Guid caseId, DateTime? fromDate = null, DateTime? toDate = null)
        {
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Activities";
                cmd.AddSum("ActivitiesDuration");
                AddCaseActivities(cmd, caseId);
                if (fromDate.HasValue) cmd.Where.AddWhere("ActivitiesDate", fromDate.Value.Date, DbFieldComparer.GreaterThanOrEqual);
                if (toDate.HasValue) cmd.Where.AddWhere("ActivitiesDate", toDate.Value.Date.AddDays(1), DbFieldComparer.LessThan);
                return cmd.ReadScalarAsInteger();
            }
        }

        private static void AddCaseActivities(IDbSelectCommand cmd, Guid caseId)
        {
            cmd.Where.AddWhere("ActivitiesCaseGUID", caseId);
            cmd.Where.AddWhere("ActivitiesIsDeleted", false);
            cmd.Where.AddWhere("ActivitiesIsCanceled", false);
        }
    }
}
