/*
 * Maps a numbered report of a case, with its begin and end dates, to a soft-deletable row of
 * RecofaReports. GetReportByDateAndCase finds, for a case and a day, the report not flagged
 * deleted whose period contains that day. That ties a moment of written time to the report it
 * counts in.
 */
using System;
using System.Linq;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A numbered insolvency report (Recofa) of a case over a period; time written in that period counts in it.</summary>
    public class RecofaReport : BusinessObject
    {
        public RecofaReport() { }

        public RecofaReport(Guid id) : base(id) { }

        protected override string Table => "RecofaReports";

        protected override bool SoftDelete => true;

        public Guid CaseId { get; set; }
        public int Number { get; set; }
        public DateTime BeginDate { get; set; } = NorlaniaTypeConverter.DateUnknown;
        public DateTime EndDate { get; set; } = NorlaniaTypeConverter.DateUnknown;

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            CaseId = cmd.GetGuid(Column("CaseGUID"));
            Number = cmd.GetInteger(Column("Number"));
            BeginDate = cmd.GetDateTime(Column("BeginDate"));
            EndDate = cmd.GetDateTime(Column("EndDate"));
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue(Column("CaseGUID"), CaseId);
            cmd.AddValue(Column("Number"), Number);
            // Begin and end are stored without time, matching the day-level comparison in
            // GetReportByDateAndCase.
            cmd.AddValue(Column("BeginDate"), BeginDate.Date);
            cmd.AddValue(Column("EndDate"), EndDate.Date);
        }

        /// <summary>The case's report whose period holds the date; null when there is none.</summary>
        public static RecofaReport GetReportByDateAndCase(DateTime date, Guid caseId)
        {
            // An empty case id returns null without running a query.
            if (caseId == Guid.Empty) return null;
            return Lists.EntityRows.Read<RecofaReport>("RecofaReports", cmd =>
            {
                cmd.Where.AddWhere("RecofaReportsCaseGUID", caseId);
                cmd.Where.AddWhere("RecofaReportsIsDeleted", false);
                // Both bounds are inclusive and the time of day is dropped: a report from 1 March
                // to 31 March matches a date of 31 March at 16:00.
                cmd.Where.AddWhere("RecofaReportsBeginDate", date.Date, DbFieldComparer.LessThanOrEqual);
                cmd.Where.AddWhere("RecofaReportsEndDate", date.Date, DbFieldComparer.GreaterThanOrEqual);
                // If periods of one case overlap, the lowest report number wins, because
                // FirstOrDefault takes the first row of this order.
                cmd.AddOrderByField("RecofaReportsNumber");
            }).FirstOrDefault();
        }
    }
}
