using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Norlania.DataAccess.DataCommands.WhereClause;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>
    /// Selects relations. Only columns of Clients are named; conditions on their cases (case, phase,
    /// owner, company, role) hold for one and the same case link and go through a sub-select, as do
    /// labels, so the relation grid can apply the filter to each of its joined reads.
    /// </summary>
    public class ClientFilter : IDataFilter
    {
        public ClientFilter()
        {
            Reset();
        }

        public IEnumerable<Guid> ClientIds { get; set; }
        /// <summary>Relations that are a party of this case.</summary>
        public Guid CaseId { get; set; }
        /// <summary>Relations with a case in this phase; Any for all relations.</summary>
        public CasePhase CasePhase { get; set; }
        /// <summary>Relations with a case that is not archived.</summary>
        public bool CaseIsNotArchived { get; set; }
        /// <summary>Relations with a case owned by this employee.</summary>
        public Guid EmployeeId { get; set; }
        /// <summary>Relations with a case of this company.</summary>
        public Guid CompanyId { get; set; }
        /// <summary>Relations with this role in a case; -1 for any.</summary>
        public int RoleNumber { get; set; }
        /// <summary>Relations of this type; Default for all types.</summary>
        public ClientType TypeOrganization { get; set; }
        public Guid CategoryId { get; set; }
        /// <summary>Relations invoiced this way; null for all.</summary>
        public BillingMethod BillingMethod { get; set; }
        public Guid TagId { get; set; }
        /// <summary>Relations with an address outside the Netherlands.</summary>
        public bool NonDutch { get; set; }

        public void Reset()
        {
            ClientIds = null;
            CaseId = Guid.Empty;
            CasePhase = CasePhase.Any;
            CaseIsNotArchived = false;
            EmployeeId = Guid.Empty;
            CompanyId = Guid.Empty;
            RoleNumber = -1;
            TypeOrganization = ClientType.Default;
            CategoryId = Guid.Empty;
            BillingMethod = null;
            TagId = Guid.Empty;
            NonDutch = false;
        }

        public string GetWhereString() => WhereText.Of(this);

        public void SetWhereClauses(IDbWhereClause command)
        {
            WhereConditions where = command.Where;
            if (ClientIds != null) where.AddWhere("ClientsGUID", ClientIds.ToList());
            if (TypeOrganization != ClientType.Default) where.AddWhere("ClientsType", (int)TypeOrganization);
            if (CategoryId != Guid.Empty) where.AddWhere("ClientsCategaryGUID", CategoryId);
            if (NonDutch)
                where.AddWhere("ClientsCountry", new List<string> { string.Empty, "NL", "Nederland", "The Netherlands" }, DbFieldComparer.NotEqual);
            if (BillingMethod == BillingMethod.Email)
                where.AddWhere("ClientsSendPdfInvoice", true);
            else if (BillingMethod == BillingMethod.Econnect)
            {
                where.AddWhere("ClientsSendPdfInvoice", false);
                where.AddWhere("ClientsUseEconnect", true);
            }
            else if (BillingMethod == BillingMethod.Post)
            {
                where.AddWhere("ClientsSendPdfInvoice", false);
                where.AddWhere("ClientsUseEconnect", false);
            }

            var caseConditions = new List<Condition> { new Condition { FieldName = "CaseForClientIsDeleted", Value = false } };
            if (CaseId != Guid.Empty) caseConditions.Add(new Condition { FieldName = "CaseForClientCaseGUID", Value = CaseId });
            if (RoleNumber >= 0) caseConditions.Add(new Condition { FieldName = "CaseForClientRole", Value = RoleNumber });
            if (CasePhase != CasePhase.Any) caseConditions.Add(new Condition { FieldName = "CasesPhase", Value = (int)CasePhase });
            if (CaseIsNotArchived) caseConditions.Add(new Condition { FieldName = "CasesPhase", Value = (int)CasePhase.Archived, Comparer = DbFieldComparer.NotEqual });
            if (EmployeeId != Guid.Empty) caseConditions.Add(new Condition { FieldName = "CasesDefaultLawyerGUID", Value = EmployeeId });
            if (CompanyId != Guid.Empty) caseConditions.Add(new Condition { FieldName = "CasesCompanyGUID", Value = CompanyId });
            if (caseConditions.Count > 1)
            {
                caseConditions.Add(new Condition { FieldName = "CasesIsDeleted", Value = false });
                where.AddWhereIn("ClientsGUID", "CaseForClient INNER JOIN Cases ON CaseForClientCaseGUID=CasesGUID", "CaseForClientClientGUID", caseConditions.ToArray());
            }
            WhereText.AddTag(where, "ClientsGUID", "ClientTags", TagId);
        }
    }
}
