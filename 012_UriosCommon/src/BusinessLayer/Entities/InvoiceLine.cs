/*
 * Maps one row of InvoiceLines to an object and back. ReadFields fills the stored properties from
 * a select command, and WriteFields adds the same columns to an insert or update, so the two must
 * list the same columns. The VAT and the amount including VAT are not stored. They are computed
 * from Amount and VatPercentage on each read, and CountsInTotal lets a caller that sums lines skip
 * RemindInvoice lines.
 */
using System;
using Norlania.DataAccess.DataCommands;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// A printed line of a final invoice (table InvoiceLines): an amount excluding VAT at a VAT
    /// fraction. RemindInvoice lines show an earlier invoice's open amount and are not part of the total.
    /// </summary>
    public class InvoiceLine : BusinessObject
    {
        public InvoiceLine() { }

        public InvoiceLine(Guid id) : base(id) { }

        protected override string Table => "InvoiceLines";

        protected override bool SoftDelete => true;

        public Guid InvoiceId { get; set; }
        public int OrderNumber { get; set; }
        public LineType Type { get; set; }
        public string Description { get; set; } = string.Empty;
        public decimal Amount { get; set; }
        public decimal VatPercentage { get; set; }
        public Guid RemindInvoiceId { get; set; }
        public Guid RetainerId { get; set; }

        /// <summary>
        /// False only for RemindInvoice, so a caller that adds up lines by this flag leaves out a
        /// reminded open amount while the line is still printed.
        /// </summary>
        public bool CountsInTotal => Type != LineType.RemindInvoice;
        /// <summary>
        /// VatPercentage is a fraction: 100.25 at 0.21 gives 21.0525, rounded to 21.05. At the
        /// midpoint it rounds away from zero, so 0.50 at 0.21 = 0.105 gives 0.11 and -0.105 gives
        /// -0.11.
        /// </summary>
        public decimal VatAmount => Math.Round(Amount * VatPercentage, 2, MidpointRounding.AwayFromZero);
        /// <summary>
        /// Adds the rounded VAT, so 100.25 gives 121.30 and the shown parts add up exactly.
        /// </summary>
        public decimal AmountInclVat => Amount + VatAmount;

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            InvoiceId = cmd.GetGuid(Column("InvoiceGUID"));
            OrderNumber = cmd.GetInteger(Column("OrderNumber"));
            // The stored integer is cast straight to LineType; a value with no matching member is
            // kept as that number without an error.
            Type = (LineType)cmd.GetInteger(Column("Type"));
            Description = cmd.GetString(Column("Description"));
            Amount = cmd.GetDecimal(Column("Amount"));
            VatPercentage = cmd.GetDecimal(Column("VatPercentage"));
            RemindInvoiceId = cmd.GetGuid(Column("RemindInvoiceGUID"));
            RetainerId = cmd.GetGuid(Column("RetainerGUID"));
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue(Column("InvoiceGUID"), InvoiceId);
            cmd.AddValue(Column("OrderNumber"), OrderNumber);
            cmd.AddValue(Column("Type"), (int)Type);
            cmd.AddValue(Column("Description"), Description);
            cmd.AddValue(Column("Amount"), Amount);
            cmd.AddValue(Column("VatPercentage"), VatPercentage);
            cmd.AddValue(Column("RemindInvoiceGUID"), DbValue.Of(RemindInvoiceId));
            cmd.AddValue(Column("RetainerGUID"), DbValue.Of(RetainerId));
            // Every insert or update writes IsDeleted as false.
            cmd.AddValue(Column("IsDeleted"), false);
        }
    }
}
