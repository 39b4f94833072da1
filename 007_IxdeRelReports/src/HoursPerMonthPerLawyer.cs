/*
 * Builds a management report with one table per selected employee showing the hours they logged
 * per month, split into report activity types, followed by a legend of the types used. ReadData
 * snaps the chosen period to whole months, loads the activities for the selected employees inside
 * a transaction, and groups them per employee and per calendar month. GenerateDocument then writes
 * the title and period, and FillDocument renders each employee's monthly rows plus total and
 * percentage rows. Only types with a nonzero total for an employee get a column in that employee's
 * table. The legend lists the union of those types across all employees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Norlania.DataAccess.DataCommands;
using Norlania.Library;
using Norlania.Library.Converters;
using Norlania.Library.DataStructure;
using Norlania.Library.DataTypes;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.DataQueryReaders;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    /// <summary>
    /// Report question answers are read in ReadData and again in GenerateDocument, so ReadData must
    /// run first; _employeeActivities and _employees are filled by FillDictionary and consumed by
    /// FillDocument.
    /// </summary>
    public class HoursPerMonthPerLawyer : ManagementReportAbstract
    {
        #region Private Fields
        /// <summary>
        /// Column widths in device-independent units: the month label column, each duration column,
        /// and the description column of the legend table.
        /// </summary>
        private const int _monthColWidth = 90;
        private const int _timeColWidth = 80;
        private const int _legendaDescriptionColWidth = 480;

        /// <summary>
        /// One entry per employee that has at least one activity in the period; selected employees
        /// without activities get no table.
        /// </summary>
        private IEnumerable<EmployeeActivities> _employeeActivities { get; set; }

        /// <summary>
        /// Selected employees keyed by Id, used only to look up the display name heading each
        /// table.
        /// </summary>
        private Dictionary<Guid, Employee> _employees { get; set; }

        #endregion

        #region Public Fields

        /// <summary>
        /// Defaults to the first day of the current year; snapped to the first of its month before
        /// use.
        /// </summary>
        public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime>
        {
            Question = "Vanaf",
            Answer = new DateTime(DateTime.Today.Year, 1, 1),
            QuestionType = QuestionTypeEnum.Date
        };

        /// <summary>
        /// Defaults to the last day of the current year; snapped to the last day of its month
        /// before use.
        /// </summary>
        public ReportQuestion<DateTime> EndDate = new ReportQuestion<DateTime>
        {
            Question = "Tot en met",
            Answer = new DateTime(DateTime.Today.Year, 12, 31),
            QuestionType = QuestionTypeEnum.Date
        };

        /// <summary>
        /// Its answer's Ids decide which employees are read and shown.
        /// </summary>
        public ReportQuestion<List<Employee>> Employees = new ReportQuestion<List<Employee>>
        {
            Question = "Tijdschrijver(s)",
            QuestionType = QuestionTypeEnum.SelectEmployees
        };

        #endregion

        #region Constructie
        public HoursPerMonthPerLawyer()
        {
            _title = "Uren: Per maand per tijdschrijver";
            _description =
                "Dit rapport toont voor elke geselecteerde tijdschrijver een tabel met de gewerkte uren per maand. Per maand zijn de uren onderverdeeld naar betalend, toevoeging, insolventie, etc.";

            // The three questions are handed to the base class through _questions.
            _questions = new List<ReportQuestion>
            {
                StartDate,
                EndDate,
                Employees
            };
        }
        #endregion

        #region Report Generation

        /// <summary>
        /// Extends the period to whole months, so a start in mid-March begins at the first of March
        /// and an end in mid-June includes all of June, then loads the data.
        /// </summary>
        protected override void ReadData()
        {
            StartDate.Answer = DateTools.GetFirstDayOfMonth(StartDate.TypedAnswer);
            EndDate.Answer = DateTools.GetLastDayOfMonth(EndDate.TypedAnswer);

            // Cleared before loading so a failing FillDictionary leaves an empty result rather
            // than data from an earlier run.
            _employeeActivities = new List<EmployeeActivities>();
            FillDictionary();
        }

        protected override void GenerateDocument()
        {
            // Repeats the month snapping: the first of the next month minus one day gives the last
            // day of the end month, so a mid-February end becomes the 28th or 29th.
            StartDate.Answer = new DateTime(StartDate.TypedAnswer.Year, StartDate.TypedAnswer.Month, 1);
            EndDate.Answer = new DateTime(EndDate.TypedAnswer.Year, EndDate.TypedAnswer.Month, 1).AddMonths(1)
                .AddDays(-1);

            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
            _document.Blocks.Add(CreatePeriodParagraph(StartDate.TypedAnswer, EndDate.TypedAnswer));
            FillDocument();
        }

        /// <summary>
        /// For each employee, writes a heading, a header row, one row per month with activities, a
        /// repeated type row, a total row and a percentage row, then appends the legend.
        /// </summary>
        private void FillDocument()
        {
            // A set, so a type visible for several employees appears once in the legend.
            var visibleActivityTypes = new Set<ReportActivityType>();

            foreach (var employeeActivities in _employeeActivities)
            {
                // Materialized once so the header, month rows, type row, total row and percentage
                // row all use the same columns in the same order.
                var employeeVisibleActivityTypes = employeeActivities.GetVisibleActivityTypes().ToList();
                visibleActivityTypes.AddRange(employeeVisibleActivityTypes);
                _document.Blocks.Add(ReportParagraphs.H1(_employees[employeeActivities.EmployeeId].FullName));
                var employeeTable = CreateNewTable(employeeVisibleActivityTypes);

                // Only months containing activities appear, ordered by year and then month; months
                // without activities have no row.
                foreach (var activitiesPerMonth in employeeActivities.MonthlyActivities)
                {
                    var tableRow = CreateTableRow(activitiesPerMonth, employeeVisibleActivityTypes);
                    employeeTable.RowGroups[0].Rows.Add(tableRow);
                }

                // Repeats the column titles above the summary rows so totals and percentages are
                // labelled below a long list of months.
                employeeTable.RowGroups[0].Rows.Add(CreateTypeRow(employeeVisibleActivityTypes));
                employeeTable.RowGroups[0].Rows.Add(CreateTotalRow(employeeActivities, employeeVisibleActivityTypes));
                employeeTable.RowGroups[0].Rows.Add(CreatePercentageRow(employeeActivities,
                    employeeVisibleActivityTypes));

                _document.Blocks.Add(employeeTable);
            }

            _document.Blocks.Add(ReportParagraphs.H1("Legenda kolommen"));

            var legendaTable = new Table
            {
                CellSpacing = 0.0
            };

            legendaTable.RowGroups.Add(new TableRowGroup());
            legendaTable.Columns.Add(new TableColumn
            {
                Width = new GridLength(_timeColWidth)
            });
            legendaTable.Columns.Add(new TableColumn
            {
                Width = new GridLength(_legendaDescriptionColWidth)
            });

            // Each legend row pairs a column title with its description.
            foreach (var activityType in visibleActivityTypes)
            {
                var legendaTableRow = new TableRow();
                legendaTableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold(activityType.ColumnTitle)));
                legendaTableRow.Cells.Add(new TableCell(ReportParagraphs.Standard(activityType.ColumnDescription)));
                legendaTable.RowGroups[0].Rows.Add(legendaTableRow);
            }

            _document.Blocks.Add(legendaTable);
        }

        /// <summary>
        /// Sums each visible type over all months, then adds a final cell with the employee's
        /// overall total.
        /// </summary>
        private TableRow CreateTotalRow(EmployeeActivities employeeActivities,
            IEnumerable<ReportActivityType> visibleActivityTypes)
        {
            var tableRow = new TableRow();
            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));
            var employeeTotals = employeeActivities.EmployeeTotals();

            foreach (var activityType in visibleActivityTypes)
            {
                tableRow.Cells.Add(
                    new TableCell(ReportParagraphs.StandardBoldAlignedRight(
                        GlobalMethods.FormatDuration(employeeTotals[activityType]))));
            }

            tableRow.Cells.Add(new TableCell(
                ReportParagraphs.StandardBoldAlignedRight(
                    GlobalMethods.FormatDuration(employeeActivities.EmployeeOverall()))));

            return tableRow;
        }

        /// <summary>
        /// Shows each visible type's share of the overall total as a fraction rounded to three
        /// decimals, passed to the percentage converter; for example 90 out of 360 gives 0.250.
        /// </summary>
        private TableRow CreatePercentageRow(EmployeeActivities employeeActivities,
            IEnumerable<ReportActivityType> visibleActivityTypes)
        {
            var tableRow = new TableRow();
            // Empty first cell under the month column; there is no cell under the total column.
            tableRow.Cells.Add(new TableCell());
            var employeeTotals = employeeActivities.EmployeeTotals();
            var employeeOverall = employeeActivities.EmployeeOverall();

            foreach (var activityType in visibleActivityTypes)
            {
                decimal percentage = 0;

                // Without activity time the division by zero is skipped and every share stays 0.
                if (employeeOverall > decimal.Zero)
                {
                    percentage = decimal.Round(decimal.Divide(employeeTotals[activityType], employeeOverall), 3);
                }

                tableRow.Cells.Add(
                    new TableCell(ReportParagraphs.StandardAlignedRight(
                        NorlaniaToStringConverter.PercentageWithoutDecimalsToPrintableString(percentage))));
            }

            return tableRow;
        }

        /// <summary>
        /// Column titles with a top border; the leading empty cell sits under the month column.
        /// </summary>
        private TableRow CreateTypeRow(IEnumerable<ReportActivityType> visibleActivityTypes)
        {
            var tableRow = new TableRow();
            tableRow.Cells.Add(new TableCell());

            foreach (var activityType in visibleActivityTypes)
            {
                tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(activityType.ColumnTitle)));
            }

            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Totaal")));
            WpfDocument.Elements.SetTopLine(tableRow);

            return tableRow;
        }

        /// <summary>
        /// Month label as a short Dutch month name and the year, then the month's duration per
        /// visible type and the month's total across all types.
        /// </summary>
        private TableRow CreateTableRow(ActivitiesPerMonth activitiesPerMonth,
            IEnumerable<ReportActivityType> visibleActivityTypes)
        {
            var tableRow = new TableRow();

            tableRow.Cells.Add(new TableCell(ReportParagraphs.Standard(
                $"{DateTools.GetShortDutchMonthName(activitiesPerMonth.Month)} {activitiesPerMonth.Year}")));

            foreach (var activityType in visibleActivityTypes)
            {
                tableRow.Cells.Add(
                    new TableCell(
                        ReportParagraphs.StandardAlignedRight(
                            GlobalMethods.FormatDuration(activitiesPerMonth.MonthlyActivitiesSummary
                                .DurationPerType[activityType]))));
            }

            tableRow.Cells.Add(
                new TableCell(ReportParagraphs.StandardAlignedRight(
                    GlobalMethods.FormatDuration(activitiesPerMonth.MonthlyActivitiesSummary
                        .GetMonthlyTotal()))));

            return tableRow;
        }

        /// <summary>
        /// Creates a table with a month column, one column per visible type and a total column, and
        /// adds a header row with a bottom border whose cells match that layout.
        /// </summary>
        private Table CreateNewTable(IEnumerable<ReportActivityType> visibleActivityTypes)
        {
            var table = new Table();
            table.CellSpacing = 0.0;

            var tableHeaderRow = new TableRow();

            table.RowGroups.Add(new TableRowGroup());

            table.Columns.Add(new TableColumn
            {
                Width = new GridLength(_monthColWidth)
            });

            tableHeaderRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Maand ")));

            foreach (var activityType in visibleActivityTypes)
            {
                table.Columns.Add(new TableColumn
                {
                    Width = new GridLength(_timeColWidth)
                });
                tableHeaderRow.Cells.Add(
                    new TableCell(ReportParagraphs.StandardBoldAlignedRight(activityType.ColumnTitle)));
            }

            table.Columns.Add(new TableColumn
            {
                Width = new GridLength(_timeColWidth)
            });
            tableHeaderRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Totaal")));

            WpfDocument.Elements.SetBottomLine(tableHeaderRow);
            table.RowGroups[0].Rows.Add(tableHeaderRow);

            return table;
        }

        /// <summary>
        /// Holds one employee's monthly activity groups and lazily computes per-type totals over
        /// them.
        /// </summary>
        private class EmployeeActivities
        {

            /// <summary>
            /// Starts with every report activity type at zero so lookups by any type never miss;
            /// filled on first use.
            /// </summary>
            private Dictionary<ReportActivityType, int> _durationPerType;
            /// <summary>
            /// Set once the totals are summed; MonthlyActivities must be assigned before any total
            /// is requested, as later changes are not reflected.
            /// </summary>
            private bool _durationDataInitialized;

            public Guid EmployeeId { get; set; }
            public IEnumerable<ActivitiesPerMonth> MonthlyActivities { get; set; }

            public EmployeeActivities()
            {
                MonthlyActivities = new List<ActivitiesPerMonth>();
                _durationPerType = ReportActivityType.GetAll().ToDictionary(e => e, e => 0);
                _durationDataInitialized = false;
            }

            /// <summary>
            /// Sums each month's duration per type into _durationPerType on the first call and
            /// returns the cached dictionary afterwards, so repeated calls never double-count.
            /// </summary>
            private Dictionary<ReportActivityType, int> RetrieveDurationData()
            {
                if (_durationDataInitialized)
                {
                    return _durationPerType;
                }

                foreach (var activitiesPerMonth in MonthlyActivities)
                {
                    foreach (var reportActivityType in ReportActivityType.GetAll())
                    {
                        _durationPerType[reportActivityType] +=
                            activitiesPerMonth.MonthlyActivitiesSummary.DurationPerType[reportActivityType];
                    }
                }

                _durationDataInitialized = true;
                return _durationPerType;
            }

            public IEnumerable<ReportActivityType> GetVisibleActivityTypes()
            {
                // A type is visible when its summed duration over the period is nonzero.
                return RetrieveDurationData().Where(x => x.Value != 0).Select(x => x.Key);
            }

            public Dictionary<ReportActivityType, int> EmployeeTotals()
            {
                return RetrieveDurationData();
            }

            /// <summary>
            /// Overall total across all types, the denominator of the percentage row.
            /// </summary>
            public int EmployeeOverall()
            {
                return RetrieveDurationData().Sum(x => x.Value);
            }
        }

        /// <summary>
        /// One calendar month of activities for an employee, keyed by year and month.
        /// </summary>
        private class ActivitiesPerMonth
        {
            public int Year { get; set; }
            public int Month { get; set; }
            public MonthlyActivitiesSummary MonthlyActivitiesSummary { get; set; }

        }

        /// <summary>
        /// Accumulates a month's activity durations per report activity type.
        /// </summary>
        private class MonthlyActivitiesSummary
        {
            public Dictionary<ReportActivityType, int> DurationPerType { get; private set; }

            public MonthlyActivitiesSummary(IEnumerable<Activity> activities)
            {
                // Every type gets a zero entry first, so indexing by any type in the row builders
                // is always valid.
                DurationPerType = new Dictionary<ReportActivityType, int>();

                foreach (var activityType in ReportActivityType.GetAll())
                {
                    DurationPerType.Add(activityType, 0);
                }

                foreach (var activity in activities)
                {
                    // Each activity is classified by ReportActivityType.GetActivityType and its
                    // Duration added to that type.
                    var type = ReportActivityType.GetActivityType(activity);
                    DurationPerType[type] += activity.Duration;
                }
            }

            /// <summary>
            /// Sum over all types, including those with no column in the table.
            /// </summary>
            public int GetMonthlyTotal()
            {
                return DurationPerType.Sum(x => x.Value);
            }
        }
        #endregion

        #region Data Gathering
        /// <summary>
        /// Loads the selected employees and their activities for the snapped period, grouping them
        /// into EmployeeActivities with months in chronological order.
        /// </summary>
        private void FillDictionary()
        {
            var selectedEmployeeGuids = Employees.TypedAnswer.Select(e => e.Id).ToList();

            try
            {
                // The reads run inside one transaction, committed in the finally block even if a
                // read throws.
                DataCommandFactory.Instance.BeginTransaction();

                var employeeList = new EmployeeList();
                employeeList.ReadAll();

                // Restricts all employees to those selected; a selected Id not present in the list
                // yields no entry.
                _employees = employeeList.Where(x => selectedEmployeeGuids.Contains(x.Id)).ToDictionary(x => x.Id);

                var activityFilter = new ActivityFilter
                {
                    FromDate = StartDate.TypedAnswer,
                    ToDate = EndDate.TypedAnswer
                };

                // The filter restricts by date only; employee selection is applied afterwards with
                // the same Id list.
                var relevantActivities =
                    ActivityWithCaseReader.ReadQuery(activityFilter)
                        .Where(x => selectedEmployeeGuids.Contains(x.EmployeeId));

                // Groups by employee, then within each employee by the activity date's year and
                // month, one MonthlyActivitiesSummary per month.
                var employeeActivities = from activity in relevantActivities
                        group activity by activity.EmployeeId
                    into employeeActivity
                        select new EmployeeActivities
                        {
                            EmployeeId = employeeActivity.Key,
                            MonthlyActivities = (from activitiesPerMonth in employeeActivity
                                    group activitiesPerMonth by new { activitiesPerMonth.Date.Year, activitiesPerMonth.Date.Month }
                                    into monthlyActivities
                                    select new ActivitiesPerMonth
                                    {
                                        Year = monthlyActivities.Key.Year,
                                        Month = monthlyActivities.Key.Month,
                                        MonthlyActivitiesSummary = new MonthlyActivitiesSummary(monthlyActivities)
                                    }).OrderBy(w => w.Year).ThenBy(w => w.Month)
                        };

                // Materialized inside the transaction, so the activity read happens before the
                // commit.
                _employeeActivities = employeeActivities.ToList();
            }
            finally
            {
                DataCommandFactory.Instance.CommitTransaction();  
            }
        }
        #endregion
        
    }
}
