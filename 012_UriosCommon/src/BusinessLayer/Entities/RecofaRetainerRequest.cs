/*
 * Maps an advance request for a case over a range of report numbers and a date period to a
 * soft-deletable row of RecofaRetainerRequests, with the salary and disbursements asked. The
 * class's Recofa part reads the case's activities for CaseId, BeginDate and EndDate and groups
 * them into salary totals. It reads them again whenever one of those three values changes.
 * TotalAmount is always the sum of the two stored totals.
 */
using System;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// A request to the insolvency judge (Recofa) for an advance on the curator's fee over a number
    /// of reports of a case: the salary and disbursements asked, billed to the estate afterwards.
    /// </summary>
    public partial class RecofaRetainerRequest : BusinessObject
    {
        public RecofaRetainerRequest() { }

        public RecofaRetainerRequest(Guid id) : base(id) { }

        protected override string Table => "RecofaRetainerRequests";

        protected override bool SoftDelete => true;

        public Guid CaseId { get; set; }
        /// <summary>
        /// A new request is dated the day it is created.
        /// </summary>
        public DateTime Date { get; set; } = DateTime.Today;
        public int FirstReportNumber { get; set; }
        public int LastReportNumber { get; set; }
        public DateTime BeginDate { get; set; } = NorlaniaTypeConverter.DateUnknown;
        public DateTime EndDate { get; set; } = NorlaniaTypeConverter.DateUnknown;
        public decimal TotalSalary { get; set; }
        public decimal TotalDisbursements { get; set; }
        /// <summary>
        /// Computed, never read from the row: 1200 salary and 80 disbursements give 1280.
        /// </summary>
        public decimal TotalAmount => TotalSalary + TotalDisbursements;

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            CaseId = cmd.GetGuid(Column("CaseGUID"));
            Date = cmd.GetDateTime(Column("Date"));
            FirstReportNumber = cmd.GetInteger(Column("FirstReportNumber"));
            LastReportNumber = cmd.GetInteger(Column("LastReportNumber"));
            BeginDate = cmd.GetDateTime(Column("BeginDate"));
            EndDate = cmd.GetDateTime(Column("EndDate"));
            TotalSalary = cmd.GetDecimal(Column("TotalSalary"));
            TotalDisbursements = cmd.GetDecimal(Column("TotalDisbursements"));
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue(Column("CaseGUID"), CaseId);
            // Dates are stored without their time of day.
            cmd.AddValue(Column("Date"), Date.Date);
            cmd.AddValue(Column("FirstReportNumber"), FirstReportNumber);
            cmd.AddValue(Column("LastReportNumber"), LastReportNumber);
            cmd.AddValue(Column("BeginDate"), BeginDate.Date);
            cmd.AddValue(Column("EndDate"), EndDate.Date);
            cmd.AddValue(Column("TotalSalary"), TotalSalary);
            cmd.AddValue(Column("TotalDisbursements"), TotalDisbursements);
            // The computed total is written as a column too; ReadFields does not read it back.
            cmd.AddValue(Column("TotalAmount"), TotalAmount);
        }

        /// <summary>
        /// Shows the date followed by the report range, so reports 2 to 4 appear as "verslag 2 t/m
        /// 4" after the date.
        /// </summary>
        public override string ToString() => NorlaniaToStringConverter.DateToString(Date) + " verslag " + FirstReportNumber + " t/m " + LastReportNumber;
    }
}
