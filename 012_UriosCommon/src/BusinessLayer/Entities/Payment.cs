using System;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// A payment on an invoice (table Payments): received money, a credit invoice, third-party
    /// money, or an amount written off as uncollectable. Saving or deleting one updates the paid
    /// state of its invoice.
    /// </summary>
    public class Payment : BusinessObject
    {
        private Guid _savedInvoiceId;

        public Payment() { }

        public Payment(Guid id) : base(id) { }

        protected override string Table => "Payments";

        protected override bool SoftDelete => true;

        public Guid InvoiceId { get; set; }
        public DateTime Date { get; set; } = DateTime.Today;
        public decimal Amount { get; set; }
        public PaymentType Type { get; set; } = PaymentType.Regular;
        /// <summary>For a credit: the other invoice of the pair (the credit invoice on the debit one, and back).</summary>
        public Guid CreditInvoiceId { get; set; }
        /// <summary>For third-party money: the case of the escrow account.</summary>
        public Guid CaseId { get; set; }
        public string Memo { get; set; } = string.Empty;
        /// <summary>Shown on the invoice it was entered with, as already received.</summary>
        public bool IsVisibleOnInvoice { get; set; }

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            InvoiceId = _savedInvoiceId = cmd.GetGuid(Column("InvoiceGUID"));
            Date = cmd.GetDateTime(Column("Date"));
            Amount = cmd.GetDecimal(Column("Amount"));
            Type = (PaymentType)cmd.GetInteger(Column("Type"));
            CreditInvoiceId = cmd.GetGuid(Column("CreditInvoiceGUID"));
            CaseId = cmd.GetGuid(Column("CaseGUID"));
            Memo = cmd.GetString(Column("Memo"));
            IsVisibleOnInvoice = cmd.GetBoolean(Column("IsVisibleOnInvoice"));
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue(Column("InvoiceGUID"), InvoiceId);
            cmd.AddValue(Column("Date"), Date);
            cmd.AddValue(Column("Amount"), Amount);
            cmd.AddValue(Column("Type"), (int)Type);
            cmd.AddValue(Column("CreditInvoiceGUID"), DbValue.Of(CreditInvoiceId));
            cmd.AddValue(Column("CaseGUID"), DbValue.Of(CaseId));
            cmd.AddValue(Column("Memo"), Memo);
            cmd.AddValue(Column("IsVisibleOnInvoice"), IsVisibleOnInvoice);
            cmd.AddValue(Column("IsDeleted"), false);
        }

        public override DataValidation Validate()
        {
            var validation = base.Validate();
            if (InvoiceId == Guid.Empty)
                validation.AddMessage("U heeft geen declaratie geselecteerd.", DataValidationEnumeration.Error);
            if (Amount == 0)
                validation.AddMessage("U heeft geen bedrag ingevuld.", DataValidationEnumeration.Error);
            if (Type == PaymentType.Credit && CreditInvoiceId == Guid.Empty)
                validation.AddMessage("U heeft geen creditdeclaratie geselecteerd.", DataValidationEnumeration.Error);
            return validation;
        }

        public override void Save()
        {
            base.Save();
            InvoiceLogic.UpdatePaymentState(InvoiceId);
            if (_savedInvoiceId != Guid.Empty && _savedInvoiceId != InvoiceId)
                InvoiceLogic.UpdatePaymentState(_savedInvoiceId);
            _savedInvoiceId = InvoiceId;
        }

        public override void Delete()
        {
            base.Delete();
            InvoiceLogic.UpdatePaymentState(InvoiceId);
        }
    }
}
