/*
 * Holds a disbursement of a case with its amount excluding VAT and its VAT rate, on top of the
 * fields shared with activities, and derives the amount including VAT.
 */
using System;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// A disbursement (verschot, table Disbursements): an amount excluding VAT paid for a case,
    /// with its VAT rate as a fraction (0.21).
    /// </summary>
    public class Disbursement : ActivityOrDisbursement<DisbursementClient>, IDisbursement
    {
        public Disbursement() { }

        public Disbursement(Guid id) : base(id) { }

        protected override string Table => "Disbursements";
        protected override string Noun => "verschot";
        protected override TagLinks Tags => TagLinksOfDisbursements;

        /// <summary>
        /// Shared by all disbursements and handed to the base class through Tags.
        /// </summary>
        private static readonly TagLinks TagLinksOfDisbursements = new TagLinks("DisbursementTags", "Disbursement");

        public decimal Amount { get; set; }
        /// <summary>
        /// A fraction: 0.21 means 21 percent. TotalAmount rounds to cents with halves away from
        /// zero: 10.05 at 0.21 gives 12.1605, so 12.16, and 0.50 gives 0.605, so 0.61.
        /// </summary>
        public decimal VatPercentage { get; set; }

        /// <summary>The amount including VAT.</summary>
        public decimal TotalAmount => Math.Round(Amount * (1 + VatPercentage), 2, MidpointRounding.AwayFromZero);

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            base.ReadFields(cmd);
            Amount = cmd.GetDecimal("DisbursementsAmount");
            VatPercentage = cmd.GetDecimal("DisbursementsVatPercentage");
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            base.WriteFields(cmd);
            cmd.AddValue("DisbursementsAmount", Amount);
            cmd.AddValue("DisbursementsVatPercentage", VatPercentage);
        }

        public override DataValidation Validate()
        {
            var validation = base.Validate();
            if (string.IsNullOrWhiteSpace(Description))
                validation.AddMessage("U heeft geen omschrijving ingegeven.", DataValidationEnumeration.Error);
            // A zero amount is only a warning; the rate must lie from 0 up to but not including 1,
            // so 21 entered as a whole number is an error.
            if (Amount == 0)
                validation.AddMessage("U heeft geen bedrag ingegeven.", DataValidationEnumeration.Warning);
            if (VatPercentage < 0 || VatPercentage >= 1)
                validation.AddMessage("Het btw-percentage is ongeldig.", DataValidationEnumeration.Error);
            return validation;
        }

        public static void Delete(Guid id) => new Disbursement(id).Delete();
    }
}
