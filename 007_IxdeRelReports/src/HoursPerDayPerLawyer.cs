/*
 * Builds a WPF flow-document table of worked time with one row per day, one column per selected
 * employee, a total column and a closing total row. ReadData calls FillDictionary, which runs
 * inside a transaction. It loads all employees and keeps only the selected ones, ordered by short
 * then full name and keyed by Id. It then reads activities for the date range and groups them by
 * day and then by employee. GenerateDocument adds the title and period, then FillDocument builds
 * the header, the day rows and the total row. Every row walks the same unchanged _employees
 * dictionary, so its cells line up with the header columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Norlania.BusinessLogic;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataStructure;
using Norlania.Library.DataTypes;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.DataQueryReaders;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    public class HoursPerDayPerLawyer : ManagementReportAbstract
    {
        /// <summary>
        /// Also used as the width of the trailing total column.
        /// </summary>
        private const int _dateColWidth = 80;
        private const int _timeColWidth = 50;
        /// <summary>
        /// Passed unchanged to AddTableToDocument; the table itself has as many columns as selected
        /// employees plus two.
        /// </summary>
        private const int _countColumns = 15;

        /// <summary>
        /// One entry per date that has at least one matching activity, in ascending date order, so
        /// days without any activity get no row.
        /// </summary>
        private IEnumerable<EmployeesActivitiesPerDay> _employeeActivities { get; set; }
        /// <summary>
        /// Null until FillDictionary assigns it, so ReadData must run before GenerateDocument.
        /// </summary>
        private Dictionary<Guid, Employee> _employees { get; set; }
        public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime>
        {
            Question = "Vanaf",
            Answer = DateTools.GetFirstDayOfPreviousMonth(),
            QuestionType = QuestionTypeEnum.Date
        };
        public ReportQuestion<DateTime> EndDate = new ReportQuestion<DateTime>
        {
            Question = "Tot en met",
            Answer = DateTools.GetLastDayOfPreviousMonth(),
            QuestionType = QuestionTypeEnum.Date
        };
        public ReportQuestion<List<Employee>> Employees = new ReportQuestion<List<Employee>>
        {
            Question = "Tijdschrijver(s)",
            QuestionType = QuestionTypeEnum.SelectEmployees
        };
        /// <summary>
        /// When answered yes, durations are printed as plain integers instead of going through
        /// GlobalMethods.FormatDuration.
        /// </summary>
        public ReportQuestion<bool> TimeInMinutes = new ReportQuestion<bool>
        {
            Question = "Tijd in minuten",
            QuestionType = QuestionTypeEnum.YesNo
        };

        public HoursPerDayPerLawyer()
        {
            _title = "Uren: Per dag per tijdschrijver";
            _description =
                    "Dit rapport toont een tabel met voor elke geselecteerde tijdschrijver een kolom met de gewerkte uren per dag.";
            // This list sets the order in which the questions are asked.
            _questions = new List<ReportQuestion>
                {
                    StartDate,
                    EndDate,
                    Employees,
                    TimeInMinutes
                };
        }

        protected override void ReadData()
        {
            // Starts empty so the document still has a header and total row even if FillDictionary
            // fails before assigning it.
            _employeeActivities = new List<EmployeesActivitiesPerDay>();
            FillDictionary();
        }

        protected override void GenerateDocument()
        {
            var startDate = StartDate.TypedAnswer;
            var endDate = EndDate.TypedAnswer;
            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
            _document.Blocks.Add(CreatePeriodParagraph(startDate, endDate));
            // Ten or more employees means at least twelve columns, which would not fit in portrait
            // width.
            if (_employees.Count > 9)
            {
                // If you want to show all employees, you have to set the paper to landscape.
                BaseReport.SetA4Landscape(_document, 1);
            }
            FillDocument();
        }

        private void FillDocument()
        {
            var newTable = CreateNewTable();

            foreach (var employeeActivity in _employeeActivities)
            {
                var newTableRow = CreateTableRow(employeeActivity);
                newTable.RowGroups[0].Rows.Add(newTableRow);
            }

            // The total row is added last so it sits under all the day rows.
            newTable.RowGroups[0].Rows.Add(CreateTotalRow());
            AddTableToDocument(newTable, _countColumns);
        }

        private TableRow CreateTotalRow()
        {
            var totalRow = new TableRow();
            totalRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));
            var total = 0;
            // Keys are enumerated in the same order as the header columns. The running total ends
            // up equal to the sum of the employee totals. For example, 120 and 90 give 210.
            foreach (var employeeId in _employees.Select(e => e.Key))
            {
                // Sums this employee's time over every day row.
                var duration = _employeeActivities.Sum(e => e.DurationByEmployee(employeeId));
                totalRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(FormatDuration(duration))));
                total += duration;
            }

            totalRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(FormatDuration(total))));
            Elements.SetTopLine(totalRow);
            return totalRow;
        }

        private TableRow CreateTableRow(EmployeesActivitiesPerDay activitiesPerDay)
        {
            var newTableRow = new TableRow();
            // Add date.
            newTableRow.Cells.Add(new TableCell(ReportParagraphs.Standard(NorlaniaToStringConverter.DateToString(activitiesPerDay.Date) ?? "")));

            foreach (var employee in _employees.Select(e => e.Value))
            {
                // Employees with no activity on this day get an empty Where, so Sum yields 0 and
                // the cell still appears.
                var duration = activitiesPerDay.DaylyActivities.Where(a => a.EmployeeId == employee.Id).Sum(a => a.DaylyActivitiesSummary.Duration);
                newTableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(FormatDuration(duration))));
            }

            newTableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(
                                                    FormatDuration(activitiesPerDay.DurationTotal()))));
            return newTableRow;
        }

        private Table CreateNewTable()
        {
            var newTable = new Table { CellSpacing = 0 };
            var newHeaderRow = new TableRow();

            newTable.RowGroups.Add(new TableRowGroup());

            newTable.Columns.Add(new TableColumn { Width = new GridLength(_dateColWidth) });
            newHeaderRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Datum")));
            foreach (var employee in _employees.Select(e => e.Value))
            {
                newTable.Columns.Add(new TableColumn { Width = new GridLength(_timeColWidth) });
                // Falls back to the full name when the short name is blank or whitespace.
                var name = string.IsNullOrWhiteSpace(employee.ShortName) ? employee.FullName : employee.ShortName;
                newHeaderRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(name)));
            }

            // Total column, sized like the date column.
            newTable.Columns.Add(new TableColumn { Width = new GridLength(_dateColWidth) });
            newHeaderRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Totaal")));
            Elements.SetBottomLine(newHeaderRow);


            newTable.RowGroups[0].Rows.Add(newHeaderRow);
            return newTable;
        }

        private void FillDictionary()
        {
            // Ids are captured once and used to filter both the employee list and the activities.
            var selectedEmployeeGuids = Employees.TypedAnswer.Select(e => e.Id).ToList();

            try
            {
                // CommitTransaction sits in the finally block, so the transaction is closed even
                // when reading throws.
                DataCommandFactory.Instance.BeginTransaction();
                var employees = new EmployeeList();
                employees.ReadAll();
                // ToDictionary throws if two employees share an Id.
                _employees = employees
                            .Where(x => selectedEmployeeGuids.Contains(x.Id))
                            .OrderBy(x => x.ShortName)
                            .ThenBy(x => x.FullName)
                            .ToDictionary(x => x.Id);

                var activityFilter = new ActivityFilter
                {
                    FromDate = StartDate.TypedAnswer,
                    ToDate = EndDate.TypedAnswer
                };
                // The query only filters by date; the employee filter is applied in memory
                // afterwards.
                var activities = ActivityWithCaseReader.ReadQuery(activityFilter).Where(x => selectedEmployeeGuids.Contains(x.EmployeeId));
                // Rows are keyed by the date part of each group key. Inside one date group the
                // Date is constant, so the inner grouping effectively splits the group by
                // employee.
                _employeeActivities = activities
                    .GroupBy(activity => activity.Date) // Group by days.
                    .Select(employeeActivity =>
                        new EmployeesActivitiesPerDay
                        {
                            Date = employeeActivity.Key.Date,
                            DaylyActivities = employeeActivity
                                .GroupBy(a => new { a.Date, a.EmployeeId }) // Group by employees.
                                .Select(activitiesPerDay =>
                                        new ActivitiesPerDay
                                        {
                                            EmployeeId = activitiesPerDay.Key.EmployeeId,
                                            DaylyActivitiesSummary =
                                                    new DaylyActivitiesSummary(activitiesPerDay)
                                        }).ToList()
                        }).OrderBy(a => a.Date).ToList();
            }
            finally
            {
                DataCommandFactory.Instance.CommitTransaction();
            }
        }

        private string FormatDuration(int duration)
        {
            // For example, 90 prints as "90" in minute mode; otherwise
            // GlobalMethods.FormatDuration formats it.
            return TimeInMinutes.TypedAnswer ? duration.ToString() : GlobalMethods.FormatDuration(duration);
        }

        private class EmployeesActivitiesPerDay
        {
            public DateTime Date { get; set; }
            public IEnumerable<ActivitiesPerDay> DaylyActivities { get; set; }

            public EmployeesActivitiesPerDay()
            {
                // Defaults to an empty list, so both duration methods return 0 when nothing is
                // assigned.
                DaylyActivities = new List<ActivitiesPerDay>();
            }

            /// <summary>
            /// Computes the same per-employee sum as CreateTableRow, but for the total row.
            /// </summary>
            public int DurationByEmployee(Guid employeeId)
            {
                return DaylyActivities.Where(a => a.EmployeeId == employeeId).Sum(a => a.DaylyActivitiesSummary.Duration);
            }

            public int DurationTotal()
            {
                return DaylyActivities.Sum(a => a.DaylyActivitiesSummary.Duration);
            }
        }

        private class ActivitiesPerDay
        {
            public Guid EmployeeId { get; set; }
            public DaylyActivitiesSummary DaylyActivitiesSummary { get; set; }
        }

        /// <summary>
        /// Adds up the Duration of every activity in one employee-day group; an empty group gives
        /// 0.
        /// </summary>
        private class DaylyActivitiesSummary
        {
            public int Duration { get; private set; }

            public DaylyActivitiesSummary(IEnumerable<Activity> activities)
            {
                Duration = 0;
                foreach (var activity in activities)
                {
                    Duration += activity.Duration;
                }
            }
        }
    }
}
