using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>What the case summary, invoicing and archiving read of a case: time, disbursements, escrow and agenda.</summary>
    public partial class Case
    {
        /// <summary>The latest activity, or Activity.Undefined when the case has none.</summary>
        public Activity LastActivity => Activities.OrderBy(activity => activity.Date).ThenBy(activity => activity.DayOrder).LastOrDefault() ?? Activity.Undefined;

        /// <summary>True when the case or one of its activities has a memo.</summary>
        public bool HasMemos => !string.IsNullOrWhiteSpace(Memo) || Activities.Any(activity => !string.IsNullOrWhiteSpace(activity.Memo));

        /// <summary>The agenda items of the case that are not finished, by date.</summary>
        public IEnumerable<Deadline> OpenAgendaItems
        {
            get
            {
                var deadlines = new DeadlineList();
                if (!IsNew)
                    deadlines.ReadList(new DeadlineFilter { CaseId = Id, IsFinished = Trivalent.False });
                return deadlines;
            }
        }

        /// <summary>Minutes written on the case in activities that are not cancelled, from the given date on when there is one.</summary>
        public int CalculateTotalTime(DateTime? from = null)
        {
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Activities";
                cmd.AddSum("ActivitiesDuration");
                cmd.Where.AddWhere("ActivitiesCaseGUID", Id);
                cmd.Where.AddWhere("ActivitiesIsDeleted", false);
                cmd.Where.AddWhere("ActivitiesIsCanceled", false);
                if (from.HasValue)
                    cmd.Where.AddWhere("ActivitiesDate", from.Value.Date, DbFieldComparer.GreaterThanOrEqual);
                return cmd.ReadScalarAsInteger();
            }
        }

        /// <summary>The number of disbursements of the case that are not cancelled.</summary>
        public int CalculateAmountOfDisbursements() => CountDisbursements(false);

        /// <summary>The number of those disbursements that are not (fully) billed.</summary>
        public int CalculateAmountOfNonBilledDisbursements() => CountDisbursements(true);

        private int CountDisbursements(bool nonBilledOnly)
        {
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Disbursements";
                cmd.AddCount("DisbursementsGUID");
                cmd.Where.AddWhere("DisbursementsCaseGUID", Id);
                cmd.Where.AddWhere("DisbursementsIsDeleted", false);
                cmd.Where.AddWhere("DisbursementsIsCanceled", false);
                if (nonBilledOnly)
                    cmd.Where.AddWhere("DisbursementsIsBilled", 0.995m, DbFieldComparer.LessThan);
                return cmd.ReadScalarAsInteger();
            }
        }

        /// <summary>The balance of the case's escrow account (derdengeld); null when it has no entries.</summary>
        public decimal? CalculateTotalEscrowAmount() => SumEscrow(null);

        /// <summary>
        /// The sum of the escrow entries that compare to zero as given: GreaterThanOrEqualTo gives
        /// what was received, LessThan what was paid out (negative); null when there are none.
        /// </summary>
        public decimal? CalculatePartOfEscrowAmount(DbFieldComparer comparer) => SumEscrow(comparer);

        private decimal? SumEscrow(DbFieldComparer? comparer)
        {
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "EscrowAccount";
                cmd.AddCount("EscrowAccountGUID");
                cmd.AddSum("EscrowAccountAmount");
                cmd.Where.AddWhere("EscrowAccountCaseGUID", Id);
                cmd.Where.AddWhere("EscrowAccountIsDeleted", false);
                if (comparer.HasValue)
                    cmd.Where.AddWhere("EscrowAccountAmount", 0m, comparer.Value);
                cmd.Execute();
                if (!cmd.Read() || cmd.GetInteger("CountOfEscrowAccountGUID") == 0)
                    return null;
                return cmd.GetDecimal("SumOfEscrowAccountAmount");
            }
        }
    }
}
