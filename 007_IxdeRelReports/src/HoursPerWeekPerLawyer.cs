/*
 * Builds a report that, for each selected employee, shows a table of logged activity durations per
 * week, split into columns by report activity type, and ends with a legend of the types that
 * appeared. ReadData widens the chosen period to whole weeks. It then calls FillDictionary, which
 * reads employees and activities inside a transaction and groups the selected employees'
 * activities by employee and then by week. GenerateDocument relies on that grouped data, so
 * ReadData must run first. FillDocument hides each employee's zero-total types and appends header,
 * weekly, type, total and percentage rows per employee.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataStructure;
using Norlania.Library.DataTypes;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.DataQueryReaders;
using EmployeeList = UriosCommon.BusinessLayer.Entities.Lists.EmployeeList;

namespace IxdeRel.Reports
{
    public class HoursPerWeekPerLawyer : ManagementReportAbstract
    {
        /// <summary>
        /// Holds one employee's weekly summaries and lazily sums them into per-type totals on first
        /// access. The totals are cached, so WeeklyActivities must be fully assigned before
        /// GetVisibleActivityTypes, EmployeeTotals or EmployeeOverall is called; later changes are
        /// not reflected.
        /// </summary>
        private class EmployeeActivities
        {
            public Guid EmployeeId { get; set; }
            public IEnumerable<ActivitiesPerWeek> WeeklyActivities { get; set; }

            private Dictionary<ReportActivityType, int> _durationPerType;
            private bool _durationDataInitialized;

            public EmployeeActivities()
            {
                this.WeeklyActivities = new List<ActivitiesPerWeek>();
                // Seeds every type from GetAll with zero so RetrieveDurationData can use +=
                // without checking for missing keys.
                this._durationPerType = ReportActivityType.GetAll().ToDictionary(
                    e => e,
                    _ => 0
                );
                this._durationDataInitialized = false;
            }

            /// <summary>
            /// Adds each week's per-type durations into _durationPerType only once; for example,
            /// weeks holding 60 and 90 for one type yield 150. The flag stops a second call from
            /// adding the weeks again, which would double every total.
            /// </summary>
            private Dictionary<ReportActivityType, int> RetrieveDurationData()
            {
                if (_durationDataInitialized)
                {
                    return _durationPerType;
                }

                // As assigned in FillDictionary, WeeklyActivities is a deferred OrderBy query, so
                // each enumeration re-runs the week grouping and builds new summaries.
                foreach (ActivitiesPerWeek eaw in WeeklyActivities)
                {
                    foreach (ReportActivityType reportActivityType in ReportActivityType.GetAll())
                    {
                        // The indexer relies on WeeklyActivitiesSummary having seeded every type
                        // from GetAll, so no key is missing here.
                        _durationPerType[reportActivityType] += eaw.WeeklyActivitiesSummary.DurationPerType[reportActivityType];
                    }
                }
                _durationDataInitialized = true;

                return _durationPerType;
            }

            /// <summary>
            /// Types with a nonzero total for this employee, in dictionary order; these become the
            /// employee's table columns. The query is lazy, so callers materialize it to get one
            /// fixed order.
            /// </summary>
            public IEnumerable<ReportActivityType> GetVisibleActivityTypes()
            {
                return this.RetrieveDurationData().Where(x => x.Value != 0).Select(x => x.Key);
            }

            public Dictionary<ReportActivityType, int> EmployeeTotals()
            {
                return RetrieveDurationData();
            }

            /// <summary>
            /// Sum over all types; it feeds the overall total cell and is the denominator of the
            /// percentage row.
            /// </summary>
            public int EmployeeOverall()
            {
                return RetrieveDurationData().Sum(x => x.Value);
            }
        }

        private class ActivitiesPerWeek
        {
            public Week Week { get; set; }
            public WeeklyActivitiesSummary WeeklyActivitiesSummary { get; set; }
        }

        /// <summary>
        /// Per-type duration totals for the activities of a single week.
        /// </summary>
        private class WeeklyActivitiesSummary
        {
            public Dictionary<ReportActivityType, int> DurationPerType { get; private set; }

            /// <summary>
            /// Seeds all types with zero, then adds each activity's Duration to the type
            /// GetActivityType assigns it; two activities of 30 and 45 mapped to one type give 75.
            /// </summary>
            public WeeklyActivitiesSummary (IEnumerable<Activity> activities)
            {
                this.DurationPerType = new Dictionary<ReportActivityType, int>();
                foreach (ReportActivityType activityType in ReportActivityType.GetAll()) 
                {
                    this.DurationPerType.Add(activityType, 0);
                }

                foreach (Activity activity in activities)
                {
                    ReportActivityType activityType = ReportActivityType.GetActivityType(activity);
                    // A type absent from GetAll would make this indexer throw
                    // KeyNotFoundException.
                    DurationPerType[activityType] += activity.Duration;
                }
            }

            public int GetWeeklyTotal()
            {
                return DurationPerType.Sum(x => x.Value);
            }
        }

        /// <summary>
        /// Pixel widths for the week column, each duration column, and the legend's description
        /// column.
        /// </summary>
        private const int _weekColWidth = 70;
        private const int _timeColWidth = 80;
        private const int _legendaDescriptionColWidth = 480;

        /// <summary>
        /// Defaults to January 1 of the current year; ReadData later moves it back to the first day
        /// of that week.
        /// </summary>
        public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime>
        {
            Question = "Vanaf",
            Answer = new DateTime(DateTime.Today.Year, 1, 1),
            QuestionType = QuestionTypeEnum.Date,
        };

        public ReportQuestion<DateTime> EndDate = new ReportQuestion<DateTime>()
        {
            Question = "Tot en met",
            Answer = new DateTime(DateTime.Today.Year, 12, 31),
            QuestionType = QuestionTypeEnum.Date,
        };

        /// <summary>
        /// The selected employees' ids restrict which activities and employees FillDictionary
        /// keeps.
        /// </summary>
        public ReportQuestion<List<Employee>> Employees = new ReportQuestion<List<Employee>>
        {
            Question = "Tijdschrijver(s)",
            QuestionType = QuestionTypeEnum.SelectEmployees,
        };

        /// <summary>
        /// Filled by FillDictionary: grouped activity data per employee, and an id-to-employee map
        /// used for the headings.
        /// </summary>
        private IEnumerable<EmployeeActivities> _employeeActivities { get; set; }
        private Dictionary<Guid, Employee> _employees { get; set; }

        public HoursPerWeekPerLawyer()
        {
            this._title = "Uren: Per week per tijdschrijver";
            this._description = "Dit rapport toont voor elke geselecteerde tijdschrijver een tabel met de gewerkte uren per week." +
                " Per week zijn de uren onderverdeeld naar betalend, toevoeging, insolventie, etc.";
            this._questions = new List<ReportQuestion>
            {
                StartDate,
                EndDate,
                Employees
            };
        }

        protected override void ReadData()
        {
            // Overwrites the answers with the first day of the start's week and the last day of
            // the end's week, so edge weeks count in full and the period paragraph shows the
            // widened range.
            StartDate.Answer = DateTools.GetWeek(StartDate.TypedAnswer).FirstDay;
            EndDate.Answer = DateTools.GetWeek(EndDate.TypedAnswer).LastDay;
            // Starts empty; FillDictionary replaces it with the grouped result.
            this._employeeActivities = new List<EmployeeActivities>();

            FillDictionary();
        }

        protected override void GenerateDocument()
        {
            this._document.Blocks.Add(WpfDocument.ReportParagraphs.DocumentTitle(this._title));
            this._document.Blocks.Add(CreatePeriodParagraph(StartDate.TypedAnswer, EndDate.TypedAnswer));

            FillDocument();
        }

        private void FillDocument()
        {
            Set<ReportActivityType> visibleActivityTypesOverall = new Set<ReportActivityType>();

            foreach (EmployeeActivities employeeActivities in this._employeeActivities)
            {
                // Materialized once so the header, every week row, the type row, the totals and
                // the percentages all use the same columns in the same order.
                IEnumerable<ReportActivityType> visibleActivityTypes = employeeActivities.GetVisibleActivityTypes().ToList();
                visibleActivityTypesOverall.AddRange(visibleActivityTypes);

                // The id comes from activities already filtered to the selected ids; the lookup
                // succeeds only if ReadAll also returned that employee. Employees without
                // activities in the period get no heading or table.
                this._document.Blocks.Add(WpfDocument.ReportParagraphs.H1(this._employees[employeeActivities.EmployeeId].FullName));

                Table employeeTable = CreateNewTable(visibleActivityTypes);

                foreach (ActivitiesPerWeek activitiesPerWeek in employeeActivities.WeeklyActivities)
                {
                    TableRow employeeTableRow = CreateTableRow(activitiesPerWeek, visibleActivityTypes);
                    employeeTable.RowGroups[0].Rows.Add(employeeTableRow);
                }

                // The type-title row repeats the column headings above the totals, followed by the
                // total and percentage rows.
                employeeTable.RowGroups[0].Rows.Add(CreateTypeRow(visibleActivityTypes));
                employeeTable.RowGroups[0].Rows.Add(CreateTotalRow(employeeActivities, visibleActivityTypes));
                employeeTable.RowGroups[0].Rows.Add(CreatePercentageRow(employeeActivities, visibleActivityTypes));        
                this._document.Blocks.Add(employeeTable);
            }

            this._document.Blocks.Add(WpfDocument.ReportParagraphs.H1("Legenda kolommen"));

            // Legend table with two columns, one row per type shown in any employee's table; the
            // Set keeps each type once.
            Table table = new Table
            {
                CellSpacing = 0
            };
            table.RowGroups.Add(new TableRowGroup());
            table.Columns.Add(new TableColumn() { Width = new GridLength(_timeColWidth) });
            table.Columns.Add(new TableColumn() { Width = new GridLength(_legendaDescriptionColWidth) });

            foreach (ReportActivityType activityType in visibleActivityTypesOverall)
            {
                TableRow tr = new TableRow();

                tr.Cells.Add(new TableCell(WpfDocument.ReportParagraphs.StandardBold(activityType.ColumnTitle)));
                tr.Cells.Add(new TableCell(WpfDocument.ReportParagraphs.Standard(activityType.ColumnDescription)));

                table.RowGroups[0].Rows.Add(tr);
            }

            this._document.Blocks.Add(table);
        }

        /// <summary>
        /// Bold row with the employee's total per visible type and the overall total in the last
        /// column.
        /// </summary>
        private TableRow CreateTotalRow(EmployeeActivities employeeActivities, IEnumerable<ReportActivityType> visibleActivityTypes)
        {
            TableRow totalRow = new TableRow();
            totalRow.Cells.Add(new TableCell(WpfDocument.ReportParagraphs.StandardBold("Totaal")));

            Dictionary<ReportActivityType, int> employeeTotals = employeeActivities.EmployeeTotals();
            foreach (ReportActivityType activityType in visibleActivityTypes)
            {
                totalRow.Cells.Add(new TableCell(WpfDocument.ReportParagraphs.StandardBoldAlignedRight(GlobalMethods.FormatDuration(employeeTotals[activityType]))));
            }
            totalRow.Cells.Add(new TableCell(WpfDocument.ReportParagraphs.StandardBoldAlignedRight(GlobalMethods.FormatDuration(employeeActivities.EmployeeOverall()))));

            return totalRow;
        }

        /// <summary>
        /// The leading empty cell sits under the week column; no cell is added under the total
        /// column. Each share is type total divided by overall, rounded to three decimals, so 150
        /// of 450 gives 0.333.
        /// </summary>
        private TableRow CreatePercentageRow(EmployeeActivities employeeActivities, IEnumerable<ReportActivityType> visibleActivityTypes)
        {
            TableRow row = new TableRow();
            row.Cells.Add(new TableCell());

            Dictionary<ReportActivityType, int> employeeTotals = employeeActivities.EmployeeTotals();
            int employeeTotal = employeeActivities.EmployeeOverall();
            foreach (ReportActivityType activityType in visibleActivityTypes)
            {
                decimal percentage = 0;
                // A zero overall leaves the share at 0 instead of dividing by zero.
                if (employeeTotal > 0)
                {
                    percentage = decimal.Round(decimal.Divide(employeeTotals[activityType], employeeTotal), 3); 
                }
                row.Cells.Add(new TableCell(WpfDocument.ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.PercentageWithoutDecimalsToPrintableString(percentage))));
            }

            return row;
        }

        /// <summary>
        /// Repeats the column titles below the week rows, with a line above, so the totals beneath
        /// are labelled.
        /// </summary>
        private TableRow CreateTypeRow(IEnumerable<ReportActivityType> visibleActivityTypes)
        {
            TableRow typesRow = new TableRow();
            typesRow.Cells.Add(new TableCell());
            foreach (ReportActivityType reportActivityType in visibleActivityTypes)
            {
                typesRow.Cells.Add(new TableCell(
                    WpfDocument.ReportParagraphs.StandardBoldAlignedRight(reportActivityType.ColumnTitle)));
            }
            typesRow.Cells.Add(new TableCell(WpfDocument.ReportParagraphs.StandardBoldAlignedRight("Totaal")));
            WpfDocument.Elements.SetTopLine(typesRow);

            return typesRow;
        }

        /// <summary>
        /// One row per week: the Week's string form, its duration for each visible type, then its
        /// total over all types.
        /// </summary>
        private TableRow CreateTableRow(ActivitiesPerWeek activitiesPerWeek, IEnumerable<ReportActivityType> visibleActivityTypes)
        {
            TableRow employeeTableRow = new TableRow();
            employeeTableRow.Cells.Add(new TableCell(WpfDocument.ReportParagraphs.Standard($"{activitiesPerWeek.Week}")));

            foreach (ReportActivityType visibleActivityType in visibleActivityTypes)
            {
                employeeTableRow.Cells.Add(new TableCell(WpfDocument.ReportParagraphs.StandardAlignedRight(
                    GlobalMethods.FormatDuration(activitiesPerWeek.WeeklyActivitiesSummary.DurationPerType[visibleActivityType]))));
            }

            employeeTableRow.Cells.Add(new TableCell(WpfDocument.ReportParagraphs.StandardAlignedRight(
                GlobalMethods.FormatDuration(activitiesPerWeek.WeeklyActivitiesSummary.GetWeeklyTotal()))));

            return employeeTableRow;
        }

        /// <summary>
        /// Columns are the week column, one per visible type and the total column. Every row
        /// builder must add cells in this order to stay aligned with these columns.
        /// </summary>
        private Table CreateNewTable(IEnumerable<ReportActivityType> visibleActivityTypes)
        {
            Table table = new Table
            {
                CellSpacing = 0
            };
            TableRow firstRow = new TableRow();

            table.RowGroups.Add(new TableRowGroup());
            table.Columns.Add(new TableColumn() { Width = new GridLength(_weekColWidth) });
            firstRow.Cells.Add(new TableCell(WpfDocument.ReportParagraphs.StandardBold("Week")));

            foreach (ReportActivityType reportActivityType in visibleActivityTypes)
            {
                table.Columns.Add(new TableColumn() { Width = new GridLength(_timeColWidth) });
                firstRow.Cells.Add(new TableCell(WpfDocument.ReportParagraphs.StandardBoldAlignedRight(
                    reportActivityType.ColumnTitle)));
            }

            table.Columns.Add(new TableColumn() { Width = new GridLength(_timeColWidth) });
            firstRow.Cells.Add(new TableCell(WpfDocument.ReportParagraphs.StandardBoldAlignedRight(
                "Totaal")));
            // The bottom line separates the header from the week rows.
            WpfDocument.Elements.SetBottomLine(firstRow);

            table.RowGroups[0].Rows.Add(firstRow);

            return table;
        }

        /// <summary>
        /// Reads all employees and the activities in the widened period inside one transaction and
        /// builds _employees and _employeeActivities from the selected ids.
        /// </summary>
        private void FillDictionary()
        {
            // An empty selection gives an empty id list, so no employee and no activity is kept.
            List<Guid> selectedEmployeeGuids = this.Employees.TypedAnswer.Select(e => e.Id).ToList();

            try
            {   
                DataCommandFactory.Instance.BeginTransaction();
                EmployeeList allEmployees = new EmployeeList();
                allEmployees.ReadAll();
                this._employees = allEmployees.Where(x => selectedEmployeeGuids.Contains(x.Id))
                    .ToDictionary(x => x.Id);

                ActivityFilter activityFilter = new ActivityFilter()
                {
                    FromDate = this.StartDate.TypedAnswer,
                    ToDate = this.EndDate.TypedAnswer
                };
                // The filter limits activities by date; the employee restriction is then applied
                // in memory.
                IEnumerable<Activity> allActivities = ActivityWithCaseReader.ReadQuery(activityFilter)
                    .Where(x => selectedEmployeeGuids.Contains(x.EmployeeId));

                // Groups by employee and then by the week containing each activity's date, with
                // weeks ascending; weeks without activities produce no row. Only the outer list is
                // materialized.
                this._employeeActivities = allActivities
                    .GroupBy(activity => activity.EmployeeId)
                    .Select(employeeActivity => new EmployeeActivities
                    {
                        EmployeeId = employeeActivity.Key,
                        WeeklyActivities = employeeActivity
                            .GroupBy(a => DateTools.GetWeek(a.Date)).Select(activitiesPerWeek => new ActivitiesPerWeek
                            {
                                Week = activitiesPerWeek.Key,
                                WeeklyActivitiesSummary = new WeeklyActivitiesSummary(activitiesPerWeek)
                            })
                            .OrderBy(w=>w.Week),
                    })
                    .ToList();
            }
            finally
            {
                // Runs even when a read throws, and the exception still propagates to the caller.
                DataCommandFactory.Instance.CommitTransaction();
            }
        }
    }
}
