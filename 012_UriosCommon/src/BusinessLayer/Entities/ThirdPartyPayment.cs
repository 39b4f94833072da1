/*
 * Maps one row of the EscrowAccount table, with every column name built by the base class's Column
 * helper, and validates that a case and a non-zero amount are set. Because the sign of Amount
 * alone tells a receipt from a payment, zero has no meaning and is rejected.
 */
using System;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// A mutation of the escrow account (third-party money, table EscrowAccount) of a case: received
    /// (positive) or paid out (negative). InvoicePaymentId links a mutation that settles an invoice to
    /// that payment.
    /// </summary>
    public class ThirdPartyPayment : BusinessObject
    {
        public ThirdPartyPayment() { }

        public ThirdPartyPayment(Guid id) : base(id) { }

        protected override string Table => "EscrowAccount";

        protected override bool SoftDelete => true;

        public Guid CaseId { get; set; }
        /// <summary>
        /// A new mutation is dated today unless a date is set.
        /// </summary>
        public DateTime Date { get; set; } = DateTime.Today;
        public string Description { get; set; } = string.Empty;
        public decimal Amount { get; set; }
        public Guid InvoicePaymentId { get; set; }

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            CaseId = cmd.GetGuid(Column("CaseGUID"));
            Date = cmd.GetDateTime(Column("Date"));
            Description = cmd.GetString(Column("Description"));
            Amount = cmd.GetDecimal(Column("Amount"));
            InvoicePaymentId = cmd.GetGuid(Column("PaymentGUID"));
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            // Both ids go through DbValue.Of instead of being written directly, so how an empty
            // Guid is stored is left to that helper.
            cmd.AddValue(Column("CaseGUID"), DbValue.Of(CaseId));
            cmd.AddValue(Column("Date"), Date);
            cmd.AddValue(Column("Description"), Description);
            cmd.AddValue(Column("Amount"), Amount);
            cmd.AddValue(Column("PaymentGUID"), DbValue.Of(InvoicePaymentId));
            // Every insert or update built here writes IsDeleted as false.
            cmd.AddValue(Column("IsDeleted"), false);
        }

        public override DataValidation Validate()
        {
            var validation = base.Validate();
            // These are Error-level messages, not Fatal as in Tag.
            if (CaseId == Guid.Empty)
                validation.AddMessage("U heeft geen dossier geselecteerd.", DataValidationEnumeration.Error);
            // Only an exact zero is rejected: -50 and 0.01 both pass.
            if (Amount == 0)
                validation.AddMessage("U heeft geen bedrag ingevuld.", DataValidationEnumeration.Error);
            return validation;
        }
    }
}
