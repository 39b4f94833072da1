/*
 * Turns the chosen case criteria into conditions on the Cases table. A single id and a list of ids
 * map to the same column, so setting both CaseId and CaseIds adds two conditions on CasesGUID.
 * Criteria on clients, labels and subscriptions are answered by sub-selects on CaseForClient, the
 * tag table and FeePolicies, so every column named in the outer query stays in Cases. The
 * constructor calls Reset, so a new filter adds no condition until a property is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Norlania.DataAccess.DataCommands.WhereClause;
using Norlania.Library.DataTypes;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>
    /// Selects cases. Only columns of Cases are named (conditions on parties, labels and fee policies
    /// go through sub-selects), so the case grid can apply the filter to each of its joined reads.
    /// Empty ids, CasePhase.Any, (CaseType)(-1) and Trivalent.Unknown leave a condition out.
    /// </summary>
    public class CaseFilter : IDataFilter
    {
        public CaseFilter()
        {
            Reset();
        }

        public Guid CaseId { get; set; }
        /// <summary>
        /// Null means no condition. Any list that is not null, even an empty one, is passed on as
        /// the accepted ids.
        /// </summary>
        public IEnumerable<Guid> CaseIds { get; set; }
        public CasePhase CasePhase { get; set; }
        public CaseType CaseType { get; set; }
        /// <summary>With a case type: only cases whose pro deo flag has this value.</summary>
        public Trivalent ProDeoExactValue { get; set; }
        public Guid ClientId { get; set; }
        public IEnumerable<Guid> ClientIds { get; set; }
        public Guid EmployeeId { get; set; }
        public IEnumerable<Guid> EmployeeIds { get; set; }
        public Guid CompanyId { get; set; }
        public IEnumerable<Guid> CompanyIds { get; set; }
        public Guid CategoryId { get; set; }
        public IEnumerable<Guid> CategoryIds { get; set; }
        public Guid FeePolicyId { get; set; }
        public Guid TagId { get; set; }
        public bool NotArchived { get; set; }
        /// <summary>Leaves out archived cases and cases on hold (closed).</summary>
        public bool NotArchivedOrClosed { get; set; }
        public bool NoInternal { get; set; }
        public Trivalent HasDocumentsFolder { get; set; } = Trivalent.Unknown;
        /// <summary>Only cases whose fee policy is a subscription.</summary>
        public bool SubscriptionsOnly { get; set; }

        public void Reset()
        {
            CaseId = Guid.Empty;
            CaseIds = null;
            CasePhase = CasePhase.Any;
            // -1 lies outside the case types and stands for any type; SetWhereClauses only adds a
            // condition for values of zero or more.
            CaseType = (CaseType)(-1);
            ProDeoExactValue = Trivalent.Unknown;
            ClientId = Guid.Empty;
            ClientIds = null;
            EmployeeId = Guid.Empty;
            EmployeeIds = null;
            CompanyId = Guid.Empty;
            CompanyIds = null;
            CategoryId = Guid.Empty;
            CategoryIds = null;
            FeePolicyId = Guid.Empty;
            TagId = Guid.Empty;
            NotArchived = false;
            NotArchivedOrClosed = false;
            NoInternal = false;
            HasDocumentsFolder = Trivalent.Unknown;
            SubscriptionsOnly = false;
        }

        public string GetWhereString() => WhereText.Of(this);

        public void SetWhereClauses(IDbWhereClause command)
        {
            WhereConditions where = command.Where;
            if (CaseId != Guid.Empty) where.AddWhere("CasesGUID", CaseId);
            // ToList takes a snapshot of the ids, so a lazy sequence is enumerated once, here.
            if (CaseIds != null) where.AddWhere("CasesGUID", CaseIds.ToList());
            if (CasePhase != CasePhase.Any) where.AddWhere("CasesPhase", (int)CasePhase);
            if ((int)CaseType >= 0) where.AddWhere("CasesType", (int)CaseType);
            // The Trivalent is stored as its integer value, so the column is compared with that
            // number, not with a boolean.
            if (ProDeoExactValue != Trivalent.Unknown) where.AddWhere("CasesIsProDeo", (int)ProDeoExactValue);
            if (EmployeeId != Guid.Empty) where.AddWhere("CasesDefaultLawyerGUID", EmployeeId);
            if (EmployeeIds != null) where.AddWhere("CasesDefaultLawyerGUID", EmployeeIds.ToList());
            if (CompanyId != Guid.Empty) where.AddWhere("CasesCompanyGUID", CompanyId);
            if (CompanyIds != null) where.AddWhere("CasesCompanyGUID", CompanyIds.ToList());
            if (CategoryId != Guid.Empty) where.AddWhere("CasesCategaryGUID", CategoryId);
            if (CategoryIds != null) where.AddWhere("CasesCategaryGUID", CategoryIds.ToList());
            if (FeePolicyId != Guid.Empty) where.AddWhere("CasesFeePolicyGUID", FeePolicyId);
            // NotArchived and NotArchivedOrClosed may both be set, and each adds its own condition
            // on CasesPhase.
            if (NotArchived) where.AddWhere("CasesPhase", (int)CasePhase.Archived, DbFieldComparer.NotEqual);
            if (NotArchivedOrClosed) where.AddWhere("CasesPhase", new List<int> { (int)CasePhase.OnHold, (int)CasePhase.Archived }, DbFieldComparer.NotEqual);
            if (NoInternal) where.AddWhere("CasesType", (int)CaseType.Internal, DbFieldComparer.NotEqual);
            // True requires a path that is not empty. False accepts NULL or an empty string,
            // written as one clause in parentheses so the OR stays grouped apart from the other
            // conditions.
            if (HasDocumentsFolder == Trivalent.True) where.AddWhereIsNotNullOrEmpty("CasesDocumentsFolder");
            else if (HasDocumentsFolder == Trivalent.False) where.AddWhere("(CasesDocumentsFolder IS NULL OR CasesDocumentsFolder='')");
            // When both are set, ClientId is used and ClientIds is ignored. The sub-select keeps
            // cases that have a CaseForClient link to one of these relations that is not marked
            // deleted.
            if (ClientId != Guid.Empty || ClientIds != null)
            {
                // The cast to object lets the single Guid and the list share one variable for the
                // Condition value.
                object clients = ClientId != Guid.Empty ? (object)ClientId : ClientIds.ToList();
                where.AddWhereIn("CasesGUID", "CaseForClient", "CaseForClientCaseGUID",
                    new Condition { FieldName = "CaseForClientClientGUID", Value = clients },
                    new Condition { FieldName = "CaseForClientIsDeleted", Value = false });
            }
            // Called for every filter, even when TagId is empty; AddTag receives the case key
            // column and the CaseTags table.
            WhereText.AddTag(where, "CasesGUID", "CaseTags", TagId);
            // Keeps cases whose fee policy type is one of the integer values in
            // FeePolicyType.Subscriptions.
            if (SubscriptionsOnly)
                where.AddWhereIn("CasesFeePolicyGUID", "FeePolicies", "FeePoliciesGUID",
                    new Condition { FieldName = "FeePoliciesType", Value = FeePolicyType.Subscriptions.Select(type => type.IntegerValue).ToList() });
        }
    }
}
