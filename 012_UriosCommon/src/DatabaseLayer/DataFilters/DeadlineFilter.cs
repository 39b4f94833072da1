/*
 * Turns deadline settings into where conditions on Deadlines. Reset puts each setting in its
 * neutral state and SetWhereClauses tests each direct setting against that state, so only changed
 * ones add a condition. The period and the label go to the WhereText helpers with their raw
 * values. GetWhereString hands the whole filter to WhereText.Of.
 */
using System;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>
    /// Selects agenda items (Deadlines) by employee, case, period, type, finished state and label;
    /// by default all of them. A negative Type stands for every type.
    /// </summary>
    public class DeadlineFilter : IDataFilter
    {
        public DeadlineFilter()
        {
            // Reset must run here because a new DeadlineFilter would otherwise have Type 0, which
            // passes the >= 0 test and adds a DeadlinesType condition.
            Reset();
        }

        public Guid EmployeeId { get; set; }
        public Guid CaseId { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public AgendaType Type { get; set; }
        public Trivalent IsFinished { get; set; }
        public Guid TagId { get; set; }

        public void Reset()
        {
            EmployeeId = Guid.Empty;
            CaseId = Guid.Empty;
            FromDate = NorlaniaTypeConverter.DateUnknown;
            ToDate = NorlaniaTypeConverter.DateUnknown;
            // Any negative number fails the (int)Type >= 0 test below, so no type condition is
            // added.
            Type = (AgendaType)(-1);
            IsFinished = Trivalent.Unknown;
            TagId = Guid.Empty;
        }

        public string GetWhereString() => WhereText.Of(this);

        public void SetWhereClauses(IDbWhereClause command)
        {
            WhereConditions where = command.Where;
            if (EmployeeId != Guid.Empty) where.AddWhere("DeadlinesEmployeeGUID", EmployeeId);
            if (CaseId != Guid.Empty) where.AddWhere("DeadlinesCaseGUID", CaseId);
            WhereText.AddPeriod(where, "DeadlinesDate", FromDate, ToDate);
            if ((int)Type >= 0) where.AddWhere("DeadlinesType", (int)Type);
            // True selects finished items, False unfinished ones, and Unknown adds nothing.
            if (IsFinished != Trivalent.Unknown) where.AddWhere("DeadlinesIsFinished", IsFinished == Trivalent.True);
            WhereText.AddTag(where, "DeadlinesGUID", "DeadlineTags", TagId);
        }
    }
}
