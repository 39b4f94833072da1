/*
 * Holds the selection criteria shared by rows that belong to a case and writes them as conditions
 * for the subclass's table. Column names are built by putting the table name in front, so one
 * class serves every table whose columns follow that pattern. Criteria on the row become direct
 * conditions. Criteria on the case are gathered into one list and sent as a single sub-select on
 * Cases keyed by the row's CaseGUID, and a fee-policy kind adds a second sub-select that joins
 * FeePolicies. Subclasses override Reset and SetWhereClauses, call the base first, and may name
 * their own employee column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Norlania.DataAccess.DataCommands.WhereClause;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>
    /// Conditions shared by the filters of rows that belong to a case (activities, disbursements).
    /// Only the row's own columns are named directly; conditions on the case go through a
    /// sub-select, so the filter also fits the label reader, which joins the row with its tags only.
    /// Empty ids, DateUnknown, CasePhase.Any, (CaseType)(-1), Trivalent.Unknown and
    /// NoPartialYes.Undefined/All leave a condition out.
    /// </summary>
    public abstract class CaseItemFilter : IDataFilter
    {
        /// <summary>
        /// The prefix for every column name; for example, Column("Date") on Activities gives
        /// "ActivitiesDate".
        /// </summary>
        private readonly string _table;
        /// <summary>
        /// The label table, passed to WhereText.AddTag together with the row's GUID column.
        /// </summary>
        private readonly string _tagsTable;

        protected CaseItemFilter(string table, string tagsTable)
        {
            _table = table;
            _tagsTable = tagsTable;
            // The virtual Reset runs before a subclass constructor body does, so an override must
            // not rely on fields that such a body sets.
            Reset();
        }

        public IEnumerable<Guid> Ids { get; set; }
        public Guid CaseId { get; set; }
        public IEnumerable<Guid> CaseIds { get; set; }
        public Guid EmployeeId { get; set; }
        public IEnumerable<Guid> EmployeeIds { get; set; }
        public Guid CaseEmployeeId { get; set; }
        public Guid CompanyId { get; set; }
        public IEnumerable<Guid> CompanyIds { get; set; }
        public Guid CaseCategoryId { get; set; }
        public Guid FeePolicyId { get; set; }
        /// <summary>The kind of fee policy of the case; null for every kind.</summary>
        public FeePolicyType RateType { get; set; }
        public CasePhase CasePhase { get; set; }
        public CaseType CaseType { get; set; }
        /// <summary>With a case type: only cases whose pro deo flag has this value.</summary>
        public Trivalent ProDeoExactValue { get; set; }
        /// <summary>Accepted billing states; Partial alone means "not (fully) billed", the tabs' default.</summary>
        public NoPartialYes IsBilled { get; set; }
        public Trivalent IsCanceled { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public Guid TagId { get; set; }

        /// <summary>The row's employee column; null when the row has none and the case owner counts.</summary>
        protected virtual string EmployeeColumn => null;

        protected string Column(string field) => _table + field;

        public virtual void Reset()
        {
            Ids = null;
            CaseId = Guid.Empty;
            CaseIds = null;
            EmployeeId = Guid.Empty;
            EmployeeIds = null;
            CaseEmployeeId = Guid.Empty;
            CompanyId = Guid.Empty;
            CompanyIds = null;
            CaseCategoryId = Guid.Empty;
            FeePolicyId = Guid.Empty;
            RateType = null;
            CasePhase = CasePhase.Any;
            CaseType = (CaseType)(-1);
            ProDeoExactValue = Trivalent.Unknown;
            IsBilled = NoPartialYes.Undefined;
            // Unlike the other criteria, IsCanceled starts at False, so cancelled rows are left
            // out by default.
            IsCanceled = Trivalent.False;
            FromDate = NorlaniaTypeConverter.DateUnknown;
            ToDate = NorlaniaTypeConverter.DateUnknown;
            TagId = Guid.Empty;
        }

        public string GetWhereString() => WhereText.Of(this);

        public virtual void SetWhereClauses(IDbWhereClause command)
        {
            WhereConditions where = command.Where;
            // Collects the conditions that must hold on the case itself; they are sent together as
            // one sub-select near the end.
            var caseConditions = new List<Condition>();

            if (Ids != null) where.AddWhere(Column("GUID"), Ids.ToList());
            if (CaseId != Guid.Empty) where.AddWhere(Column("CaseGUID"), CaseId);
            if (CaseIds != null) where.AddWhere(Column("CaseGUID"), CaseIds.ToList());

            // Without its own employee column, a row is matched on the case's default lawyer, so
            // the employee conditions go into the case list instead of the row's where clause.
            string employeeColumn = EmployeeColumn ?? "CasesDefaultLawyerGUID";
            List<Condition> employeeConditions = EmployeeColumn == null ? caseConditions : null;
            // An empty EmployeeId adds nothing, because AddCondition returns early for Guid.Empty.
            AddCondition(where, employeeConditions, employeeColumn, EmployeeId);
            // The ids are copied with ToList before they are stored, so the condition holds them
            // as they were at this call.
            if (EmployeeIds != null) AddCondition(where, employeeConditions, employeeColumn, EmployeeIds.ToList());

            WhereText.AddPeriod(where, Column("Date"), FromDate, ToDate);

            // True keeps only cancelled rows and False only rows that are not cancelled; the
            // column is compared with a bool.
            if (IsCanceled != Trivalent.Unknown) where.AddWhere(Column("IsCanceled"), IsCanceled == Trivalent.True);
            AddBilledCondition(where);

            WhereText.AddTag(where, Column("GUID"), _tagsTable, TagId);

            if (CasePhase != CasePhase.Any) caseConditions.Add(new Condition { FieldName = "CasesPhase", Value = (int)CasePhase });
            if ((int)CaseType >= 0) caseConditions.Add(new Condition { FieldName = "CasesType", Value = (int)CaseType });
            if (ProDeoExactValue != Trivalent.Unknown) caseConditions.Add(new Condition { FieldName = "CasesIsProDeo", Value = (int)ProDeoExactValue });
            if (CaseEmployeeId != Guid.Empty) caseConditions.Add(new Condition { FieldName = "CasesDefaultLawyerGUID", Value = CaseEmployeeId });
            if (CompanyId != Guid.Empty) caseConditions.Add(new Condition { FieldName = "CasesCompanyGUID", Value = CompanyId });
            if (CompanyIds != null) caseConditions.Add(new Condition { FieldName = "CasesCompanyGUID", Value = CompanyIds.ToList() });
            if (CaseCategoryId != Guid.Empty) caseConditions.Add(new Condition { FieldName = "CasesCategaryGUID", Value = CaseCategoryId });
            if (FeePolicyId != Guid.Empty) caseConditions.Add(new Condition { FieldName = "CasesFeePolicyGUID", Value = FeePolicyId });
            // Added only when some case criterion was set. The row's CaseGUID must then be among
            // the cases that meet the collected conditions.
            if (caseConditions.Count > 0)
                where.AddWhereIn(Column("CaseGUID"), "Cases", "CasesGUID", caseConditions.ToArray());
            // The fee-policy kind needs Cases joined to FeePolicies, so it gets a sub-select of
            // its own next to the one above.
            if (RateType != null)
                where.AddWhereIn(Column("CaseGUID"), "Cases INNER JOIN FeePolicies ON CasesFeePolicyGUID=FeePoliciesGUID", "CasesGUID",
                    new Condition { FieldName = "FeePoliciesType", Value = RateType.IntegerValue });
        }

        private static void AddCondition(WhereConditions where, List<Condition> caseConditions, string column, object value)
        {
            // Only an empty single Guid is skipped; a list, even an empty one, is always added.
            if (value is Guid id && id == Guid.Empty) return;
            // A list that is not null means the column lives on Cases, so the condition goes into
            // the sub-select.
            if (caseConditions != null)
                caseConditions.Add(new Condition { FieldName = column, Value = value });
            else
                where.AddWhere(column, value);
        }

        private void AddBilledCondition(WhereConditions where)
        {
            // Partial alone is widened to PartialOrNo, so the tabs' default shows unbilled and
            // partly billed rows together.
            NoPartialYes billed = IsBilled == NoPartialYes.Partial ? NoPartialYes.PartialOrNo : IsBilled;
            // Undefined and All need no condition.
            if (billed == NoPartialYes.Undefined || billed == NoPartialYes.All) return;
            string column = Column("IsBilled");
            var ranges = new List<string>();
            // Each flag bit adds one range, and the ranges are joined with OR. With the bounds
            // 0.005 and 0.995, a value of 0.004 counts as not billed, 0.5 as partly billed and
            // 0.996 as billed, so PartialOrNo matches everything below 0.995.
            if ((billed & NoPartialYes.No) != 0) ranges.Add(column + "<0.005");
            if ((billed & NoPartialYes.Partial) != 0) ranges.Add(column + ">=0.005 AND " + column + "<0.995");
            if ((billed & NoPartialYes.Yes) != 0) ranges.Add(column + ">=0.995");
            where.AddWhereOr(ranges.ToArray());
        }
    }
}
