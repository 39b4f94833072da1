/*
 * Maps one row of InvoicedDisbursements to an object and back, keeping both the disbursement's own
 * Amount and the billed AmountInvoiced. Code that sees the row as an IDisbursement gets
 * AmountInvoiced as its Amount, while code using the class directly gets the full Amount, so a sum
 * must pick one on purpose. ReadFields also clears the cached Case so that it follows the freshly
 * read CaseId.
 */
using System;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// A disbursement as billed on a final invoice (table InvoicedDisbursements); Amount is the
    /// billed part (the client's share) excluding VAT. IDisbursement.Amount is the billed part.
    /// </summary>
    public class InvoicedDisbursement : BusinessObject, IDisbursement
    {
        private Case _case;

        public InvoicedDisbursement() { }

        public InvoicedDisbursement(Guid id) : base(id) { }

        protected override string Table => "InvoicedDisbursements";

        protected override bool SoftDelete => true;

        public Guid InvoiceId { get; set; }
        public virtual Guid DisbursementId { get; set; }
        public Guid CreditedId { get; set; }
        public virtual Guid CaseId { get; set; }
        public virtual DateTime Date { get; set; }
        public virtual string Description { get; set; } = string.Empty;
        /// <summary>The amount of the disbursement itself, excluding VAT.</summary>
        public virtual decimal Amount { get; set; }
        /// <summary>
        /// Stored next to Amount and AmountInvoiced. Nothing in this class recomputes
        /// AmountInvoiced from it, so an Amount of 200.00 with a ClientFactor of 0.5 carries 100.00
        /// only if the writer set it that way.
        /// </summary>
        public decimal ClientFactor { get; set; } = 1M;
        /// <summary>The billed part: the client's share of Amount.</summary>
        public virtual decimal AmountInvoiced { get; set; }
        public virtual decimal VatPercentage { get; set; }
        /// <summary>The final invoice the disbursement was billed on (for a credit row: the invoice it credits).</summary>
        public virtual Guid DebetInvoiceId { get; set; }
        public bool IsCredited { get; set; }

        /// <summary>
        /// This is an explicit implementation, reached only through an IDisbursement reference. In
        /// the example above, the same object reports 100.00 here and 200.00 through Amount.
        /// </summary>
        decimal IDisbursement.Amount => AmountInvoiced;

        /// <summary>
        /// Null when CaseId is empty; otherwise built on first use and cached until ReadFields
        /// runs, so setting CaseId alone does not replace it.
        /// </summary>
        public virtual Case Case => CaseId == Guid.Empty ? null : _case ?? (_case = new Case(CaseId));

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            InvoiceId = cmd.GetGuid(Column("InvoiceGUID"));
            DisbursementId = cmd.GetGuid(Column("DisbursementGUID"));
            CreditedId = cmd.GetGuid(Column("CreditedGUID"));
            DebetInvoiceId = cmd.GetGuid(Column("DebetInvoiceGUID"));
            CaseId = cmd.GetGuid(Column("CaseGUID"));
            Date = cmd.GetDateTime(Column("Date"));
            Description = cmd.GetString(Column("Description"));
            Amount = cmd.GetDecimal(Column("Amount"));
            ClientFactor = cmd.GetDecimal(Column("ClientFactor"));
            // The column is InvoicedAmount while the property is AmountInvoiced; WriteFields uses
            // the same pairing.
            AmountInvoiced = cmd.GetDecimal(Column("InvoicedAmount"));
            VatPercentage = cmd.GetDecimal(Column("VatPercentage"));
            IsCredited = cmd.GetBoolean(Column("IsCredited"));
            _case = null;
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue(Column("InvoiceGUID"), InvoiceId);
            cmd.AddValue(Column("DisbursementGUID"), DbValue.Of(DisbursementId));
            cmd.AddValue(Column("CreditedGUID"), DbValue.Of(CreditedId));
            cmd.AddValue(Column("DebetInvoiceGUID"), DbValue.Of(DebetInvoiceId));
            cmd.AddValue(Column("CaseGUID"), DbValue.Of(CaseId));
            cmd.AddValue(Column("Date"), Date);
            cmd.AddValue(Column("Description"), Description);
            cmd.AddValue(Column("Amount"), Amount);
            cmd.AddValue(Column("ClientFactor"), ClientFactor);
            cmd.AddValue(Column("InvoicedAmount"), AmountInvoiced);
            cmd.AddValue(Column("VatPercentage"), VatPercentage);
            cmd.AddValue(Column("IsCredited"), IsCredited);
            // Every insert or update writes IsDeleted as false.
            cmd.AddValue(Column("IsDeleted"), false);
        }
    }
}
