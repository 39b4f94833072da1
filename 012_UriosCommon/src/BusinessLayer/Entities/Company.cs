/*
 * A company of the office kept as one row of Companies: ReadFields fills the properties from its
 * columns, WriteFields writes them back one to one, and Validate requires a name before saving.
 */
using System;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A company (onderneming) of the office that cases belong to and invoices are sent as (table Companies).</summary>
    public class Company : BusinessObject, ILetterSender
    {
        /// <summary>
        /// A new company gets a fresh id; the id constructor is for loading an existing row.
        /// </summary>
        public Company()
        {
            Id = Guid.NewGuid();
        }

        public Company(Guid id) : base(id) { }

        /// <summary>The company code (CompaniesCompanyCode).</summary>
        public string ShortName { get; set; } = string.Empty;
        public string FullName { get; set; } = string.Empty;
        public string VatNumber { get; set; } = string.Empty;
        public string TradeRegisterNumber { get; set; } = string.Empty;
        public string BankAccount1 { get; set; } = string.Empty;
        public string BankAccount2 { get; set; } = string.Empty;

        protected override string Table => "Companies";
        protected override bool SoftDelete => true;

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            ShortName = cmd.GetString("CompaniesCompanyCode");
            FullName = cmd.GetString("CompaniesCompanyName");
            VatNumber = cmd.GetString("CompaniesVatNumber");
            TradeRegisterNumber = cmd.GetString("CompaniesTradeRegisterNumber");
            BankAccount1 = cmd.GetString("CompaniesBankAccount1");
            BankAccount2 = cmd.GetString("CompaniesBankAccount2");
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            // ShortName is stored in the CompaniesCompanyCode column; the other properties use
            // columns named after them.
            cmd.AddValue("CompaniesCompanyCode", DbValue.Text(ShortName));
            cmd.AddValue("CompaniesCompanyName", DbValue.Text(FullName));
            cmd.AddValue("CompaniesVatNumber", DbValue.Text(VatNumber));
            cmd.AddValue("CompaniesTradeRegisterNumber", DbValue.Text(TradeRegisterNumber));
            cmd.AddValue("CompaniesBankAccount1", DbValue.Text(BankAccount1));
            cmd.AddValue("CompaniesBankAccount2", DbValue.Text(BankAccount2));
        }

        public override DataValidation Validate()
        {
            // The base result is extended rather than replaced, so its messages are kept. Only
            // FullName is checked: empty or whitespace adds a message, other fields may stay
            // empty.
            DataValidation validation = base.Validate();
            if (string.IsNullOrWhiteSpace(FullName))
                validation.AddMessage("U heeft geen naam van de onderneming ingevoerd.");
            return validation;
        }

        /// <summary>
        /// Shows the full name, so an unnamed company shows as an empty string.
        /// </summary>
        public override string ToString() => FullName;
    }
}
