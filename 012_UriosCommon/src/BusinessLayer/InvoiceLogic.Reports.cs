using System;
using System.Collections.Generic;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer
{
    public static partial class InvoiceLogic
    {
        /// <summary>
        /// The invoices of the cases the employee owns: invoices made for one of those cases and
        /// invoices that bill activities of them.
        /// </summary>
        public static ICollection<Guid> GetOwnerInvoicesIds(Guid caseOwnerId)
        {
            var ids = new HashSet<Guid>();
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Invoices";
                cmd.AddField("InvoicesGUID");
                cmd.AddInnerJoin("Cases", "InvoicesCaseGUID", "CasesGUID", false);
                cmd.Where.AddWhere("CasesDefaultLawyerGUID", caseOwnerId);
                cmd.Execute();
                while (cmd.Read())
                    ids.Add(cmd.GetGuid("InvoicesGUID"));
            }
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "InvoicedActivities";
                cmd.AddField("InvoicedActivitiesInvoiceGUID");
                cmd.AddInnerJoin("Cases", "InvoicedActivitiesCaseGUID", "CasesGUID", false);
                cmd.Where.AddWhere("CasesDefaultLawyerGUID", caseOwnerId);
                cmd.Where.AddWhere("InvoicedActivitiesIsDeleted", false);
                cmd.Execute();
                while (cmd.Read())
                    ids.Add(cmd.GetGuid("InvoicedActivitiesInvoiceGUID"));
            }
            return ids;
        }

        /// <summary>The hour fees of the case's activities from startDate through endDate, billed or not (an hour alarm's salary).</summary>
        public static decimal CalculateNetSalaryForCase(DateTime startDate, DateTime endDate, Guid caseId)
        {
            return CalculateNetSalary(startDate, endDate, Guid.Empty, Guid.Empty, Guid.Empty, caseId, true);
        }
    }
}
