/*
 * Adds two activity-only conditions, the time-entry group and whether a memo is present, to the
 * case-item conditions that the base filter builds for the Activities table and its ActivityTags
 * label table.
 */
using System;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects activities (time entries); by default every activity that is not cancelled.</summary>
    public class ActivityFilter : CaseItemFilter
    {
        /// <summary>TijdschrijfgroepId value for "every group"; Guid.Empty selects activities without a group.</summary>
        public static readonly Guid AllTijdschrijfgroepenFilterId = new Guid("ffffffff-ffff-ffff-ffff-ffffffffffff");

        public ActivityFilter() : base("Activities", "ActivityTags") { }

        public Guid TijdschrijfgroepId { get; set; }
        public Trivalent HasMemo { get; set; }

        /// <summary>
        /// Activities have their own lawyer column, so the base filter applies the employee
        /// conditions to that column directly instead of to the case's default lawyer.
        /// </summary>
        protected override string EmployeeColumn => "ActivitiesLawyerGUID";

        public override void Reset()
        {
            base.Reset();
            // A fresh filter starts on the every-group marker and so adds no group condition.
            TijdschrijfgroepId = AllTijdschrijfgroepenFilterId;
            HasMemo = Trivalent.Unknown;
        }

        public override void SetWhereClauses(IDbWhereClause command)
        {
            base.SetWhereClauses(command);
            WhereConditions where = command.Where;
            // Guid.Empty asks for a NULL group column, the all-ones marker adds nothing, and any
            // other id must match exactly.
            if (TijdschrijfgroepId == Guid.Empty)
                where.AddWhere("ActivitiesTijdschrijfgroepGUID", null);
            else if (TijdschrijfgroepId != AllTijdschrijfgroepenFilterId)
                where.AddWhere("ActivitiesTijdschrijfgroepGUID", TijdschrijfgroepId);
            // Unknown adds no memo condition, and False accepts both NULL and an empty string.
            if (HasMemo == Trivalent.True)
                where.AddWhereIsNotNullOrEmpty("ActivitiesMemo");
            else if (HasMemo == Trivalent.False)
                where.AddWhereOr("ActivitiesMemo IS NULL", "ActivitiesMemo=''");
        }
    }
}
