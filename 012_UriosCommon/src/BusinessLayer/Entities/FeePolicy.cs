using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// A fee policy (table FeePolicies): an hour fee (DefaultAmount, or the HourRates by employee and
    /// start date), a fixed price or a subscription amount, with an optional reduction rate and office costs of its own.
    /// </summary>
    public class FeePolicy : BusinessObject, IComparable<FeePolicy>, IComparable
    {
        private List<HourRate> _hourRates;

        public FeePolicy() { }

        public FeePolicy(Guid id) : base(id) { }

        protected override string Table => "FeePolicies";

        protected override bool SoftDelete => true;

        public string Name { get; set; } = string.Empty;
        public FeePolicyType Type { get; set; } = FeePolicyType.OneHourFee;
        /// <summary>The hour fee, fixed price or subscription amount, by Type.</summary>
        public decimal DefaultAmount { get; set; }
        /// <summary>The price of a fixed-price or subscription policy (its DefaultAmount).</summary>
        public decimal FixedPrice => DefaultAmount;
        /// <summary>Whether the policy has office-cost percentages of its own.</summary>
        public bool OfficeCosts { get; set; }
        /// <summary>Fraction of the period's hour fees given as reduction on hour-fee invoices.</summary>
        public decimal ReductionRate { get; set; }
        public int BundleMinutes { get; set; }
        /// <summary>Whether the policy was deleted (cases may still name it).</summary>
        public bool Deleted { get; private set; }

        /// <summary>Whether activities are billed at their hours (not for fixed prices and subscriptions).</summary>
        public bool BillsHours => Type == FeePolicyType.OneHourFee || Type == FeePolicyType.CompletePolicy;

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            Name = cmd.GetString(Column("Name"));
            Type = FeePolicyType.GetByDbValue(cmd.GetInteger(Column("Type")));
            DefaultAmount = cmd.GetDecimal(Column("DefaultAmount"));
            OfficeCosts = cmd.GetBoolean(Column("OfficeCosts"));
            ReductionRate = cmd.GetDecimal(Column("ReductionRate"));
            BundleMinutes = cmd.GetInteger(Column("BundleMinutes"));
            Deleted = cmd.GetBoolean(Column("IsDeleted"));
            _hourRates = null;
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue(Column("Name"), Name);
            cmd.AddValue(Column("Type"), Type.IntegerValue);
            cmd.AddValue(Column("DefaultAmount"), DefaultAmount);
            cmd.AddValue(Column("OfficeCosts"), OfficeCosts);
            cmd.AddValue(Column("ReductionRate"), ReductionRate);
            cmd.AddValue(Column("BundleMinutes"), BundleMinutes);
            cmd.AddValue(Column("IsDeleted"), false);
        }

        public static void Delete(Guid id) => new FeePolicy(id).Delete();

        public IList<HourRate> GetAllHourRates()
        {
            if (_hourRates == null)
                _hourRates = EntityRows.Read<HourRate>("HourRates", cmd =>
                {
                    cmd.Where.AddWhere("HourRatesFeePolicyGUID", Id);
                    cmd.Where.AddWhere("HourRatesIsDeleted", false);
                    cmd.AddOrderByField("HourRatesStartDate");
                });
            return _hourRates;
        }

        /// <summary>Makes the next GetAllHourRates read the rates again.</summary>
        public void InvalidateHourRates() => _hourRates = null;

        /// <summary>
        /// The rate in force on the date: the employee's own rate when the policy has rates per
        /// employee (CompletePolicy), else the general rate; null when no rate has started.
        /// </summary>
        public HourRate GetHourRate(Guid employeeId, DateTime date)
        {
            var started = GetAllHourRates().Where(rate => rate.StartDate <= date.Date).OrderByDescending(rate => rate.StartDate).ToList();
            HourRate own = employeeId == Guid.Empty || Type != FeePolicyType.CompletePolicy ? null : started.FirstOrDefault(rate => rate.EmployeeId == employeeId);
            return own ?? started.FirstOrDefault(rate => rate.EmployeeId == Guid.Empty);
        }

        /// <summary>The rate for today, or a rate of the DefaultAmount when none is stored.</summary>
        public HourRate GetCurrentHourRate(Guid employeeId)
        {
            return GetHourRate(employeeId, DateTime.Today) ?? new HourRate { FeePolicyId = Id, EmployeeId = employeeId, HourFee = DefaultAmount };
        }

        /// <summary>The hour fee on the date: a stored rate, else DefaultAmount.</summary>
        public decimal GetHourFee(Guid employeeId, DateTime date)
        {
            return GetHourRate(employeeId, date)?.HourFee ?? DefaultAmount;
        }

        /// <summary>The office-cost percentage of cases with this policy on the date.</summary>
        public decimal GetOfficeCosts(DateTime date) => BusinessLayer.OfficeCosts.Instance.GetPercentage(date, Id);

        public int CompareTo(FeePolicy other) => other == null ? 1 : string.Compare(Name, other.Name, StringComparison.CurrentCultureIgnoreCase);

        public int CompareTo(object obj) => CompareTo(obj as FeePolicy);

        public override string ToString() => Name;
    }
}
