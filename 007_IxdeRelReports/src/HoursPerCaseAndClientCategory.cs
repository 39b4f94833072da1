/*
 * Builds a yearly report that spreads the minutes booked by the selected employees over case
 * categories and client categories. ReadData runs the query, which fills _durationsList and the
 * used-id sets. FillDictionary then turns those ids into the sorted category sets that fix the row
 * and column order of every table. GenerateDocument relies on that state: it writes an hours
 * matrix, a percentage matrix, a legend and pie charts, and, if asked, one case list per case
 * category. The chart lists are filled only while the percentage matrix is built, so that table
 * must be created before the charts.
 */
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer;
using Norlania.Library.Converters;
using Norlania.Library.DataStructure;
using Norlania.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using UriosCommon.BusinessLayer.Entities;
using IxdeRel.Utilities;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    public class HoursPerCaseAndClientCategory : ManagementReportAbstract
    {
        // Report settings
        private const int _colWidthCategoryCode = 150;
        private const int _colWidthCaseName = 400;
        private const int _colWidthCategoryName = 400;
        /// <summary>
        /// Width of every numeric column, including the trailing Totaal column; GenerateDocument
        /// uses it together with the code column width to decide on landscape.
        /// </summary>
        private const int _colWidthData = 70;

        public ReportQuestion<int> Year;
        public ReportQuestion<List<Employee>> Employees;
        public ReportQuestion<bool> AddSpecification;

        /// <summary>
        /// One entry per activity-client row returned by the query; every cell, total and chart
        /// value is recomputed from this list by filtering on category ids.
        /// </summary>
        private List<ActivityDuration> _durationsList { get; set; }
        private SortedSet<Category> _caseCategories { get; set; } // Characteristic sorted by code
        private SortedSet<Category> _clientCategories { get; set; } // Characteristic sorted by code
        /// <summary>
        /// Filled row by row before the category sets exist; FillDictionary keeps only the
        /// categories whose id occurs here.
        /// </summary>
        private Set<Guid> _usedCaseCategoriesId { get; set; } // A list with the Ids of all used CaseCategories. Empty Guid if 'Geen'. 
        private Set<Guid> _usedClientCategoriesId { get; set; } // A list with the Ids of all used ClientCategories. Empty Guid if 'Geen'.
        /// <summary>
        /// Sum of all effective minutes and the denominator of every percentage cell; zero when the
        /// query returned no rows.
        /// </summary>
        private decimal _totals { get; set; }

        /// <summary>
        /// Holds a code and raw minutes per case category for the first pie chart; filled only by
        /// the percentage table rows.
        /// </summary>
        private List<KeyValuePair<string, decimal>> _chartDataPerCaseCategory;
        private List<KeyValuePair<string, decimal>> _chartDataPerClientCategory;

        public HoursPerCaseAndClientCategory() : base()
        {
            // Subtracting a month before taking the year makes the default the previous year
            // during January and the current year otherwise.
            Year = new ReportQuestion<int>()
            {
                Question = "Jaar",
                QuestionType = QuestionTypeEnum.Integer,
                Validate = ReportValidation.ValidateYear,
                Answer = DateTime.Today.AddMonths(-1).Year
            };

            Employees = new ReportQuestion<List<Employee>>()
            {
                Question = "Tijdschrijver(s)",
                QuestionType = QuestionTypeEnum.SelectEmployees
            };

            // When answered yes, GenerateDocument appends one case table per case category.
            AddSpecification = new ReportQuestion<bool>
            {
                Question = "Specificatie",
                QuestionType = QuestionTypeEnum.YesNo
            };

            this._title = "Uren: Per dossier- en relatiecategorie";
            this._description = "Dit rapport kan bijvoorbeeld worden gebruikt voor de Nationale Nederlanden Jaaropgave. Het rapport toont de verdeling van de gewerkte uren in een bepaald jaar over de verschillende ingestelde categorieën.";
            
            this._questions = new List<ReportQuestion>
            {
                Year,
                AddSpecification,
                Employees
            };
        }

        /// <summary>
        /// EffectiveDuration is the activity's minutes weighted by the client share, for example 90
        /// minutes with a share of 0.5 gives 45; it stays a double, so fractions survive until
        /// display casts them to int.
        /// </summary>
        private class ActivityDuration
        {
            public double EffectiveDuration { get; set; }
            public Guid ClientCategoryId { get; set; }
            public Guid CaseCategoryId { get; set; }
            public Guid CaseId { get; set; }
            public string CaseName { get; set; }
            public string CaseNumber { get; set; }
        }

        private class Category
        {
            /// <summary>
            /// Guid.Empty marks the added "Overig" category, which stands for rows without a
            /// category.
            /// </summary>
            public Guid Id;
            public string Code;
            public string Name;

            public Category()
            {
            }

            public Category(IAbbreviation category)
            {
                Id = category.Id;
                Code = category.Code;
                Name = category.Name;
            }
        }

        /// <summary>
        /// Orders categories by Code and then by Id, so equal codes still give distinct set
        /// entries; only the same code with the same Id compares equal, and a SortedSet then keeps
        /// just the first one.
        /// </summary>
        private class CategoryComparer : IComparer<Category>
        {
            public int Compare(Category x, Category y)
            {
                // Same instance, including two nulls, returns 0 without reading any field.
                if (x == y)
                {
                    return 0;
                }

                // String.Compare is culture-sensitive here, and a null code sorts before any
                // non-null code.
                var codeCompareResult = String.Compare(x.Code, y.Code);

                if (codeCompareResult == 0)
                {
                    // Falling back to Id stops two categories that share a code from replacing
                    // each other in the set.
                    return x.Id.CompareTo(y.Id);
                }

                return codeCompareResult;
            }
        }

        /// <summary>
        /// Creates fresh collections on each call, so running the report again does not add to old
        /// results.
        /// </summary>
        protected override void ReadData()
        {
            _durationsList = new List<ActivityDuration>();
            _usedCaseCategoriesId = new Set<Guid>();
            _usedClientCategoriesId = new Set<Guid>();

            // Must run before the sum below, because it is what fills _durationsList.
            FillDictionary();

            // The double sum is cast once to decimal, so the percentage divisions run in decimal.
            _totals = (decimal)_durationsList.Sum(activity => activity.EffectiveDuration);
        }

        protected override void GenerateDocument()
        {
            // The matrix needs one code column, one column per client category and a Totaal
            // column; with 5 client categories that is 150 + 70 × 6 = 570 units, compared against
            // the A4 width.
            if (_colWidthCategoryCode + _colWidthData * (_clientCategories.Count + 1) > _A4width)
            {
                SetA4Landscape(_document, 1);
            }

            // Reset here so that generating the document again does not append duplicate chart
            // slices.
            _chartDataPerCaseCategory = new List<KeyValuePair<string, decimal>>();
            _chartDataPerClientCategory = new List<KeyValuePair<string, decimal>>();

            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
            _document.Blocks.Add(CreatePeriodParagraph(new DateTime(Year.TypedAnswer, 1, 1), new DateTime(Year.TypedAnswer, 12, 31)));

            // Add the table.
            CreateTable(true);
            // The hours matrix comes first, then the percentage matrix; only this second call
            // fills the two chart lists used below.
            CreateTable();

            _document.Blocks.Add(ReportParagraphs.H1("Legenda"));
            _document.Blocks.Add(CreateLegendaTable());

            _document.Blocks.Add(ReportParagraphs.H1("% per dossiercategorie"));
            _document.Blocks.Add(new BlockUIContainer(CreatePieChart(_chartDataPerCaseCategory)));

            // With no client categories the matrices show only the code and Totaal columns, and
            // the client chart is skipped.
            if (_clientCategories.Any())
            {
                _document.Blocks.Add(ReportParagraphs.H1("% per relatiecategorie"));
                _document.Blocks.Add(new BlockUIContainer(CreatePieChart(_chartDataPerClientCategory)));
            }

            if (AddSpecification.TypedAnswer)
            {
                CreateCasesTables();
            }
        }

        /// <summary>
        /// For each case category in sorted order, including "Overig", lists every case with its
        /// summed minutes and ends with a category total.
        /// </summary>
        private void CreateCasesTables()
        {
            foreach (var caseCategory in _caseCategories)
            {
                _document.Blocks.Add(ReportParagraphs.H1(caseCategory.Name));

                var caseCategoryTable = CreateCasesTable();

                var categoryTotal = 0;

                // The anonymous key compares by value, so rows with the same case id, name and
                // number form one group; groups come out in the order in which they first appear
                // in _durationsList.
                var groupedByCaseId = _durationsList
                    .Where(duration => duration.CaseCategoryId == caseCategory.Id)
                    .GroupBy(duration => new
                    {
                        duration.CaseId,
                        duration.CaseName,
                        duration.CaseNumber
                    });

                foreach (var group in groupedByCaseId)
                {
                    var row = new TableRow();
                    // Each case sum is truncated to whole minutes before it is added, so the
                    // category total equals the sum of the values shown above it.
                    var caseTotal = (int)group.Sum(duration => duration.EffectiveDuration);

                    row.Cells.Add(new TableCell(ReportParagraphs.Standard(StringTools.JoinSkipEmpty(" ", group.Key.CaseNumber, group.Key.CaseName))));
                    row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MinutesToDigitalClock(caseTotal))));

                    caseCategoryTable.RowGroups[0].Rows.Add(row);
                    categoryTotal += caseTotal;
                }

                var totalRow = CreateCasesTotalRow(categoryTotal);
                caseCategoryTable.RowGroups[0].Rows.Add(totalRow);
                _document.Blocks.Add(caseCategoryTable);
            }
        }

        /// <summary>
        /// Creates a two-column table holding only the header row; callers add rows to
        /// RowGroups[0].
        /// </summary>
        private Table CreateCasesTable()
        {
            var newTable = new Table {CellSpacing = 0};
            var row = new TableRow();

            // Add a row group.
            newTable.RowGroups.Add(new TableRowGroup());

            // Add a column for the case Name column.
            newTable.Columns.Add(new TableColumn {Width = new GridLength(_colWidthCaseName)});
            row.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Dossiernaam")));

            // Add the count column.
            newTable.Columns.Add(new TableColumn {Width = new GridLength(_colWidthData)});
            row.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Totaal")));

            row.SetBottomLine();
            newTable.RowGroups[0].Rows.Add(row);

            return newTable;
        }

        /// <summary>
        /// Builds the closing bold row with a line above it, showing the total formatted as a clock
        /// value.
        /// </summary>
        private TableRow CreateCasesTotalRow(int total)
        {
            var row = new TableRow
            {
                Cells =
                {
                    new TableCell(ReportParagraphs.StandardBold("Totaal")),
                    new TableCell(ReportParagraphs.StandardBoldAlignedRight(NorlaniaToStringConverter.MinutesToDigitalClock(total)))
                }
            };

            row.SetTopLine();
            return row;
        }

        /// <summary>
        /// Adds one matrix to the document: a header, one row per case category and a totals row.
        /// The flag chooses clock values or percentages for every cell.
        /// </summary>
        private void CreateTable(bool isHoursTable = false)
        {
            var table = CreateNewTable();

            foreach (var caseCategory in _caseCategories)
            {
                var tableRow = CreateTableRow(caseCategory, isHoursTable);
                table.RowGroups[0].Rows.Add(tableRow);
            }

            var totalRow = CreateTotalRow(isHoursTable);
            table.RowGroups[0].Rows.Add(totalRow);

            _document.Blocks.Add(table);
        }

        /// <summary>
        /// Builds the bottom row: the total per client category in sorted order, followed by the
        /// grand total, so its cells line up with the header columns.
        /// </summary>
        private TableRow CreateTotalRow(bool isHoursTable = false)
        {
            var tableRow = new TableRow();
            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));

            foreach (var clientCategory in _clientCategories)
            {
                var totalDuration = _durationsList
                    .Where(activity => activity.ClientCategoryId == clientCategory.Id)
                    .Sum(activity => activity.EffectiveDuration);

                string displayText;

                if (isHoursTable)
                {
                    displayText = NorlaniaToStringConverter.MinutesToDigitalClock((int)totalDuration);
                }
                else
                {
                    // The division yields a fraction of _totals; in the same pass the raw minutes
                    // per client code are stored for the client pie chart.
                    displayText = NorlaniaToStringConverter.PercentageWithoutDecimalsToPrintableString(((decimal)totalDuration / _totals));
                    _chartDataPerClientCategory.Add(new KeyValuePair<string, decimal>(clientCategory.Code, (decimal)totalDuration));
                }

                tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(displayText)));
            }

            var fullDuration = _durationsList.Sum(activity => activity.EffectiveDuration);

            string grandTotalText;
            if (isHoursTable)
            {
                grandTotalText = NorlaniaToStringConverter.MinutesToDigitalClock((int)fullDuration);
            }
            else
            {
                // The grand total is all of _totals, so a fixed fraction of 1 is printed instead
                // of being computed.
                grandTotalText = NorlaniaToStringConverter.PercentageWithoutDecimalsToPrintableString(1);
            }

            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(grandTotalText)));

            tableRow.SetTopLine();

            return tableRow;
        }

        /// <summary>
        /// Builds one matrix row: the category code, one cell per client category with the minutes
        /// booked on both categories, and the total for the case category.
        /// </summary>
        private TableRow CreateTableRow(Category caseCategory, bool isHoursTable = false)
        {
            var tableRow = new TableRow();
            tableRow.Cells.Add(new TableCell(ReportParagraphs.Standard(caseCategory.Code)));

            foreach (var clientCategory in _clientCategories)
            {
                var duration = _durationsList
                    .Where(activity => activity.CaseCategoryId == caseCategory.Id && activity.ClientCategoryId == clientCategory.Id)
                    .Sum(activity => activity.EffectiveDuration);

                if (isHoursTable)
                {
                    var intDuration = (int)duration;

                    tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MinutesToDigitalClock(intDuration))));
                }
                else
                {
                    // Gives 0 instead of dividing when no minutes were recorded at all.
                    var percentage = _totals > 0 ? (decimal)duration / _totals : 0;

                    tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.PercentageWithoutDecimalsToPrintableString(percentage))));
                }
            }

            // Aggregate the duration of all activities for one case category.
            var wholeDuration = _durationsList
                .Where(activity => activity.CaseCategoryId == caseCategory.Id)
                .Sum(activity => activity.EffectiveDuration);

            if (isHoursTable)
            {
                tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MinutesToDigitalClock((int)wholeDuration))));
            }
            else
            {
                tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.PercentageWithoutDecimalsToPrintableString((decimal)wholeDuration / _totals))));
                // Each case category is added to the chart once, because only the single
                // percentage pass reaches this branch.
                _chartDataPerCaseCategory.Add(new KeyValuePair<string, decimal>(caseCategory.Code, (decimal)wholeDuration));
            }

            return tableRow;
        }

        /// <summary>
        /// Builds the header row for the matrix. Client columns are added in _clientCategories
        /// order, the same order that CreateTableRow and CreateTotalRow use, so all cells line up.
        /// </summary>
        private Table CreateNewTable()
        {
            var newTable = new Table { CellSpacing = 0 };
            var row = new TableRow();

            // Add a row group.
            newTable.RowGroups.Add(new TableRowGroup());

            newTable.Columns.Add(new TableColumn { Width = new GridLength(_colWidthCategoryCode) });
            // Empty corner cell above the column of case category codes.
            row.Cells.Add(new TableCell());

            foreach (var clientCategory in _clientCategories)
            {
                newTable.Columns.Add(new TableColumn { Width = new GridLength(_colWidthData) });

                row.Cells.Add(
                    new TableCell(
                        ReportParagraphs.StandardBoldAlignedRight(clientCategory.Code)
                    )
                );
            }

            // Add the count columns.
            newTable.Columns.Add(new TableColumn { Width = new GridLength(_colWidthData) });

            row.Cells.Add(
                    new TableCell(
                        ReportParagraphs.StandardBoldAlignedRight("Totaal")
                    )
                );

            row.SetBottomLine();

            // Add the header row with a TableRow.
            newTable.RowGroups[0].Rows.Add(row);

            return newTable;
        }

        /// <summary>
        /// Loads the rows, then keeps only the known categories that occur in them, sorted by code,
        /// and adds "Overig" for rows without a category.
        /// </summary>
        private void FillDictionary()
        {
            GetHoursPerCaseAndCategory();
            
            // Only categories whose id was seen in the query become rows or columns; a seen id
            // missing from CaseLogic or ClientLogic gets no entry.
            _caseCategories = new SortedSet<Category>(CaseLogic.CaseCategories.Where(category => _usedCaseCategoriesId.Contains(category.Id)).Select(category => new Category(category)), new CategoryComparer());
            _clientCategories = new SortedSet<Category>(ClientLogic.ClientCategories.Where(category => _usedClientCategoriesId.Contains(category.Id)).Select(category => new Category(category)), new CategoryComparer());

            if (_usedCaseCategoriesId.Contains(Guid.Empty))
            {
                _caseCategories.Add(new Category { Id = Guid.Empty, Code = "Overig", Name = "Overig" });
            }

            // A client "Overig" column is added only next to real client categories; if no row has
            // one, the set stays empty and the matrices keep just the code and Totaal columns.
            if (_clientCategories.Any() && _usedClientCategoriesId.Contains(Guid.Empty))
            {
                _clientCategories.Add(new Category { Id = Guid.Empty, Code = "Overig", Name = "Overig" });
            }
        }

        /// <summary>
        /// Queries one row per activity-client link for the chosen year and employees, joining
        /// activities to cases and clients through the where clauses.
        /// </summary>
        private void GetHoursPerCaseAndCategory()
        {
            var lawyerIds = Employees.TypedAnswer.Select(x => x.Id).ToList();

            using (var selectCommand = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                selectCommand.TableName = "Activities, Cases, Clients, ActivityForClient";
                selectCommand.AddField("ActivitiesDuration");
                selectCommand.AddField("CasesCategaryGUID");
                selectCommand.AddField("ClientsCategaryGUID");
                selectCommand.AddField("CasesGUID");
                selectCommand.AddField("CasesNumber");
                selectCommand.AddField("CasesName");
                selectCommand.AddField("ActivityForClientPercentage");

                // Skips deleted activities and deleted client links, and links with a share of
                // zero or less.
                selectCommand.Where.AddWhere("ActivitiesIsDeleted", false);
                selectCommand.Where.AddWhere("ActivityForClientIsDeleted", false);
                selectCommand.Where.AddWhere("ActivityForClientPercentage", 0, DbFieldComparer.GreaterThan);
                selectCommand.Where.AddWhere("year(ActivitiesDate)", Year.TypedAnswer);
                selectCommand.Where.AddWhere("ActivitiesLawyerGUID", lawyerIds);
                // These three conditions join the four listed tables; an activity split over
                // several clients therefore gives one row per client.
                selectCommand.Where.AddWhere("ActivitiesCaseGUID=CasesGUID");
                selectCommand.Where.AddWhere("ActivitiesGUID=ActivityForClientActivityGUID");
                selectCommand.Where.AddWhere("ClientsGUID=ActivityForClientClientGUID");
                selectCommand.Execute();

                while (selectCommand.Read())
                {
                    var clientCategoryId = selectCommand.GetGuid("ClientsCategaryGUID");
                    var caseCategoryId = selectCommand.GetGuid("CasesCategaryGUID");

                    // Ids are recorded as read, Guid.Empty included, so FillDictionary can tell
                    // that some rows have no category.
                    _usedCaseCategoriesId.Add(caseCategoryId);
                    _usedClientCategoriesId.Add(clientCategoryId);

                    // Weighting the minutes by the client share spreads each activity's time over
                    // its clients.
                    var duration = new ActivityDuration
                    {
                        EffectiveDuration = (double)selectCommand.GetDecimal("ActivityForClientPercentage") * selectCommand.GetInteger("ActivitiesDuration"),
                        ClientCategoryId = clientCategoryId,
                        CaseCategoryId = caseCategoryId,
                        CaseId = selectCommand.GetGuid("CasesGUID"),
                        CaseNumber = selectCommand.GetString("CasesNumber"),
                        CaseName = selectCommand.GetString("CasesName")
                    };

                    _durationsList.Add(duration);
                }
            }
        }

        /// <summary>
        /// Lists code and name for every case category and then every client category, so readers
        /// can decode the column and row headers.
        /// </summary>
        private Table CreateLegendaTable()
        {
            var newTable = new Table { CellSpacing = 0 };

            newTable.RowGroups.Add(new TableRowGroup());

            newTable.Columns.Add(new TableColumn { Width = new GridLength(150) });
            newTable.Columns.Add(new TableColumn { Width = new GridLength(400) });

            // "Overig" is left out of the legend because its code and name are the same.
            foreach (var caseCategory in _caseCategories.Where(category => category.Id != Guid.Empty))
            {
                var row = new TableRow();
                row.Cells.Add(new TableCell(ReportParagraphs.StandardBold(caseCategory.Code)));
                row.Cells.Add(new TableCell(ReportParagraphs.Standard(caseCategory.Name)));
                newTable.RowGroups[0].Rows.Add(row);
            }

            foreach (var clientCategory in _clientCategories.Where(category => category.Id != Guid.Empty))
            {
                var row = new TableRow();
                row.Cells.Add(new TableCell(ReportParagraphs.StandardBold(clientCategory.Code)));
                row.Cells.Add(new TableCell(ReportParagraphs.Standard(clientCategory.Name)));
                newTable.RowGroups[0].Rows.Add(row);
            }

            return newTable;
        }
    }
}
