/*
 * Maps one row of InvoicedActivities to an object and back, and computes office costs and travel
 * costs from stored fractions. ReadFields and WriteFields list the same columns. ReadFields also
 * clears the cached Case and Employee so later lookups follow the freshly read ids. Amount is
 * stored; it is not derived here from Duration, HourFee and the factors.
 */
using System;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// An activity as billed on a final invoice (table InvoicedActivities): the hours at the hour fee
    /// and rate factor, for the client's share (ClientFactor), with the travel distance at the
    /// office's cost per km. A credit invoice's rows have negative amounts and point (CreditedId) at
    /// the row they credit.
    /// </summary>
    public class InvoicedActivity : BusinessObject, IActivity
    {
        /// <summary>
        /// Created on the first read of Case and kept. Only ReadFields clears it, so setting CaseId
        /// afterwards still returns the earlier Case, and the same holds for the Employee cache
        /// below.
        /// </summary>
        private Case _case;
        private Employee _employee;

        public InvoicedActivity() { }

        public InvoicedActivity(Guid id) : base(id) { }

        protected override string Table => "InvoicedActivities";

        protected override bool SoftDelete => true;

        public Guid InvoiceId { get; set; }
        public virtual Guid ActivityId { get; set; }
        public Guid CreditedId { get; set; }
        public virtual Guid CaseId { get; set; }
        public virtual Guid EmployeeId { get; set; }
        public virtual DateTime Date { get; set; }
        public virtual int DayOrder { get; set; }
        public virtual string Description { get; set; } = string.Empty;
        public virtual int Duration { get; set; }
        public virtual decimal HourFee { get; set; }
        public virtual decimal RateFactor { get; set; } = 1M;
        /// <summary>
        /// Exposes RateFactor under the name Factor. It has no setter of its own, so the factor is
        /// changed through RateFactor.
        /// </summary>
        public virtual decimal Factor => RateFactor;
        public virtual decimal ClientFactor { get; set; } = 1M;
        public virtual decimal Amount { get; set; }
        public virtual decimal VatPercentage { get; set; }
        public virtual decimal OfficeCostsPercentage { get; set; }
        public int Distance { get; set; }
        public virtual decimal TravelingCostPerKm { get; set; }
        public bool IsCredited { get; set; }

        /// <summary>
        /// Null when CaseId is empty; otherwise a Case is built from the id on the first call, and
        /// the same object is returned after that.
        /// </summary>
        public virtual Case Case => CaseId == Guid.Empty ? null : _case ?? (_case = new Case(CaseId));
        public virtual Employee Employee => EmployeeId == Guid.Empty ? null : _employee ?? (_employee = new Employee(EmployeeId));
        /// <summary>
        /// OfficeCostsPercentage is a fraction of Amount: 123.45 at 0.05 gives 6.1725, rounded to
        /// 6.17, away from zero at the midpoint. A credit row's negative Amount gives a negative
        /// result.
        /// </summary>
        public decimal OfficeCostsAmount => Math.Round(Amount * OfficeCostsPercentage, 2, MidpointRounding.AwayFromZero);
        /// <summary>The travel costs of the client's share, rounded to cents.</summary>
        public decimal TravelingCosts => Math.Round(Distance * TravelingCostPerKm * ClientFactor, 2, MidpointRounding.AwayFromZero);

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            InvoiceId = cmd.GetGuid(Column("InvoiceGUID"));
            ActivityId = cmd.GetGuid(Column("ActivityGUID"));
            CreditedId = cmd.GetGuid(Column("CreditedGUID"));
            CaseId = cmd.GetGuid(Column("CaseGUID"));
            EmployeeId = cmd.GetGuid(Column("EmployeeGUID"));
            Date = cmd.GetDateTime(Column("Date"));
            DayOrder = cmd.GetInteger(Column("DayOrder"));
            Description = cmd.GetString(Column("Description"));
            Duration = cmd.GetInteger(Column("Duration"));
            // The column is HourlyRate while the property is HourFee; renaming either side must
            // keep this pairing and the one in WriteFields in step.
            HourFee = cmd.GetDecimal(Column("HourlyRate"));
            RateFactor = cmd.GetDecimal(Column("RateFactor"));
            ClientFactor = cmd.GetDecimal(Column("ClientFactor"));
            Amount = cmd.GetDecimal(Column("Amount"));
            VatPercentage = cmd.GetDecimal(Column("VatPercentage"));
            OfficeCostsPercentage = cmd.GetDecimal(Column("OfficeCostsPercentage"));
            // Distance is whole km as used by TravelingCosts: 37 km at 0.23 per km with a
            // ClientFactor of 0.5 gives 4.255, rounded away from zero to 4.26.
            Distance = cmd.GetInteger(Column("Distance"));
            TravelingCostPerKm = cmd.GetDecimal(Column("TravelingCostPerKm"));
            IsCredited = cmd.GetBoolean(Column("IsCredited"));
            // Resets both caches because the row just read may carry a different CaseId or
            // EmployeeId than the cached objects were built from.
            _case = null;
            _employee = null;
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue(Column("InvoiceGUID"), InvoiceId);
            cmd.AddValue(Column("ActivityGUID"), DbValue.Of(ActivityId));
            cmd.AddValue(Column("CreditedGUID"), DbValue.Of(CreditedId));
            cmd.AddValue(Column("CaseGUID"), DbValue.Of(CaseId));
            cmd.AddValue(Column("EmployeeGUID"), DbValue.Of(EmployeeId));
            cmd.AddValue(Column("Date"), Date);
            cmd.AddValue(Column("DayOrder"), DayOrder);
            cmd.AddValue(Column("Description"), Description);
            cmd.AddValue(Column("Duration"), Duration);
            cmd.AddValue(Column("HourlyRate"), HourFee);
            cmd.AddValue(Column("RateFactor"), RateFactor);
            cmd.AddValue(Column("ClientFactor"), ClientFactor);
            cmd.AddValue(Column("Amount"), Amount);
            cmd.AddValue(Column("VatPercentage"), VatPercentage);
            cmd.AddValue(Column("OfficeCostsPercentage"), OfficeCostsPercentage);
            cmd.AddValue(Column("Distance"), Distance);
            cmd.AddValue(Column("TravelingCostPerKm"), TravelingCostPerKm);
            cmd.AddValue(Column("IsCredited"), IsCredited);
            // Every insert or update writes IsDeleted as false.
            cmd.AddValue(Column("IsDeleted"), false);
        }
    }
}
