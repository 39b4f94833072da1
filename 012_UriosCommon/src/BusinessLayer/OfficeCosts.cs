using System;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer
{
    /// <summary>
    /// Office-cost percentages (table OfficeCosts, fractions) by start date: a fee policy with its own
    /// office costs (FeePoliciesOfficeCosts) uses its rows, any other case the default rows (no fee policy).
    /// </summary>
    public class OfficeCosts
    {
        public static OfficeCosts Instance { get; } = new OfficeCosts();

        private OfficeCosts() { }

        /// <summary>True when a default percentage above zero exists.</summary>
        public bool OfficeCostsEnabled
        {
            get
            {
                using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
                {
                    cmd.TableName = "OfficeCosts";
                    cmd.AddCount("OfficeCostsGUID");
                    cmd.Where.AddWhere("OfficeCostsIsDeleted", false);
                    cmd.Where.AddWhere(GuidValue.IsEmpty("OfficeCostsFeePolicyGUID"));
                    cmd.Where.AddWhere("OfficeCostsPercentage", 0M, DbFieldComparer.GreaterThan);
                    cmd.Execute();
                    return cmd.ReadScalarAsInteger() > 0;
                }
            }
        }

        /// <summary>The percentage in force on the date, for the fee policy (Guid.Empty: the default); 0 when none applies.</summary>
        public decimal GetPercentage(DateTime date, Guid feePolicyId)
        {
            bool own = false;
            if (feePolicyId != Guid.Empty)
            {
                using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
                {
                    cmd.TableName = "FeePolicies";
                    cmd.AddField("FeePoliciesOfficeCosts");
                    cmd.Where.AddWhere("FeePoliciesGUID", feePolicyId);
                    cmd.Execute();
                    own = cmd.Read() && cmd.GetBoolean("FeePoliciesOfficeCosts");
                }
            }
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "OfficeCosts";
                cmd.AddField("OfficeCostsPercentage");
                cmd.Where.AddWhere("OfficeCostsIsDeleted", false);
                if (own)
                    cmd.Where.AddWhere("OfficeCostsFeePolicyGUID", feePolicyId);
                else
                    cmd.Where.AddWhere(GuidValue.IsEmpty("OfficeCostsFeePolicyGUID"));
                cmd.Where.AddWhere("OfficeCostsStartDate", date.Date, DbFieldComparer.LessThanOrEqual);
                cmd.AddOrderByField("OfficeCostsStartDate", false);
                cmd.Top = 1;
                cmd.Execute();
                return cmd.Read() ? cmd.GetDecimal("OfficeCostsPercentage") : 0M;
            }
        }
    }
}
