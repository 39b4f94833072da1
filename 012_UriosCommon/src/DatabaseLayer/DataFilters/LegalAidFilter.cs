/*
 * Narrows legal aids by case, by client and by decision, adding a condition only for a non-empty
 * id or a non-null decision. The constructor runs Reset, so a new filter adds nothing.
 */
using System;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects legal aids by case, client and decision; empty ids and a null decision leave a condition out.</summary>
    public class LegalAidFilter : IDataFilter
    {
        public LegalAidFilter()
        {
            Reset();
        }

        public Guid CaseId { get; set; }
        public Guid ClientId { get; set; }
        public LegalAidDecision Decision { get; set; }

        public void Reset()
        {
            CaseId = Guid.Empty;
            ClientId = Guid.Empty;
            Decision = null;
        }

        public string GetWhereString() => WhereText.Of(this);

        public void SetWhereClauses(IDbWhereClause command)
        {
            if (CaseId != Guid.Empty) command.Where.AddWhere("LegalAidCaseGUID", CaseId);
            if (ClientId != Guid.Empty) command.Where.AddWhere("LegalAidClientGUID", ClientId);
            // The column is compared with the value GetBaseValue returns, not with the Decision
            // object itself.
            if (Decision != null) command.Where.AddWhere("LegalAidDecision", Decision.GetBaseValue());
        }
    }
}
