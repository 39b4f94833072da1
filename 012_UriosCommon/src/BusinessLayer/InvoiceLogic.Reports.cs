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

        /// <summary>
        /// The fee of the case's time written from startDate through endDate at its fee policy's
        /// hour fees (excluding VAT and office costs); cancelled and deleted activities don't count.
        /// </summary>
        public static decimal CalculateNetSalaryForCase(DateTime startDate, DateTime endDate, Guid caseId)
        {
            decimal total = 0m;
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Activities";
                cmd.AddField("ActivitiesLawyerGUID");
                cmd.AddField("ActivitiesDate");
                cmd.AddField("ActivitiesDuration");
                cmd.AddField("ActivitiesRateFactor");
                cmd.AddField("CasesFeePolicyGUID");
                cmd.AddInnerJoin("Cases", "ActivitiesCaseGUID", "CasesGUID", false);
                cmd.Where.AddWhere("ActivitiesCaseGUID", caseId);
                cmd.Where.AddWhere("ActivitiesIsDeleted", false);
                cmd.Where.AddWhere("ActivitiesIsCanceled", false);
                cmd.Where.AddWhere("ActivitiesDate", startDate.Date, DbFieldComparer.GreaterThanOrEqual);
                cmd.Where.AddWhere("ActivitiesDate", endDate.Date.AddDays(1), DbFieldComparer.LessThan);
                cmd.Execute();
                while (cmd.Read())
                    total += FeePolicyCache.Instance.CalculateBillableAmount(cmd.GetGuid("CasesFeePolicyGUID"), cmd.GetGuid("ActivitiesLawyerGUID"),
                        cmd.GetDateTime("ActivitiesDate"), cmd.GetInteger("ActivitiesDuration"), cmd.GetDecimal("ActivitiesRateFactor"));
            }
            return Math.Round(total, 2, MidpointRounding.AwayFromZero);
        }
    }
}
