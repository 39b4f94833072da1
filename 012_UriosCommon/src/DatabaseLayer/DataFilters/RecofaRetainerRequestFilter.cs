/*
 * Narrows advance requests by case and by overlap with a given period. An empty case id or a null
 * period adds nothing, and the constructor runs Reset so a new filter starts that way.
 */
using System;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects advance requests by case and by a period their own period overlaps; empty or null leaves a condition out.</summary>
    public class RecofaRetainerRequestFilter : IDataFilter
    {
        public RecofaRetainerRequestFilter()
        {
            Reset();
        }

        public Guid CaseId { get; set; }
        public Period OverlapsWithPeriod { get; set; }

        public void Reset()
        {
            CaseId = Guid.Empty;
            OverlapsWithPeriod = null;
        }

        public string GetWhereString() => WhereText.Of(this);

        public void SetWhereClauses(IDbWhereClause command)
        {
            if (CaseId != Guid.Empty) command.Where.AddWhere("RecofaRetainerRequestsCaseGUID", CaseId);
            // A request overlaps when it begins on or before the period's end and ends on or after
            // its start. For example, a period of day 10 to 20 matches a request of day 15 to 25
            // (15 <= 20, 25 >= 10) but not one of day 1 to 9. Both bounds are inclusive, so a
            // request that shares just one day counts.
            if (OverlapsWithPeriod != null)
            {
                command.Where.AddWhere("RecofaRetainerRequestsBeginDate", OverlapsWithPeriod.EndDate, DbFieldComparer.LessThanOrEqual);
                command.Where.AddWhere("RecofaRetainerRequestsEndDate", OverlapsWithPeriod.StartDate, DbFieldComparer.GreaterThanOrEqual);
            }
        }
    }
}
