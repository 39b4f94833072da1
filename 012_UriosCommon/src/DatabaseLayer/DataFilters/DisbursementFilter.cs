using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>
    /// Selects disbursements; by default every one that is not cancelled. A disbursement has no
    /// employee of its own: EmployeeId and EmployeeIds select by the case owner.
    /// </summary>
    public class DisbursementFilter : CaseItemFilter
    {
        public DisbursementFilter() : base("Disbursements", "DisbursementTags") { }

        /// <summary>Yes: only disbursements with VAT; No: only those without.</summary>
        public Trivalent IsTaxed { get; set; }

        public override void Reset()
        {
            base.Reset();
            IsTaxed = Trivalent.Unknown;
        }

        public override void SetWhereClauses(IDbWhereClause command)
        {
            base.SetWhereClauses(command);
            if (IsTaxed == Trivalent.True)
                command.Where.AddWhere("DisbursementsVatPercentage", 0m, DbFieldComparer.GreaterThan);
            else if (IsTaxed == Trivalent.False)
                command.Where.AddWhere("DisbursementsVatPercentage", 0m);
        }
    }
}
