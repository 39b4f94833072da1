/*
 * Maps a client's retainer to a soft-deletable row of Retainers, with the amount, the part still
 * left to settle and the VAT and office cost percentages. Validate requires a client, a positive
 * amount and an amount left no larger than the amount. Save derives IsSettled from the amount left
 * before writing.
 */
using System;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// A retainer (advance, table Retainers) of a client, optionally for one case: the total paid
    /// including VAT and office costs, and what is left of it to settle on later invoices.
    /// </summary>
    public class Retainer : BusinessObject
    {
        public Retainer() { }

        public Retainer(Guid id) : base(id) { }

        protected override string Table => "Retainers";

        protected override bool SoftDelete => true;

        public Guid ClientId { get; set; }
        public Guid CaseId { get; set; }
        public Guid CompanyId { get; set; }
        public Guid EmployeeId { get; set; }
        /// <summary>The invoice that billed the retainer; empty for one entered by hand.</summary>
        public Guid InvoiceId { get; set; }
        public DateTime Date { get; set; } = DateTime.Today;
        public decimal Amount { get; set; }
        /// <summary>
        /// Save marks the retainer settled once this is 0 or less.
        /// </summary>
        public decimal AmountLeft { get; set; }
        /// <summary>
        /// Stored in the Vat column, and OfficeCostPercentage below in the OfficeCosts column.
        /// </summary>
        public decimal VatPercentage { get; set; }
        public decimal OfficeCostPercentage { get; set; }
        public bool IsSettled { get; set; }

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            ClientId = cmd.GetGuid(Column("ClientGUID"));
            CaseId = cmd.GetGuid(Column("CaseGUID"));
            CompanyId = cmd.GetGuid(Column("CompanyGUID"));
            EmployeeId = cmd.GetGuid(Column("EmployeeGUID"));
            InvoiceId = cmd.GetGuid(Column("InvoiceGUID"));
            Date = cmd.GetDateTime(Column("Date"));
            Amount = cmd.GetDecimal(Column("Amount"));
            AmountLeft = cmd.GetDecimal(Column("AmountLeft"));
            VatPercentage = cmd.GetDecimal(Column("Vat"));
            OfficeCostPercentage = cmd.GetDecimal(Column("OfficeCosts"));
            // IsSettled is read back as stored, but Save recomputes it before each write.
            IsSettled = cmd.GetBoolean(Column("IsSettled"));
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue(Column("ClientGUID"), DbValue.Of(ClientId));
            cmd.AddValue(Column("CaseGUID"), DbValue.Of(CaseId));
            cmd.AddValue(Column("CompanyGUID"), DbValue.Of(CompanyId));
            cmd.AddValue(Column("EmployeeGUID"), DbValue.Of(EmployeeId));
            cmd.AddValue(Column("InvoiceGUID"), DbValue.Of(InvoiceId));
            cmd.AddValue(Column("Date"), Date);
            cmd.AddValue(Column("Amount"), Amount);
            cmd.AddValue(Column("AmountLeft"), AmountLeft);
            cmd.AddValue(Column("Vat"), VatPercentage);
            cmd.AddValue(Column("OfficeCosts"), OfficeCostPercentage);
            cmd.AddValue(Column("IsSettled"), IsSettled);
            // IsDeleted is written as false on every insert or update.
            cmd.AddValue(Column("IsDeleted"), false);
        }

        public override DataValidation Validate()
        {
            var validation = base.Validate();
            // A retainer without a client is refused, while an empty CaseId passes.
            if (ClientId == Guid.Empty)
                validation.AddMessage("U heeft geen relatie geselecteerd.", DataValidationEnumeration.Error);
            if (Amount <= 0)
                validation.AddMessage("Het bedrag van een voorschot moet groter dan nul zijn.", DataValidationEnumeration.Error);
            // An amount of 500 with 600 left fails; 500 left of 500 passes, as does 0 left.
            if (AmountLeft > Amount)
                validation.AddMessage("Het openstaande bedrag kan niet groter zijn dan het voorschot.", DataValidationEnumeration.Error);
            return validation;
        }

        public override void Save()
        {
            // IsSettled is always derived here, overriding any value the caller set: 0 left or a
            // negative amount marks it settled, while 0.01 left does not.
            IsSettled = AmountLeft <= 0;
            base.Save();
        }
    }
}
