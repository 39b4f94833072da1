using System;
using System.Collections.Concurrent;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer.Entities;

namespace UriosCommon.BusinessLayer
{
    /// <summary>Fee policies read once per id, for computing amounts of many activities.</summary>
    public class FeePolicyCache
    {
        private readonly ConcurrentDictionary<Guid, FeePolicy> _policies = new ConcurrentDictionary<Guid, FeePolicy>();

        public static FeePolicyCache Instance { get; } = new FeePolicyCache();

        private FeePolicyCache() { }

        public void Clear() => _policies.Clear();

        /// <summary>The policy, or null for an empty or unknown id.</summary>
        public FeePolicy GetFeePolicyById(Guid feePolicyId)
        {
            if (feePolicyId == Guid.Empty) return null;
            return _policies.GetOrAdd(feePolicyId, id =>
            {
                var policy = new FeePolicy();
                try { policy.Open(id); } catch (Norlania.DataAccess.DataNotFoundException) { return null; }
                return policy;
            });
        }

        public FeePolicy GetFeePolicyByCaseId(Guid caseId)
        {
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Cases";
                cmd.AddField("CasesFeePolicyGUID");
                cmd.Where.AddWhere("CasesGUID", caseId);
                cmd.Execute();
                return cmd.Read() ? GetFeePolicyById(cmd.GetGuid("CasesFeePolicyGUID")) : null;
            }
        }

        /// <summary>The hour fee of the employee on the date under the policy; 0 without policy.</summary>
        public decimal GetHourRate(Guid feePolicyId, Guid employeeId, DateTime date)
        {
            return GetFeePolicyById(feePolicyId)?.GetHourFee(employeeId, date) ?? 0M;
        }

        /// <summary>
        /// Hours (duration in minutes) times hour fee times rate factor, rounded to cents when asked;
        /// zero for policies that do not bill hours (fixed price, subscriptions).
        /// </summary>
        public decimal CalculateBillableAmount(Guid feePolicyId, Guid employeeId, DateTime date, int duration, decimal rateFactor, bool roundToCents = false)
        {
            FeePolicy policy = GetFeePolicyById(feePolicyId);
            if (policy == null || !policy.BillsHours) return 0M;
            decimal amount = policy.GetHourFee(employeeId, date) * duration / 60M * rateFactor;
            return roundToCents ? Math.Round(amount, 2, MidpointRounding.AwayFromZero) : amount;
        }
    }
}
