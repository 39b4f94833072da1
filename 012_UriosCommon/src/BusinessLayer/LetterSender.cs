/*
 * Picks who sends an invoice or letter, depending on the configured company structure. For returns
 * a Company under the Companies structure when a company id is given. Under OfficePerLawyer it
 * returns the lawyer read from Lawyers, carrying the office's VAT and trade register numbers. In
 * other cases it returns the office built from settings, including when the company row is
 * missing.
 */
using System;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer.Entities;

namespace UriosCommon.BusinessLayer
{
    /// <summary>
    /// The sender of an invoice or reminder by the office structure (setting OfficeStructure): a
    /// company, a lawyer (with the office's VAT and trade register numbers), or the office itself (Id empty).
    /// </summary>
    public class LetterSender : ILetterSender
    {
        public LetterSender() { }

        public Guid Id { get; set; }
        public string FullName { get; set; } = string.Empty;
        public string ShortName { get; private set; } = string.Empty;
        public string VatNumber { get; private set; } = string.Empty;
        public string TradeRegisterNumber { get; private set; } = string.Empty;

        /// <summary>
        /// Each access builds a new instance from the current settings, and the office name serves
        /// as both the full and the short name.
        /// </summary>
        public static LetterSender Office => new LetterSender
        {
            FullName = Configuration.Instance.GetSettingAsString("OfficeName"),
            ShortName = Configuration.Instance.GetSettingAsString("OfficeName"),
            VatNumber = Configuration.Instance.GetSettingAsString("OfficeVatNumber"),
            TradeRegisterNumber = Configuration.Instance.GetSettingAsString("OfficeTradeRegisterNumber"),
        };

        public static ILetterSender For(Guid companyId, Guid employeeId)
        {
            var structure = Configuration.Instance.GetCompanyStructure();
            if (structure == Configuration.CompanyStructure.Companies && companyId != Guid.Empty)
            {
                // A company id without a matching row falls back to the office instead of failing.
                try { return new Company(companyId); }
                catch (Norlania.DataAccess.DataNotFoundException) { return Office; }
            }
            if (structure == Configuration.CompanyStructure.OfficePerLawyer && employeeId != Guid.Empty)
            {
                LetterSender lawyer = ReadLawyer(employeeId);
                if (lawyer != null)
                {
                    // Lawyers rows supply only a name and a code, so the VAT and trade register
                    // numbers are copied from the office settings.
                    LetterSender office = Office;
                    lawyer.VatNumber = office.VatNumber;
                    lawyer.TradeRegisterNumber = office.TradeRegisterNumber;
                    return lawyer;
                }
            }
            // Reached for other structures, for empty ids and when no lawyer row exists.
            return Office;
        }

        private static LetterSender ReadLawyer(Guid id)
        {
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Lawyers";
                cmd.AddField("LawyersName");
                cmd.AddField("LawyersCode");
                cmd.Where.AddWhere("LawyersGUID", id);
                cmd.Execute();
                // No row for the id gives null, which For answers with the office.
                if (!cmd.Read()) return null;
                return new LetterSender { Id = id, FullName = cmd.GetString("LawyersName"), ShortName = cmd.GetString("LawyersCode") };
            }
        }

        public override string ToString() => FullName;
    }
}
