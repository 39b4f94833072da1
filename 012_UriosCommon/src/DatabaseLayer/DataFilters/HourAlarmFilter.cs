using System;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects the hour alarms of a case; an empty id leaves the condition out.</summary>
    public class HourAlarmFilter : IDataFilter
    {
        public Guid CaseId { get; set; }

        public void Reset()
        {
            CaseId = Guid.Empty;
        }

        public string GetWhereString() => WhereText.Of(this);

        public void SetWhereClauses(IDbWhereClause command)
        {
            if (CaseId != Guid.Empty) command.Where.AddWhere("TimeRemindersCaseGUID", CaseId);
        }
    }
}
