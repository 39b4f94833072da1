/*
 * Static lists that group turnover types by kind: salary, pro deo, insolvency and retainer. Each
 * call builds a new list, so a caller may change its copy without affecting other callers.
 */
using System.Collections.Generic;

namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// Groups of turnover types by kind of turnover; together the groups hold every type.
    /// </summary>
    public static class InvoiceEnums
    {
        public static List<TurnoverType> GetSalaryTurnoverTypes()
        {
            return new List<TurnoverType>
            {
                TurnoverType.Turnover, TurnoverType.FixedAmount, TurnoverType.SalaryTrialSolicitor, TurnoverType.SuccessionFee,
                TurnoverType.Mutation, TurnoverType.ExtraInvoiceSum, TurnoverType.Other, TurnoverType.No, TurnoverType.Additional,
            };
        }

        public static List<TurnoverType> GetProDeoTurnoverTypes()
        {
            var result = new List<TurnoverType>
            {
                TurnoverType.ApplyClientOwnContribution, TurnoverType.OwnContribution, TurnoverType.BasisBedrag,
                TurnoverType.TravelTimeAllowance, TurnoverType.FixedExpenseAllowance, TurnoverType.TravelAllowance,
                TurnoverType.ApplyLegalCost, TurnoverType.CouncilLegalAidContribution, TurnoverType.PayClientLegalCost,
            };
            // Adds every enum value from BillableHours through LegalAidManual inclusive, relying
            // on their numeric order, so a type declared between them counts as pro deo without
            // being listed; if LegalAidManual were numbered below BillableHours, nothing would be
            // added.
            for (var type = TurnoverType.BillableHours; type <= TurnoverType.LegalAidManual; type++)
                result.Add(type);
            return result;
        }

        public static List<TurnoverType> GetInsolvencyTurnoverTypes()
        {
            return new List<TurnoverType> { TurnoverType.Insolvency };
        }

        public static List<TurnoverType> GetRetainerTurnoverTypes()
        {
            return new List<TurnoverType> { TurnoverType.Retainer };
        }
    }
}
