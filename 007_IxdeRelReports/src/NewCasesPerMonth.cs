/*
 * Counts new cases per month, taking the earliest non-deleted activity date of each non-deleted
 * case as its start date. ReadData runs one grouped query that returns each case with its default
 * lawyer and minimum activity date, then groups those rows by year, month and lawyer into
 * _casesPerMonthAndEmployee. GenerateDocument writes a title, an overall section when more than
 * one lawyer has data from the start year on, and a section per selected employee; each section
 * has a grouped column chart over a year-by-month table, and employee sections can add case lists
 * for this and last month. All builders read the grouped list, so it must be filled before the
 * document is generated, and _chartData is reset per section and filled while rows are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Documents;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using IxdeRel.WpfDocument;
using Activity = UriosCommon.BusinessLayer.Entities.Activity;
using Case = UriosCommon.BusinessLayer.Entities.Case;

namespace IxdeRel.Reports
{
    public class NewCasesPerMonth : ManagementReportAbstract
    {
        /// <summary>
        /// Holds the cases of one employee whose start date falls in one calendar month; Count is
        /// derived from the list, so it always matches the cases held.
        /// </summary>
        public class CasesPerMonthAndEmployee
        {
            public Guid EmployeeId { get; set; }

            public int Year { get; set; }

            public int Month { get; set; }

            public int Count => CaseIdsWithStartDate.Count();

            public List<CaseStarted> CaseIdsWithStartDate { get; set; } = new List<CaseStarted>();
        }

        public class CaseStarted
        {
            public Guid CaseId { get; set; }
            public DateTime StartDate { get; set; }
            public Guid EmployeeId { get; set; }
        }

        /// <summary>
        /// Filled by ReadData with at most one entry per year, month and employee, because
        /// AddToListOfCasesPerMonthAndEmployee reuses an existing entry for the same key; it holds
        /// every lawyer found, not only the selected employees.
        /// </summary>
        List<CasesPerMonthAndEmployee> _casesPerMonthAndEmployee { get; set; }

        /// <summary>
        /// Defaults to five years before today's year, so a run in year N starts at N - 5.
        /// </summary>
        public ReportQuestion<int> StartYear = new ReportQuestion<int> { Question = "Begin bij jaar", QuestionType = QuestionTypeEnum.Integer, Answer = DateTime.Today.Year -5 };
        public ReportQuestion<List<Employee>> Employees = new ReportQuestion<List<Employee>> { Question = "Dossiereigenaar", QuestionType = QuestionTypeEnum.SelectEmployees };
        public ReportQuestion<bool> SpecificationThisAndLastMonth = new ReportQuestion<bool> { Question = "Lijst van dossiers deze en vorige maand", QuestionType = QuestionTypeEnum.YesNo, Answer = true };

        /// <summary>
        /// Series of the chart being built; replaced at the start of each section and extended by
        /// each year row, giving one series per year.
        /// </summary>
        List<SeriesDefinition> _chartData;

        public NewCasesPerMonth()
        {
            _title = "Dossier: Nieuwe dossiers per maand";
            _description = "Dit rapport toont op basis van de eerste tijdregel in een dossier hoeveel nieuwe dossiers er per maand zijn aangenomen.";

            _questions = new List<ReportQuestion>
            {
                StartYear,
                Employees,
                SpecificationThisAndLastMonth
            };
        }

        protected override void ReadData()
        {
            _casesPerMonthAndEmployee = GetCasesPerMonthAndEmployeeList();
        }

        protected override void GenerateDocument()
        {
            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
            FillDocument();
        }

        private void FillDocument()
        {
            // Counts distinct lawyers across all data from the start year on, including unselected
            // ones, so the total section can appear even when only one employee is selected.
            if (NumberOfEmployeesWithData() > 1)
            {
                AddTotalTableAndChart();
            }

            // Employee sections are written in order of DateFirstOath.
            foreach (var employee in Employees.TypedAnswer.OrderBy(data=>data.DateFirstOath))
            {
                AddTableAndChartForEmployee(employee);
            }
        }

        private int NumberOfEmployeesWithData()
        {
            return _casesPerMonthAndEmployee.Where(data => data.Year >= StartYear.TypedAnswer).Select(data => data.EmployeeId).Distinct().Count();
        }

        private void AddTotalTableAndChart()
        {
            var table = CreateYearTableWithColumnsPerMonth();
            _chartData = new List<SeriesDefinition>();

            _document.Blocks.Add(ReportParagraphs.H1("Totaal"));
            _document.Blocks.Add(ReportParagraphs.Standard(
                "Het totaal kan groter zijn dan de optelling van onderstaande tabellen omdat het totaal ook dossiers omvat van niet-aangevinkte medewerkers waaronder oud-medewerkers."));

            // One row and one chart series per year, from FirstYear through the current year
            // inclusive.
            for (int year = FirstYear(); year <= ThisYear(); year++)
            {
                TableRow row = CreateTotalYearRow(year);
                table.RowGroups[0].Rows.Add(row);
            }

            // If the start year lies after the current year, no year rows are added and the header
            // row is the one that gets the bottom line.
            table.RowGroups[0].Rows.Last().SetBottomLine();

            // Must follow the loop, because the row builders fill _chartData as they go; the chart
            // is placed above its table.
            _document.Blocks.Add(new BlockUIContainer(CreateGroupedColumnChart(_chartData.ToArray())));

            _document.Blocks.Add(table);
        }

        private void AddTableAndChartForEmployee(Employee employee)
        {
            var table = CreateYearTableWithColumnsPerMonth();
            _chartData = new List<SeriesDefinition>();

            _document.Blocks.Add(ReportParagraphs.H1(employee.FullName));

            for (int year = FirstYear(); year <= ThisYear(); year++)
            {
                TableRow row = CreateYearRow(year, employee.Id);
                table.RowGroups[0].Rows.Add(row);
            }

            table.RowGroups[0].Rows.Last().SetBottomLine();

            _document.Blocks.Add(new BlockUIContainer(CreateGroupedColumnChart(_chartData.ToArray())));

            _document.Blocks.Add(table);
            
            // The second call passes the previous month; AddMonths(-1) turns January into December
            // of the previous year.
            AddSpecificationTable(DateTime.Today, employee.Id);
            AddSpecificationTable(DateTime.Today.AddMonths(-1), employee.Id);
        }

        private void AddSpecificationTable(DateTime date, Guid employeeId)
        {
            AddSpecificationTable(date.Year, date.Month, employeeId);
        }

        private void AddSpecificationTable(int year, int month, Guid employeeId)
        {
            // Both calls from AddTableAndChartForEmployee pass through here, so switching the
            // question off drops both lists.
            if(!SpecificationThisAndLastMonth.TypedAnswer) return;

            // SingleOrDefault cannot meet duplicates because entries are unique per year, month
            // and employee; the result is null when that month has no entry.
            var casesThisAndLastMonth = _casesPerMonthAndEmployee.SingleOrDefault(data => data.Year == year && data.Month == month && data.EmployeeId == employeeId)?.CaseIdsWithStartDate;
            
            if(casesThisAndLastMonth == null || !casesThisAndLastMonth.Any()) return;

            _document.Blocks.Add(ReportParagraphs.H2($"{DateTools.GetMonthName(month)} {year}"));

            var table = CreateSpecificationTable();

            // Case details for all listed IDs are loaded in one read and keyed by Id for the row
            // loop below.
            var casesData = new CaseList();
            casesData.ReadList(new CaseFilter
            {
                CaseIds = casesThisAndLastMonth.Select(data => data.CaseId)
            });

            var casesDictionary = casesData.ToDictionary(data => data.Id);

            // Newest start date first.
            foreach (var caseStarted in casesThisAndLastMonth.OrderByDescending(data => data.StartDate))
            {
                var row = new TableRow();
                var caseData = casesDictionary[caseStarted.CaseId];
                row.Cells.Add(new TableCell(ReportParagraphs.Standard(caseStarted.StartDate.ToShortDutchDate())));
                row.Cells.Add(new TableCell(ReportParagraphs.Standard(caseData.Number)));
                row.Cells.Add(new TableCell(ReportParagraphs.Standard(caseData.Name)));
                table.RowGroups[0].Rows.Add(row);
            }

            table.RowGroups[0].Rows.Last().SetBottomLine();

            _document.Blocks.Add(table);
        }

        private int FirstYear()
        {
            // Without any data the table simply starts at the answered start year.
            if (!_casesPerMonthAndEmployee.Any()) return StartYear.TypedAnswer;

            // Starts at the later of the answered year and the oldest year in the data; if the
            // answer lies five years back but the oldest case is three years back, rows begin
            // three years back.
            return Math.Max(StartYear.TypedAnswer, _casesPerMonthAndEmployee.Min(data => data.Year));
        }

        private int ThisYear()
        {
            return DateTime.Today.Year;
        }

        TableRow CreateTotalYearRow(int year)
        {
            TableRow row = new TableRow();
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(year.ToString())));
            // Each year gets its own series titled with the year; its items are month-name/count
            // pairs read through the Key and Value bindings.
            _chartData.Add(new SeriesDefinition
            {
                Title = year,
                IndependentValueBinding = new Binding("Key"),
                DependentValueBinding = new Binding("Value"),
                ItemsSource = new List<KeyValuePair<string, int>>()
            });

            // Casts back to the list just created so the month loop can append to it.
            var chart = (List<KeyValuePair<string, int>>)_chartData.Last().ItemsSource;

            for (int month = 1; month <= 12; month++)
            {
                // Sums over all lawyers, including those not selected, which is why the total can
                // exceed the employee tables.
                var casesInMonth = _casesPerMonthAndEmployee.Where(data => data.Year == year && data.Month == month).Sum(data => data.Count);
                chart.Add(new KeyValuePair<string, int>(DateTools.GetShortDutchMonthName(month), casesInMonth));
                // A zero month is left blank in the table but still plotted as 0 in the chart.
                row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(casesInMonth > 0 ? casesInMonth.ToString() : string.Empty)));
            }

            // Year total comes from a separate sum over all months of that year, which equals the
            // twelve cells added above.
            row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(GetTotalByYear(year).ToString())));

            return row;
        }

        TableRow CreateYearRow(int year, Guid employeeId)
        {
            TableRow row = new TableRow();
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(year.ToString())));
            _chartData.Add(new SeriesDefinition
            {
                Title = year,
                IndependentValueBinding = new Binding("Key"),
                DependentValueBinding = new Binding("Value"),
                ItemsSource = new List<KeyValuePair<string, int>>()
            });

            var chart = (List<KeyValuePair<string, int>>)_chartData.Last().ItemsSource;

            for (int month = 1; month <= 12; month++)
            {
                // Same as the total row, but only entries of this employee are summed.
                var casesInMonth = _casesPerMonthAndEmployee.Where(data => data.Year == year && data.Month == month && data.EmployeeId == employeeId).Sum(data => data.Count);
                chart.Add(new KeyValuePair<string, int>(DateTools.GetShortDutchMonthName(month), casesInMonth));
                row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(casesInMonth > 0 ? casesInMonth.ToString() : string.Empty)));
            }

            row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(GetTotalByYearByEmployee(year, employeeId).ToString())));

            return row;
        }

        /// <summary>
        /// Builds the header and 14 columns: year (80), twelve months (40 each) and total (65); the
        /// twelve month columns match the twelve cells each year row adds.
        /// </summary>
        private Table CreateYearTableWithColumnsPerMonth()
        {
            Table table = new Table {CellSpacing = 0};
            TableRow headerRow = new TableRow();
            table.RowGroups.Add(new TableRowGroup());

            table.Columns.Add(new TableColumn { Width = new GridLength(80) });
            headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Jaar")));

            for (int month = 1; month <= 12; month++)
            {
                table.Columns.Add(new TableColumn { Width = new GridLength(40) });
                headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(DateTools.GetShortDutchMonthName(month).CapitalizeFirstLetter())));
            }

            table.Columns.Add(new TableColumn { Width = new GridLength(65) });
            headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Totaal")));

            headerRow.SetBottomLine();
            table.RowGroups[0].Rows.Add(headerRow);

            table.CellSpacing = 0;

            return table;
        }

        /// <summary>
        /// Three columns matching the start date, case number and case name cells added per case in
        /// AddSpecificationTable.
        /// </summary>
        private Table CreateSpecificationTable()
        {
            Table table = new Table { CellSpacing = 0 };
            TableRow headerRow = new TableRow();
            table.RowGroups.Add(new TableRowGroup());

            table.Columns.Add(new TableColumn { Width = new GridLength(100) });
            headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Startdatum")));
            table.Columns.Add(new TableColumn { Width = new GridLength(100) });
            headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Dossiernr")));
            table.Columns.Add(new TableColumn { Width = new GridLength(425) });
            headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Dossiernaam")));

            headerRow.SetBottomLine();
            table.RowGroups[0].Rows.Add(headerRow);
            return table;
        }

        /// <summary>
        /// Sums the counts of one employee over all years, ignoring the start year.
        /// </summary>
        private int GetTotalsOverallByEmployee(Guid employeeId)
        {
            return _casesPerMonthAndEmployee.Where(data => data.EmployeeId == employeeId).Sum(data => data.Count);
        }

        /// <summary>
        /// Sums the counts of all entries over all years and lawyers.
        /// </summary>
        private int GetTotalsOverall()
        {
            return _casesPerMonthAndEmployee.Sum(data => data.Count);
        }
        
        /// <summary>
        /// Used for the total cell of an employee's year row.
        /// </summary>
        private int GetTotalByYearByEmployee(int year, Guid employeeId)
        {
            return _casesPerMonthAndEmployee.Where(data => data.Year == year && data.EmployeeId == employeeId).Sum(data => data.Count);
        }

        /// <summary>
        /// Used for the total cell of a row in the overall table.
        /// </summary>
        private int GetTotalByYear(int year)
        {
            return _casesPerMonthAndEmployee.Where(data => data.Year == year).Sum(data => data.Count);
        }

        private List<CasesPerMonthAndEmployee> GetCasesPerMonthAndEmployeeList()
        {
            // The transaction is committed in the finally block, so it is closed even when the
            // query or reading throws.
            DataCommandFactory.Instance.BeginTransaction();

            var casesWithStartDate = new List<CaseStarted>();

            try
            {
                using (var selectCommand = DataCommandFactory.Instance.GetSelectDataCommand())
                {
                    // Activities and Cases are listed together and joined through the condition
                    // added below.
                    selectCommand.TableName = "Activities,Cases";
                    
                    selectCommand.AddField("ActivitiesCaseGUID");
                    selectCommand.AddField("CasesDefaultLawyerGUID");
                    
                    // Deleted activities and deleted cases are both left out, so a case whose
                    // activities are all deleted gets no start date.
                    selectCommand.Where.AddWhere("ActivitiesIsDeleted", false);
                    selectCommand.Where.AddWhere("CasesIsDeleted", false);

                    selectCommand.Where.AddWhere("ActivitiesCaseGUID=CasesGUID");

                    // Grouping by case and default lawyer gives one row per case with its earliest
                    // activity date, read back below under the column name MinOfActivitiesDate.
                    selectCommand.AddMin("ActivitiesDate");
                    selectCommand.AddGroupByField("ActivitiesCaseGUID");
                    selectCommand.AddGroupByField("CasesDefaultLawyerGUID");

                    selectCommand.Execute();

                    while (selectCommand.Read())
                    {
                        casesWithStartDate.Add(new CaseStarted()
                        {
                            CaseId = selectCommand.GetGuid("ActivitiesCaseGUID"),
                            StartDate = selectCommand.GetDateTime("MinOfActivitiesDate"),
                            EmployeeId = selectCommand.GetGuid("CasesDefaultLawyerGUID")
                        });
                    }
                }
            }
            finally
            {
                DataCommandFactory.Instance.CommitTransaction();
            }

            // Grouping happens in memory after the transaction is committed.
            return FromListOfCaseStartedToListOfCasesPerMonthAndEmployee(casesWithStartDate);
        }

        /// <summary>
        /// Turns the flat list of started cases into per-month, per-lawyer entries, one case at a
        /// time.
        /// </summary>
        private List<CasesPerMonthAndEmployee> FromListOfCaseStartedToListOfCasesPerMonthAndEmployee(List<CaseStarted> casesWithStartDate)
        {
            var outputList = new List<CasesPerMonthAndEmployee>();

            foreach (var caseIdWithDate in casesWithStartDate)
            {
                AddToListOfCasesPerMonthAndEmployee(outputList, caseIdWithDate);
            }
            
            return outputList;
        }

        private void AddToListOfCasesPerMonthAndEmployee(List<CasesPerMonthAndEmployee> dataModel, CaseStarted input)
        {
            // we hebben de eerste datum van een activiteit in de tijdregel
            var year = input.StartDate.Year;
            var month = input.StartDate.Month;
            var employeeId = input.EmployeeId;

            // Looks up the entry for this year, month and lawyer and creates it on the first case,
            // keeping the key unique; for example, two cases of one lawyer starting in the same
            // month end up in one entry with Count 2.
            var existingMonthCount = dataModel.SingleOrDefault(data => data.Year == year && data.Month == month && data.EmployeeId == employeeId);
            if (existingMonthCount == null)
            {
                existingMonthCount = new CasesPerMonthAndEmployee { Year = year, Month = month, EmployeeId = employeeId };
                dataModel.Add(existingMonthCount);
            }
            existingMonthCount.CaseIdsWithStartDate.Add(input);
        }
    }
}
