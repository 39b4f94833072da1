/*
 * Builds the conditions for reading CaseForClient rows. Each id that is set adds an equality on
 * its own column, and so does a role number of zero or more.
 */
using System;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects links of relations to cases (CaseForClient); empty ids leave a condition out.</summary>
    public class CaseClientRelationshipFilter : IDataFilter
    {
        public Guid CaseId { get; set; }
        public Guid ClientId { get; set; }
        public Guid ContactPersonId { get; set; }
        /// <summary>A role number, or -1 for every role.</summary>
        public int RoleNumber { get; set; } = -1;

        /// <summary>
        /// Restores the state that adds no condition: empty ids and role -1.
        /// </summary>
        public void Reset()
        {
            CaseId = Guid.Empty;
            ClientId = Guid.Empty;
            ContactPersonId = Guid.Empty;
            RoleNumber = -1;
        }

        /// <summary>
        /// Gives the same conditions as text by passing this filter to WhereText.Of.
        /// </summary>
        public string GetWhereString() => WhereText.Of(this);

        public void SetWhereClauses(IDbWhereClause command)
        {
            if (CaseId != Guid.Empty) command.Where.AddWhere("CaseForClientCaseGUID", CaseId);
            if (ClientId != Guid.Empty) command.Where.AddWhere("CaseForClientClientGUID", ClientId);
            if (ContactPersonId != Guid.Empty) command.Where.AddWhere("CaseForClientContactPersonGUID", ContactPersonId);
            // Role 0 is a real role and is filtered on; only a negative number means every role.
            if (RoleNumber >= 0) command.Where.AddWhere("CaseForClientRole", RoleNumber);
        }
    }
}
