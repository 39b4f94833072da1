/*
 * Builds conditions on the EscrowAccount table from a set of mutation ids and a case id. Either,
 * both or neither may be set; an unset value adds nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects escrow account mutations (table EscrowAccount) by id or case.</summary>
    public class ThirdPartyPaymentFilter : IDataFilter
    {
        public ThirdPartyPaymentFilter()
        {
            Reset();
        }

        public IEnumerable<Guid> ThirdPartyPaymentIds { get; set; }
        public Guid CaseId { get; set; }

        public void Reset()
        {
            ThirdPartyPaymentIds = null;
            CaseId = Guid.Empty;
        }

        public string GetWhereString() => WhereText.Of(this);

        public void SetWhereClauses(IDbWhereClause command)
        {
            // Null skips the condition, while an empty list is still passed on. The sequence is
            // enumerated again on each call that sets clauses, including GetWhereString.
            if (ThirdPartyPaymentIds != null) command.Where.AddWhere("EscrowAccountGUID", ThirdPartyPaymentIds.ToList());
            if (CaseId != Guid.Empty) command.Where.AddWhere("EscrowAccountCaseGUID", CaseId);
        }
    }
}
