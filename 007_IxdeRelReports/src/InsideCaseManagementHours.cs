/*
 * Builds a landscape document listing summed activity durations per case and per calendar month,
 * limited to cases linked to a chosen relation and, when a second relation is chosen, filtered by
 * its cases as well. ReadData runs one grouped SQL select whose case filter is a subquery on
 * CaseForClient, keeps the rows, then derives a sorted month list and a sorted case list from
 * them. GenerateDocument depends on those three lists, so ReadData must run first. CreateNewTable
 * turns the month list into columns, each case row is filled month by month in the same order, and
 * CreateTotalRow appends the column sums.
 */
using System;
using System.Collections.Generic;
using UriosCommon.BusinessLayer.Entities;
using Norlania.DataAccess.DataCommands;
using System.Linq;
using System.Windows.Documents;
using IxdeRel.WpfDocument;
using System.Windows;
using UriosCommon.Printing;
using UriosCommon.BusinessLayer;
using Norlania.Library.DataTypes;

namespace IxdeRel.Reports
{
    public class InsideCaseManagementHours : ManagementReportAbstract
    {
        /// <summary>
        /// Copied from the relation answers in ReadData and read again in GenerateDocument to print
        /// the relation names.
        /// </summary>
        public Guid _client1Id;
        public Guid _client2Id;

        /// <summary>
        /// Widths go to GridLength(double), so they are pixel-unit widths. One duration width is
        /// shared by every month column and the total column.
        /// </summary>
        private const double _pxDurationColumnWidth = 55;
        private const double _pxCaseNumColumnWidth = 70;
        private const double _pxCaseNameColumnWidth = 150;

        /// <summary>
        /// Holds one entry per case, year and month group returned by the query. It is the source
        /// for both derived lists below and for every cell sum.
        /// </summary>
        private List<DurationByCaseAndDatePerClient> _durationsByCaseAndDatePerClient;
        private List<CaseInfo> _cases;
        private List<DateYearMonth> _dateYearMonth;

        /// <summary>
        /// The default start and end answers span 1 January to 31 December of the current year.
        /// </summary>
        public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime>
            {
                Question = "Vanaf",
                QuestionType = QuestionTypeEnum.Date,
                Answer = new DateTime(DateTime.Today.Year, 1, 1)
            };

        public ReportQuestion<DateTime> EndDate = new ReportQuestion<DateTime>
            {
                Question = "Tot en met",
                QuestionType = QuestionTypeEnum.Date,
                Answer = new DateTime(DateTime.Today.Year, 12, 31)
            };

        /// <summary>
        /// Required: ReadData throws when this answer is Guid.Empty. Relation2Id is optional, and
        /// Guid.Empty there means only the first relation filters the cases.
        /// </summary>
        public ReportQuestion<Guid> Relation1Id = new ReportQuestion<Guid>
            {
                Question = "Relatie 1",
                QuestionType = QuestionTypeEnum.Client
            };
        public ReportQuestion<Guid> Relation2Id = new ReportQuestion<Guid>
            {
                Question = "Relatie 2",
                QuestionType = QuestionTypeEnum.Client,
                IsRequiredParameter = false
            };

        public InsideCaseManagementHours()
        {
            _title = "Inside Case Management: Uren per partij";
            _description = "Toont alle uren uitgesplitst naar dossier en maand voor de geselecteerde partij (bijvoorbeeld verzekeraar, arbodienst).";

            _questions = new List<ReportQuestion>
            {
                StartDate,
                EndDate,
                Relation1Id,
                Relation2Id
            };
        }

        /// <summary>
        /// The licensed name is ignored; visibility depends only on
        /// InsideCaseSpecificationBody.ConditionsOk().
        /// </summary>
        public override bool VisibleForThisCustomer(string licensedName)
        {
            return InsideCaseSpecificationBody.ConditionsOk();
        }

        protected override void ReadData()
        {
            _durationsByCaseAndDatePerClient = new List<DurationByCaseAndDatePerClient>();
            _dateYearMonth = new List<DateYearMonth>();
            _cases = new List<CaseInfo>();
            // Fails before any query runs when no first relation was chosen.
            if (Guid.Empty.Equals(Relation1Id.TypedAnswer)) throw new InvalidOperationException("RelationId is not set");
            _client1Id = Relation1Id.TypedAnswer;
            _client2Id = Relation2Id.TypedAnswer;

            // get duration/date/case combinations
            using (var commandCases1 = DataCommandFactory.Instance.GetSelectDataCommand())
            using (var commandCases2 = DataCommandFactory.Instance.GetSelectDataCommand())
            using (var commandSql = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                commandCases1.TableName = "CaseForClient";
                commandCases1.AddField("CaseForClientCaseGUID");
                commandCases1.Where.AddWhere("CaseForClientClientGUID", _client1Id);
                commandCases1.Where.AddWhere("CaseForClientIsDeleted", false);
                // commandCases2 is only configured when a second relation is given. It is still
                // created and disposed by the using block either way.
                if (!Guid.Empty.Equals(Relation2Id.TypedAnswer))
                {
                    commandCases2.TableName = "CaseForClient";
                    commandCases2.AddField("CaseForClientCaseGUID");
                    commandCases2.Where.AddWhere("CaseForClientClientGUID", _client2Id);
                    commandCases2.Where.AddWhere("CaseForClientIsDeleted", false);
                }

                // Two tables are listed, and the join comes from the where condition that equates
                // ActivitiesCaseGUID with CasesGUID.
                commandSql.TableName = "Activities,Cases";
                commandSql.AddField("CasesGUID");
                commandSql.AddField("CasesNumber");
                commandSql.AddField("CasesName");
                commandSql.AddFieldAs("year(ActivitiesDate)", "Year");
                commandSql.AddFieldAs("month(ActivitiesDate)", "Month");
                // The summed column is read back as "SumOfActivitiesDuration" in the read loop, so
                // that name has to match what AddSum produces.
                commandSql.AddSum("ActivitiesDuration");
                commandSql.Where.AddWhere("ActivitiesCaseGUID=CasesGUID");
                // Both date bounds are inclusive.
                commandSql.Where.AddWhere("ActivitiesDate", StartDate.TypedAnswer, DbFieldComparer.GreaterThanOrEqualTo);
                commandSql.Where.AddWhere("ActivitiesDate", EndDate.TypedAnswer, DbFieldComparer.LessThanOrEqualTo);
                commandSql.Where.AddWhere("ActivitiesIsDeleted", false);
                commandSql.Where.AddWhere("CasesIsDeleted", false);
                // Restricts cases to the non-deleted CaseForClient links of the first relation,
                // with commandCases1 used as a subquery.
                commandSql.Where.AddWhereIn("CasesGUID", commandCases1);
                if (!Guid.Empty.Equals(Relation2Id.TypedAnswer))
                {
                    commandSql.Where.AddWhereIn("CasesGUID", commandCases2);
                }

                // Every non-aggregated field, including the year and month expressions, is
                // grouped. This yields one summed row per case per month.
                commandSql.AddGroupByField("CasesGUID");
                commandSql.AddGroupByField("CasesNumber");
                commandSql.AddGroupByField("CasesName");
                commandSql.AddGroupByField("year(ActivitiesDate)");
                commandSql.AddGroupByField("month(ActivitiesDate)");
                commandSql.Execute();

                while (commandSql.Read())
                {
                    DurationByCaseAndDatePerClient duration = new DurationByCaseAndDatePerClient
                    {
                        CaseId = commandSql.GetGuid("CasesGUID"),
                        CaseName = commandSql.GetString("CasesName"),
                        CaseNumber = commandSql.GetString("CasesNumber"),
                        Duration = commandSql.GetInteger("SumOfActivitiesDuration"),
                        Year = commandSql.GetInteger("Year"),
                        Month = commandSql.GetInteger("Month"),
                    };
                    _durationsByCaseAndDatePerClient.Add(duration);
                }
            }

            // Only months that have at least one row get a column, sorted chronologically. For
            // example, activity in January and March gives two columns and no February column.
            _dateYearMonth = _durationsByCaseAndDatePerClient
                .GroupBy(duration => new { duration.Year, duration.Month })
                .Select(group => new DateYearMonth
                {
                    Year = group.Key.Year,
                    Month = group.Key.Month
                })
                .OrderBy(order => order.Year)
                .ThenBy(order => order.Month)
                .ToList();

            // Cases are ordered by CaseNumber as a string with the default comparer, so "100"
            // sorts before "20". Equal numbers are then ordered by name.
            _cases = _durationsByCaseAndDatePerClient
                .GroupBy(duration => new { duration.CaseId, duration.CaseName, duration.CaseNumber })
                .Select(group => new CaseInfo
                {
                    CaseId = group.Key.CaseId,
                    CaseName = group.Key.CaseName,
                    CaseNumber = group.Key.CaseNumber
                })
                .OrderBy(order => order.CaseNumber)
                .ThenBy(order => order.CaseName)
                .ToList();
        }

        protected override void GenerateDocument()
        {
            BaseReport.SetA4Landscape(_document, 1);
            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
            _document.Blocks.Add(CreatePeriodParagraph(StartDate.TypedAnswer, EndDate.TypedAnswer));

            _document.Blocks.Add(ReportParagraphs.H2("Relatie 1: " + new Client(_client1Id).CompanyOrPersonFullName));

            // This tests the answer itself rather than _client2Id; both hold the same value once
            // ReadData has run.
            Guid id1 = Guid.Empty;
            if (!id1.Equals(Relation2Id.TypedAnswer))
            {
                _document.Blocks.Add(ReportParagraphs.H2("Relatie 2: " + new Client(_client2Id).CompanyOrPersonFullName));
            }

            // The table arrives with its header row already in row group 0. Case rows and the
            // total row are appended after it.
            Table table = CreateNewTable();
            foreach (var caseInfo in _cases)
            {
                TableRow row = new TableRow();
                row.Cells.Add(new TableCell(ReportParagraphs.Standard(caseInfo.CaseNumber)));
                row.Cells.Add(new TableCell(ReportParagraphs.Standard(caseInfo.CaseName)));
                int rowTotalDuration = 0;
                foreach (var yearMonth in _dateYearMonth)
                {
                    // Each cell rescans the whole list. Grouping leaves at most one match per case
                    // and month, and Sum returns 0 when there is none, so empty months still get a
                    // formatted cell.
                    int durationDuration = _durationsByCaseAndDatePerClient
                        .Where(duration => duration.CaseId == caseInfo.CaseId && duration.Year == yearMonth.Year && duration.Month == yearMonth.Month)
                        .Sum(duration => duration.Duration);
                    rowTotalDuration += durationDuration;
                    // Cells are added in _dateYearMonth order, the same order CreateNewTable used
                    // for the columns, which keeps each value under its month header.
                    row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(FormatDuration(durationDuration, true))));
                }
                // The last cell is the case's total over all its months and lines up with the
                // "Totaal" column.
                row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(FormatDuration(rowTotalDuration, true))));
                table.RowGroups[0].Rows.Add(row);
            }
            TableRow totalRow = CreateTotalRow();
            table.RowGroups[0].Rows.Add(totalRow);

            _document.Blocks.Add(table);
        }

        /// <summary>
        /// Builds the bottom row of per-month sums across all cases. Its last cell is the grand
        /// total of every duration in the list. For example, 30 and 45 in January plus 60 in March
        /// give month cells of 75 and 60 and a total of 135.
        /// </summary>
        private TableRow CreateTotalRow()
        {
            TableRow totalRow = new TableRow();
            totalRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));
            // An empty cell under the case-name column keeps the month sums aligned with their
            // headers.
            totalRow.Cells.Add(new TableCell());
            int totalDuration = 0;
            foreach (var yearMonth in _dateYearMonth)
            {
                int durationDuration = _durationsByCaseAndDatePerClient
                    .Where(duration => duration.Year == yearMonth.Year && duration.Month == yearMonth.Month)
                    .Sum(duration => duration.Duration);
                totalDuration += durationDuration;
                totalRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(FormatDuration(durationDuration, true))));
            }
            totalRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(FormatDuration(totalDuration, true))));
            // Draws a top line on the total row to separate it from the case rows.
            Elements.SetTopLine(totalRow);
            return totalRow;
        }

        /// <summary>
        /// Lays out 2 + months + 1 columns: case number, case name, one column per month, and a
        /// total column. The header row is built in the same order.
        /// </summary>
        private Table CreateNewTable()
        {
            GridLength gridLength = new GridLength(_pxDurationColumnWidth);
            Table table = new Table { CellSpacing = 0 };
            TableRow headersRow = new TableRow();
            // There is only one row group, which is why the other methods index RowGroups[0].
            table.RowGroups.Add(new TableRowGroup()); // total only 1 group

            table.Columns.Add(new TableColumn { Width = new GridLength(_pxCaseNumColumnWidth) });
            headersRow.Cells.Add(CreateHeaderCell("Dossiernr", false));

            table.Columns.Add(new TableColumn { Width = new GridLength(_pxCaseNameColumnWidth) });
            headersRow.Cells.Add(CreateHeaderCell("Dossiernaam", false));

            foreach (var yearMonth in _dateYearMonth)
            {
                table.Columns.Add(new TableColumn { Width = gridLength });
                headersRow.Cells.Add(CreateHeaderCell(yearMonth.YearMonth, true));
            }

            table.Columns.Add(new TableColumn { Width = gridLength });
            headersRow.Cells.Add(CreateHeaderCell("Totaal", true));

            table.RowGroups[0].Rows.Add(headersRow);
            table.CellSpacing = 0;
            return table;
        }

        /// <summary>
        /// One aggregated query row. Duration is the summed ActivitiesDuration for that case in
        /// that year and month.
        /// </summary>
        private class DurationByCaseAndDatePerClient
        {
            public Guid CaseId { get; set; }
            public string CaseName { get; set; }
            public string CaseNumber { get; set; }
            public int Duration { get; set; }
            public int Year { get; set; }
            public int Month { get; set; }
        }

        private class DateYearMonth
        {
            public int Month { get; set; }
            public int Year { get; set; }
            /// <summary>
            /// The month header text is the year, a line break, and the short Dutch month name.
            /// </summary>
            public string YearMonth => $"{Year}{Environment.NewLine}{DateTools.GetShortDutchMonthName(Month)}";
        }

        /// <summary>
        /// One distinct case taken from the query rows; CaseId is the key used to match durations
        /// to the row.
        /// </summary>
        private class CaseInfo
        {
            public Guid CaseId { get; set; }
            public string CaseName { get; set; }
            public string CaseNumber { get; set; }
        }
    }
}
