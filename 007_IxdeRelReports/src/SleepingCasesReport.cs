/*
 * Builds a report of cases whose most recent non-deleted activity is older than a chosen number of
 * days, limited to the selected phases and case owners. ReadData runs one grouped query and keeps
 * the rows in _sleepingCases, so it must run before GenerateDocument; otherwise the field is still
 * null. GenerateDocument turns those rows into a dated title and two stacked column charts. It
 * then adds a heading per phase, a subheading per owner and a table per owner. The answers to the
 * three report questions drive both the query filter and the lookups that name phases and owners.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Documents;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    public class SleepingCasesReport : ManagementReportAbstract
    {
        /// <summary>
        /// One entry per case returned by the query, in the query's ordering by last activity;
        /// GroupBy keeps that order inside each phase and owner table.
        /// </summary>
        private IEnumerable<SleepingCase> _sleepingCases;

        /// <summary>
        /// The cutoff is today minus this many days, so the default of 30 lists cases with no
        /// activity in roughly the last month.
        /// </summary>
        public ReportQuestion<int> NumberOfDays = new ReportQuestion<int>
                                                  { 
                                                      Answer = 30,
                                                      Question = "Aantal dagen dat niet gewerkt is in dit dossier",
                                                      QuestionType = QuestionTypeEnum.Integer
                                                  };

        /// <summary>
        /// Each selected phase's Number filters the query and is later matched against
        /// SleepingCase.CasePhase to find the heading name.
        /// </summary>
        public ReportQuestion<List<Phase>> CasePhase = new ReportQuestion<List<Phase>>
                                                       {
                                                           Question = "Fase",
                                                           QuestionType = QuestionTypeEnum.CasePhase
                                                       };

        /// <summary>
        /// Selected owners filter the query and each gets one series in both charts, even when they
        /// have no sleeping cases.
        /// </summary>
        public ReportQuestion<List<Employee>> Employees = new ReportQuestion<List<Employee>>
                                                          {
                                                              Question = "Dossiereigenaar",
                                                              QuestionType = QuestionTypeEnum.SelectEmployees
                                                          };

        public SleepingCasesReport()
        {
            _title = "Dossier: Slapende dossiers";
            _description = @"Toont dossiers waarin langere tijd geen tijd is geschreven. Dit rapport kan gebruikt worden voor het bewaken van de voortgang en/of archiveren.";

            // The order of this list is the order the questions are presented in.
            _questions = new List<ReportQuestion>
                         {
                             NumberOfDays,
                             CasePhase,
                             Employees
                         };
        }

        protected override void ReadData()
        {
            _sleepingCases = GetSleepingCases();
        }

        protected override void GenerateDocument()
        {
            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title + " " + DateTools.ToLongDutchDate(DateTime.Today, false)));

            // The per-phase chart is added even when no cases are found; every series then holds
            // zero counts.
            _document.Blocks.Add(new BlockUIContainer(CreateStackedColumnChart(GetChartDataTotalCasesPerPhase())));
            
            // The per-month chart takes Min and Max over the cases, which throw on an empty
            // sequence, so it is skipped when nothing was found.
            if (_sleepingCases.Any())
            {
                _document.Blocks.Add(new BlockUIContainer(CreateStackedColumnChart(GetChartDataTotalCasesPerMonth())));
            }

            // Phases are emitted in ascending phase number; owners within a phase appear in the
            // order their first case occurs in the query result.
            foreach (var casesPerPhase in _sleepingCases.GroupBy(activity => activity.CasePhase).OrderBy(group => group.Key))
            {
                int phaseNumber = casesPerPhase.Key;

                // Single throws if no selected phase has this number or if two do. The query only
                // returns cases in the selected phases, so a match exists unless the answer holds
                // duplicates.
                Phase phase = CasePhase.TypedAnswer.Single(phs => phs.Number == phaseNumber);

                _document.Blocks.Add(ReportParagraphs.H1(phase.Name.CapitalizeFirstLetter()));

                foreach (var casesPerEmployee in casesPerPhase.GroupBy(activity => activity.EmployeeGuid))
                {
                    Guid employeeGuid = casesPerEmployee.Key;

                    // As with phases, the query's owner filter guarantees a match, but Single
                    // throws if the same employee Id appears twice in the answer.
                    var employee = Employees.TypedAnswer.Single(emp => employeeGuid == emp.Id);

                    _document.Blocks.Add(ReportParagraphs.H2(employee.FullName));

                    var table = CreateNewTable();

                    foreach (SleepingCase sleepingCase in casesPerEmployee)
                    {
                        var row = new TableRow();

                        row.Cells.Add(new TableCell(ReportParagraphs.Standard(sleepingCase.CaseNumber)));
                        row.Cells.Add(new TableCell(ReportParagraphs.Standard(sleepingCase.CaseName)));
                        row.Cells.Add(new TableCell(ReportParagraphs.Standard(sleepingCase.FirstActivity.ToShortDutchDate())));
                        row.Cells.Add(new TableCell(ReportParagraphs.Standard(sleepingCase.LastActivity.ToShortDutchDate())));
                        // TimeSpan.Days gives whole days, so a last activity ten and a half days
                        // ago shows as 10.
                        row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight((DateTime.Today - sleepingCase.LastActivity).Days.ToString())));

                        table.RowGroups[0].Rows.Add(row);
                    }

                    // Every owner group holds at least one case, so the last row is always a data
                    // row and never the header.
                    table.RowGroups[0].Rows.Last().SetBottomLine();

                    _document.Blocks.Add(table);
                }
            }
        }

        /// <summary>
        /// Creates a five-column table whose first row group starts with a header row; callers
        /// append data rows to RowGroups[0] after it. Only the day-count header is right-aligned,
        /// matching the StandardAlignedRight cells below it.
        /// </summary>
        private Table CreateNewTable()
        {
            var ret = new Table
                      {
                          CellSpacing = 0
                      };

            var row = new TableRow();

            ret.RowGroups.Add(new TableRowGroup());

            ret.Columns.Add(new TableColumn { Width = new GridLength(100) });
            row.Cells.Add(CreateHeaderCell("Dossiernr", false));

            ret.Columns.Add(new TableColumn { Width = new GridLength(250) });
            row.Cells.Add(CreateHeaderCell("Dossiernaam", false));

            ret.Columns.Add(new TableColumn { Width = new GridLength(100) });
            row.Cells.Add(CreateHeaderCell("Eerste tijdregel", false));

            ret.Columns.Add(new TableColumn { Width = new GridLength(100) });
            row.Cells.Add(CreateHeaderCell("Laatste tijdregel", false));

            ret.Columns.Add(new TableColumn { Width = new GridLength(50) });
            row.Cells.Add(CreateHeaderCell("Aantal dagen", true));

            ret.RowGroups[0].Rows.Add(row);
            ret.CellSpacing = 0;
            return ret;
        }

        private IEnumerable<SleepingCase> GetSleepingCases()
        {
            // Cutoff date. For example, with 30 days the query keeps a case only when its latest
            // activity date lies before the day 30 days back from today.
            DateTime startTimeospentDate = DateTime.Today.AddDays(-1 * NumberOfDays.TypedAnswer);

            var result = new List<SleepingCase>();

            using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                // Both tables are listed and joined by the ActivitiesCaseGUID=CasesGUID condition,
                // so a case without any non-deleted activity never appears.
                select.TableName = "Activities," +
                                   "Cases";

                select.AddField("ActivitiesCaseGUID");
                select.AddField("CasesDefaultLawyerGUID");
                select.AddField("CasesNumber");
                select.AddField("CasesName");
                select.AddField("CasesPhase");

                select.Where.AddWhere("ActivitiesIsDeleted", false);
                select.Where.AddWhere("CasesIsDeleted", false);
                // Both this filter and the phase filter take a sequence of values from the
                // question answers.
                select.Where.AddWhere("CasesDefaultLawyerGuid", Employees.TypedAnswer.Select(employee => employee.Id));
                select.Where.AddWhere("CasesPhase", CasePhase.TypedAnswer.Select(phase => phase.Number));
                select.Where.AddWhere("ActivitiesCaseGUID=CasesGUID");

                // The HAVING clause tests the latest activity per grouped case, not single rows,
                // so one recent activity is enough to keep a case out of the report.
                select.Having.AddWhere("MAX(ActivitiesDate)", startTimeospentDate, DbFieldComparer.LesserThan);

                // The aggregates are read back below as MinOfActivitiesDate and
                // MaxOfActivitiesDate, and the ordering refers to the same alias.
                select.AddMin("ActivitiesDate");
                select.AddMax("ActivitiesDate");

                select.AddOrderByField("MaxOfActivitiesDate");

                // Grouping by every selected case column yields one row per case with its first
                // and last activity dates.
                select.AddGroupByField("ActivitiesCaseGUID");
                select.AddGroupByField("CasesDefaultLawyerGUID");
                select.AddGroupByField("CasesNumber");
                select.AddGroupByField("CasesName");
                select.AddGroupByField("CasesPhase");

                select.Execute();

                while (select.Read())
                {
                    result.Add(new SleepingCase
                               {
                                   CaseName = select.GetString("CasesName"),
                                   CaseNumber = select.GetString("CasesNumber"),
                                   FirstActivity = select.GetDateTime("MinOfActivitiesDate"),
                                   LastActivity = select.GetDateTime("MaxOfActivitiesDate"),
                                   EmployeeGuid = select.GetGuid("CasesDefaultLawyerGUID"),
                                   CasePhase = select.GetInteger("CasesPhase")
                               });
                }
            }

            return result;
        }

        /// <summary>
        /// One series per selected owner, each keyed by capitalised phase name in phase-number
        /// order. Zero counts are kept so all series share the same categories. Dictionary.Add
        /// throws if two selected phases give the same capitalised name.
        /// </summary>
        private SeriesDefinition[] GetChartDataTotalCasesPerPhase()
        {
            var result = new List<SeriesDefinition>();

            foreach (Employee employee in Employees.TypedAnswer)
            {
                var collection = new Dictionary<string, int>();

                foreach (Phase phase in CasePhase.TypedAnswer.OrderBy(phase => phase.Number))
                {
                    collection.Add(phase.Name.CapitalizeFirstLetter(), _sleepingCases.Count(sleepingCase => sleepingCase.CasePhase == phase.Number && sleepingCase.EmployeeGuid == employee.Id));
                }

                var series = new SeriesDefinition
                             {
                                 Title = employee.FullName,
                                 IndependentValueBinding = new Binding("Key"),
                                 DependentValueBinding = new Binding("Value"),
                                 ItemsSource = collection
                             };
                result.Add(series);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Buckets cases by the month of their last activity, from the month of the earliest last
        /// activity through the month of the latest. Months without cases get a zero count. For
        /// example, if the earliest falls on the 17th of one month and the latest lies two months
        /// later, the loop starts on the 1st of the first month and produces three buckets.
        /// </summary>
        private SeriesDefinition[] GetChartDataTotalCasesPerMonth()
        {
            var result = new List<SeriesDefinition>();

            DateTime firstDate = _sleepingCases.Min(sleepingCase => sleepingCase.LastActivity);
            DateTime lastDate = _sleepingCases.Max(sleepingCase => sleepingCase.LastActivity);

            foreach (Employee employee in Employees.TypedAnswer)
            {
                var collection = new Dictionary<string, int>();
                var month = new DateTime(firstDate.Year, firstDate.Month, 1);
                while (month <= lastDate)
                {
                    DateTime nextMonth = month.AddMonths(1);
                    // Each bucket counts cases with LastActivity on or after the first of the
                    // month and before the first of the next month, so no case falls into two
                    // buckets.
                    collection.Add($"{month.Month.GetShortDutchMonthName()} {month.Year}",
                        _sleepingCases.Count(sleepingCase => sleepingCase.EmployeeGuid == employee.Id && sleepingCase.LastActivity >= month && sleepingCase.LastActivity < nextMonth));
                    month = nextMonth;
                }

                var series = new SeriesDefinition
                             {
                                 Title = employee.FullName,
                                 IndependentValueBinding = new Binding("Key"),
                                 DependentValueBinding = new Binding("Value"),
                                 ItemsSource = collection
                             };
                result.Add(series);
            }

            return result.ToArray();
        }

        /// <summary>
        /// One query row. CasePhase holds the phase number that GenerateDocument matches against
        /// the selected phases, and EmployeeGuid is the case's default owner.
        /// </summary>
        internal class SleepingCase
        {
            public string CaseNumber { get; set; }
            public string CaseName { get; set; }
            public DateTime FirstActivity { get; set; }
            public DateTime LastActivity { get; set; }
            public Guid EmployeeGuid { get; set; }
            public int CasePhase { get; set; }
        }
    }
}
