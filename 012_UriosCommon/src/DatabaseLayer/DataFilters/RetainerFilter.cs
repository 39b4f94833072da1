/*
 * Adds conditions on Retainers for client, case and amount still left. The unset values
 * (Guid.Empty, false) add nothing. GetWhereString renders the same conditions as text.
 */
using System;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects retainers of a client or case; OpenOnly leaves out those settled in full.</summary>
    public class RetainerFilter : IDataFilter
    {
        public RetainerFilter()
        {
            Reset();
        }

        public Guid ClientId { get; set; }
        public Guid CaseId { get; set; }
        public bool OpenOnly { get; set; }

        public void Reset()
        {
            ClientId = Guid.Empty;
            CaseId = Guid.Empty;
            OpenOnly = false;
        }

        public string GetWhereString() => WhereText.Of(this);

        public void SetWhereClauses(IDbWhereClause command)
        {
            if (ClientId != Guid.Empty) command.Where.AddWhere("RetainersClientGUID", ClientId);
            if (CaseId != Guid.Empty) command.Where.AddWhere("RetainersCaseGUID", CaseId);
            // The comparison is strictly greater than zero, so a retainer with 0 left counts as
            // settled and is left out; a negative amount left would be left out as well.
            if (OpenOnly) command.Where.AddWhere("RetainersAmountLeft", 0M, DbFieldComparer.GreaterThan);
        }
    }
}
