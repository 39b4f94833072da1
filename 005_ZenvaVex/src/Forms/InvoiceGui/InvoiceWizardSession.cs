/*
 * Defines the wizard's input keys and route ids. Each `Choice` enum keeps its non-zero values
 * inside one hex digit: `Choice1` bits 28–31, `Choice2` bits 24–27, `Choice3` bits 20–23,
 * `Choice4` bits 12–15. ORing one id per level therefore never mixes levels, and each `LevelN`
 * property masks its digit out of `Route`. For example, `AllCredit | PrintAllCredit` is
 * 0x44000000, with `Level1` 0x40000000 and `Level2` 0x04000000.
 */
using System;

namespace ZenvaVex.Forms.InvoiceGui
{
    /// <summary>
    /// Session of the new-invoice wizard. Every level owns one hex digit of the route (level 1 the
    /// top nibble, level 2 the next, level 3 the one below, level 4 the 0xF000 digit), so a level
    /// is read from the OR of all ids pressed, whatever the number of steps taken.
    /// </summary>
    internal class InvoiceWizardSession : PathWizardSession, IPathWizardSession
    {
        /// <summary>
        /// Keys under which steps store values with `AddUserInput`, each tied to a route.
        /// </summary>
        public enum SessionKeys
        {
            InvoiceDate, PeriodStart, PeriodEnd, MinimumAmount, Disbursements, ShowNonPaidInvoices, ApplyRetainer,
            CompanyId, LawyerId, ClientWithCase, ClientRelationship, Case, InvoiceId,
            AmountExclVat, AmountInclVat, AmountWithoutVat, VatPercentage, Reduction,
            FixedPrice, FixedPriceOldVat, DisbursementsAmount, DisbursementsAmountOldVat, RecofaRetainerRequestId,
            SuccessionFeeExclVat, SuccessionFeeInclVat,
            ProDeoBillClient, ProDeoBillCouncilOfLegalAid, ProDeoBillCompensationOfLegalCost, ClientContribution,
            TotalPaymentProDeoCase, CouncilsCaseNumber, LitigationCosts, SubtractCompensationLitigationCosts,
            RvRBasicAmount, RvRTravelTimeAllowance, RvRFixedExpenseAllowance, RvRTravelAllowance
        }

        public enum Choice1 : uint
        {
            /// <summary>
            /// Each enum has `ChooseNone` = 0, which is what a level reads when no id for it was
            /// added.
            /// </summary>
            ChooseNone = 0, ClientInvoice = 0x10000000, Period = 0x20000000, AllConcept = 0x30000000,
            AllCredit = 0x40000000, AllCreditAmount = 0x50000000, Case = 0x60000000, Subscription = 0x70000000
        }

        public enum Choice2 : uint
        {
            ChooseNone = 0, Period = 0x02000000, PrintAll = 0x03000000, PrintAllCredit = 0x04000000, Subscriptions = 0x05000000
        }

        public enum Choice3 : uint
        {
            ChooseNone = 0, HourFee = 0x100000, FixedPriceFirst = 0x200000, ProDeoCase = 0x300000, FixedPriceInterim = 0x400000,
            InsolvencyPanel = 0x500000, Retainer = 0x600000, DisbursementsOnly = 0x700000,
            CreditFee = 0x800000, CreditDisbursements = 0x900000, CreditFeeAndDisbursements = 0xA00000,
            ClientsChosen = 0xB00000, SuccessionFee = 0xC00000
        }

        public enum Choice4 : uint
        {
            ChooseNone = 0, Am = 0x1000, Min = 0x2000, PrepartionTime = 0x3000, Max = 0x4000, MaxAdjusted = 0x5000,
            HourFee = 0x7000, RetainerMax = 0x8000, Other = 0x9000, Advisory = 0xA000, Deposit = 0xB000,
            InsolvencyAssets = 0xC000, DisbursementsOnly = 0xD000, SuccessionFee = 0xE000
        }

        /// <summary>
        /// These constants alias enum values under other names. The value decides any match:
        /// `InvoicereasonProdeo` equals `Choice4.Max` (0x4000), and `InvoicereasonRetainer` equals
        /// `Choice4.Min` (0x2000).
        /// </summary>
        public const uint InvoiceKindCreateClientInvoice = (uint)Choice1.ClientInvoice;
        public const uint InvoiceKindCreateForAllClients = (uint)Choice1.Period;
        public const uint InvoiceKindCreateCreditInvoice = (uint)Choice1.AllCredit;
        public const uint InvoiceKindCreateSpecialCreditInvoice = (uint)Choice1.AllCreditAmount;
        public const uint InvoiceKindCreateFilteredInvoice = (uint)Choice1.Case;
        public const uint InvoiceKindCreateSubscriptionInvoices = (uint)Choice1.Subscription;

        /// <summary>
        /// `Creditkind` is `Choice3.CreditFee` (0x800000); `CreditkindWithoutVat` is
        /// `Choice3.CreditFeeAndDisbursements` (0xA00000).
        /// </summary>
        public const uint Creditkind = (uint)Choice3.CreditFee;
        public const uint CreditkindWithoutVat = (uint)Choice3.CreditFeeAndDisbursements;

        public const uint InvoicereasonRetainer = (uint)Choice4.Min;
        public const uint InvoicereasonProdeo = (uint)Choice4.Max;
        public const uint InvoicereasonFilter = (uint)Choice4.HourFee;
        public const uint InvoicereasonSubscription = (uint)Choice4.RetainerMax;
        public const uint InvoicereasonProcureurs = (uint)Choice4.Other;
        public const uint InvoicereasonFixedPrice = (uint)Choice4.Advisory;
        public const uint InvoicereasonRetainerSubscription = (uint)Choice4.Deposit;
        public const uint InvoicereasonInsolvency = (uint)Choice4.InsolvencyAssets;
        public const uint InvoicereasonDisbursements = (uint)Choice4.DisbursementsOnly;
        public const uint InvoicereasonSuccessionFee = (uint)Choice4.SuccessionFee;

        /// <summary>
        /// Example: route `ClientInvoice | HourFee` = 0x10100000 gives `Level1` 0x10000000,
        /// `Level2` 0, `Level3` 0x00100000 (`HourFee`) and `Level4` 0.
        /// </summary>
        public new uint Level1 => Route & 0xF0000000u;
        public new uint Level2 => Route & 0x0F000000u;
        public new uint Level3 => Route & 0x00F00000u;
        public new uint Level4 => Route & 0x0000F000u;

        /// <summary>
        /// These explicit interface members make callers that hold an `IPathWizardSession` get
        /// these masks, not the base members hidden by `new`.
        /// </summary>
        uint IPathWizardSession.Level1 => Level1;
        uint IPathWizardSession.Level2 => Level2;
        uint IPathWizardSession.Level3 => Level3;
        uint IPathWizardSession.Level4 => Level4;
    }
}
