/*
 * Twenty-two stored invoice line types numbered 0 to 21 without gaps, followed by alias names that
 * each reuse one of those numbers.
 */
namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// Type of an invoice line (InvoiceLinesType). The aliases are other names used for the same
    /// stored type.
    /// </summary>
    public enum LineType
    {
        /// <summary>
        /// The numbers are the stored values of existing invoice lines, so renumbering one changes
        /// how saved lines are read.
        /// </summary>
        Fee = 0,
        OfficeCosts = 1,
        SalaryTrialLawyer = 2,
        ClientContribution = 3,
        CouncilOfLegalAidPart = 4,
        SuccessionFee = 5,
        DisbursementsNotTaxable = 6,
        DisbursementsTaxable = 7,
        Retainer = 8,
        DeductRetainer = 9,
        RemindInvoice = 10,
        Service = 11,
        Disbursement = 12,
        WageRun = 13,
        AnalyticalDepreciation = 14,
        LegalAidContributionManual = 15,
        LegalAidCost = 16,
        LegalAidMaxPIOD = 17,
        LegalAidRapportageFee = 18,
        LegalAidSpecRateFee = 19,
        LegalAidSucRateFee = 20,
        Other = 21,

        /// <summary>
        /// Aliases add no stored values: comparing Honorarium with Fee is true, a switch cannot
        /// hold both as cases, and ToString on a shared value may give the alias instead of the
        /// base name, so store and compare numbers, not names.
        /// </summary>
        Honorarium = Fee,
        Cost = OfficeCosts,
        OfficeAmount = OfficeCosts,
        SalaryTrialLawyers = SalaryTrialLawyer,
        ProcuratorFee = SalaryTrialLawyer,
        Allowance = ClientContribution,
        DefaultAllowance = CouncilOfLegalAidPart,
        LegalAidContribution = CouncilOfLegalAidPart,
        SuccessionFee1 = SuccessionFee,
        ExpendituresNoTax = DisbursementsNotTaxable,
        NoTaxDutchDisbursements = DisbursementsNotTaxable,
        VerschottenLaag = DisbursementsNotTaxable,
        ExpendituresTax = DisbursementsTaxable,
        TaxableDutchDisbursements = DisbursementsTaxable,
        VerschottenHoog = DisbursementsTaxable,
        RetainerReduction = DeductRetainer,
        CreditRetainer = DeductRetainer,
    }
}
