/*
 * Office-cost percentage stored in the OfficeCosts table with soft delete. Its properties map to
 * prefixed columns; the start date is stored without its time part, and the fee-policy id is
 * passed through DbValue.Of. Validate requires a known start date and a fraction from 0 up to but
 * not including 1.
 */
using System;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// An office-cost percentage (a fraction, 0.06 for 6%) in force from StartDate (table OfficeCosts):
    /// the office's default without FeePolicyId, else that fee policy's own.
    /// </summary>
    public class OfficeCostsPercentage : BusinessObject
    {
        public OfficeCostsPercentage() { }

        public OfficeCostsPercentage(Guid id) : base(id) { }

        public Guid FeePolicyId { get; set; }
        /// <summary>
        /// Defaults to today, so a new percentage takes effect from its creation date unless
        /// changed.
        /// </summary>
        public DateTime StartDate { get; set; } = DateTime.Today;
        public decimal Percentage { get; set; }

        protected override string Table => "OfficeCosts";
        protected override bool SoftDelete => true;

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            FeePolicyId = cmd.GetGuid("OfficeCostsFeePolicyGUID");
            StartDate = cmd.GetDateTime("OfficeCostsStartDate");
            Percentage = cmd.GetDecimal("OfficeCostsPercentage");
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue("OfficeCostsFeePolicyGUID", DbValue.Of(FeePolicyId));
            cmd.AddValue("OfficeCostsStartDate", StartDate.Date);
            cmd.AddValue("OfficeCostsPercentage", Percentage);
        }

        public override DataValidation Validate()
        {
            var validation = base.Validate();
            if (NorlaniaTypeConverter.IsDateUnknown(StartDate))
                validation.AddMessage("U heeft geen ingangsdatum ingevuld.", DataValidationEnumeration.Error);
            // Example: 0.06 and 0 pass, while 1 (100%) and -0.01 fail with an error.
            if (Percentage < 0m || Percentage >= 1m)
                validation.AddMessage("Het percentage moet tussen 0% en 100% liggen.", DataValidationEnumeration.Error);
            return validation;
        }

        public static void Delete(Guid id)
        {
            // Builds an entity carrying only the id and calls its Delete, without reading the row
            // first.
            new OfficeCostsPercentage(id).Delete();
        }
    }
}
