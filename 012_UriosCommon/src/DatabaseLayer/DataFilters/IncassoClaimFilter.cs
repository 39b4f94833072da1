/*
 * Narrows incasso claims by case and by client, each only for a non-empty id, so with both set a
 * claim must match both. A new filter has empty ids, the same as Reset.
 */
using System;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects the incasso claims of a case and/or client; empty ids leave a condition out.</summary>
    public class IncassoClaimFilter : IDataFilter
    {
        public Guid CaseId { get; set; }
        public Guid ClientId { get; set; }

        public void Reset()
        {
            CaseId = Guid.Empty;
            ClientId = Guid.Empty;
        }

        public string GetWhereString() => WhereText.Of(this);

        public void SetWhereClauses(IDbWhereClause command)
        {
            if (CaseId != Guid.Empty) command.Where.AddWhere("IncassoClaimsCaseGUID", CaseId);
            if (ClientId != Guid.Empty) command.Where.AddWhere("IncassoClaimsClientGUID", ClientId);
        }
    }
}
