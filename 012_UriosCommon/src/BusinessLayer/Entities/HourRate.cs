/*
 * Holds one hour fee of a fee policy that applies from a start date, and maps it to and from the
 * HourRates table through the base class's ReadFields and WriteFields hooks. Rows are
 * soft-deleted.
 */
using System;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>An hour fee of a fee policy from a start date, for one employee or (no employee) for everyone.</summary>
    public class HourRate : BusinessObject
    {
        public HourRate() { }

        public HourRate(Guid id) : base(id) { }

        protected override string Table => "HourRates";

        protected override bool SoftDelete => true;

        public Guid FeePolicyId { get; set; }
        public Guid EmployeeId { get; set; }
        public DateTime StartDate { get; set; } = DateTime.Today;
        public decimal HourFee { get; set; }

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            FeePolicyId = cmd.GetGuid(Column("FeePolicyGUID"));
            EmployeeId = cmd.GetGuid(Column("EmployeeGUID"));
            // Only the date part is kept on read, and WriteFields stores StartDate.Date too, so
            // start dates always compare as whole days.
            StartDate = cmd.GetDateTime(Column("StartDate")).Date;
            HourFee = cmd.GetDecimal(Column("HourFee"));
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue(Column("FeePolicyGUID"), FeePolicyId);
            // An empty EmployeeId is how a fee for everyone is stored.
            cmd.AddValue(Column("EmployeeGUID"), DbValue.Of(EmployeeId));
            cmd.AddValue(Column("StartDate"), StartDate.Date);
            cmd.AddValue(Column("HourFee"), HourFee);
            cmd.AddValue(Column("IsDeleted"), false);
        }
    }
}
