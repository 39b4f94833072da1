/*
 * Holds one claim collected in an incasso case and maps it to the IncassoClaims table, with soft
 * deletion. Validate adds its own checks on top of the base validation before a claim is accepted,
 * and ToString gives the display text built from the invoice number and description.
 */
using System;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// A claim collected in an incasso case (table IncassoClaims): an invoice of the client to its
    /// debtor, with its date, number, amount and whether it is paid (Unknown: open, No: partly, Yes: fully).
    /// </summary>
    public class IncassoClaim : BusinessObject
    {
        /// <summary>
        /// Assigns a fresh id at construction, so a new claim has a usable Id before its first
        /// save.
        /// </summary>
        public IncassoClaim()
        {
            Id = Guid.NewGuid();
        }

        public IncassoClaim(Guid id) : base(id) { }

        public Guid CaseId { get; set; }
        public Guid ClientId { get; set; }
        public DateTime Date { get; set; } = DateTime.Today;
        public string InvoiceNumber { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public decimal Amount { get; set; }
        /// <summary>
        /// Starts as Unknown, which the summary defines as an open claim.
        /// </summary>
        public Trivalent IsPaid { get; set; } = Trivalent.Unknown;

        protected override string Table => "IncassoClaims";
        protected override bool SoftDelete => true;

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            CaseId = cmd.GetGuid("IncassoClaimsCaseGUID");
            ClientId = cmd.GetGuid("IncassoClaimsClientGUID");
            Date = cmd.GetDateTime("IncassoClaimsDate");
            InvoiceNumber = cmd.GetString("IncassoClaimsInvoiceNumber");
            Description = cmd.GetString("IncassoClaimsDescription");
            Amount = cmd.GetDecimal("IncassoClaimsAmount");
            IsPaid = cmd.GetTrivalent("IncassoClaimsIsPaid");
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            // The ids and the date go through DbValue.Of, while the amount and the paid state are
            // written as they are.
            cmd.AddValue("IncassoClaimsCaseGUID", DbValue.Of(CaseId));
            cmd.AddValue("IncassoClaimsClientGUID", DbValue.Of(ClientId));
            cmd.AddValue("IncassoClaimsDate", DbValue.Of(Date));
            cmd.AddValue("IncassoClaimsInvoiceNumber", DbValue.Text(InvoiceNumber));
            cmd.AddValue("IncassoClaimsDescription", DbValue.Text(Description));
            cmd.AddValue("IncassoClaimsAmount", Amount);
            cmd.AddValue("IncassoClaimsIsPaid", IsPaid);
        }

        /// <summary>
        /// Every check runs, so one call can return several messages. An amount of zero fails just
        /// like a negative one, because the check is Amount &lt;= 0.
        /// </summary>
        public override DataValidation Validate()
        {
            DataValidation validation = base.Validate();
            if (CaseId == Guid.Empty)
                validation.AddMessage("De vordering is niet aan een dossier gekoppeld.");
            if (ClientId == Guid.Empty)
                validation.AddMessage("U heeft geen relatie gekozen.");
            if (Amount <= 0)
                validation.AddMessage("Het bedrag van de vordering moet groter zijn dan nul.");
            return validation;
        }

        /// <summary>
        /// The display text puts the invoice number first and the description after it.
        /// </summary>
        public override string ToString() => StringTools.JoinSkipEmpty(" ", InvoiceNumber, Description);
    }
}
