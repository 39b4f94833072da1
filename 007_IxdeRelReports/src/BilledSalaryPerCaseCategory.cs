/*
 * Builds a management report of billed fees per case category, split per employee, for invoices in
 * a chosen date range. ReadData resets three dictionaries, and FillDictionary loads categories,
 * employees and a case-to-category map inside one transaction, then sums each invoiced activity's
 * amount under its (employee, category) pair. GenerateDocument reads only those sums: first a
 * grand table with one row per employee, then a heading, pie chart and table for each category.
 * ReadData must run before GenerateDocument, because the rendering methods index the dictionaries
 * it fills.
 */
using Norlania.Library.Converters;
using Norlania.Library.DataStructure;
using Norlania.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Norlania.DataAccess.DataCommands;
using System.Windows.Controls.DataVisualization.Charting;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.DataQueryReaders;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    public class BilledSalaryPerCaseCategory : ManagementReportAbstract
    {
        /// <summary>
        /// The default answers span 1 January to 31 December of the year in which the report object
        /// is constructed, not the year in which it is run.
        /// </summary>
        public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime>()
        {
            Question = "Vanaf",
            Answer = new DateTime(DateTime.Today.Year, 1, 1),
            QuestionType = QuestionTypeEnum.Date
        };

        public ReportQuestion<DateTime> EndDate = new ReportQuestion<DateTime>()
        {
            Question = "Tot en met",
            Answer = new DateTime(DateTime.Today.Year, 12, 31),
            QuestionType = QuestionTypeEnum.Date
        };

        private Dictionary<Guid, CaseCategory> _categories;
        private Dictionary<Guid, Employee> _employees;
        /// <summary>
        /// The key is (employee id, category id) and the value is the summed activity amount; all
        /// other totals in the report are derived from this dictionary.
        /// </summary>
        private Dictionary<Tuple<Guid, Guid>, decimal> _amountsPerCategory;

        public BilledSalaryPerCaseCategory()
        {
            _title = "Honorarium: Per dossiercategorie per tijdschrijver";
            _description = "Dit rapport toont het gedeclareerde honorarium per dossiercategorie onderverdeeld per tijdschrijver.";
            _questions = new List<ReportQuestion>
            {
                StartDate,
                EndDate
            };
        }

        protected override void ReadData()
        {
            _categories = new Dictionary<Guid, CaseCategory>();
            _employees = new Dictionary<Guid, Employee>();
            // The dictionaries are recreated on every read, so FillCategories can Add without
            // duplicate-key failures when the report is read again.
            _amountsPerCategory = new Dictionary<Tuple<Guid, Guid>, decimal>();
            FillDictionary();
        }

        protected override void GenerateDocument()
        {
            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
            _document.Blocks.Add(CreatePeriodParagraph(StartDate.TypedAnswer, EndDate.TypedAnswer));
            _document.Blocks.Add(ReportParagraphs.Standard("Op basis van declaratiedatum"));
            _document.Blocks.Add(ReportParagraphs.H1("Totaal"));

            var table = CreateNewTable();

            Set<Guid> employeeIds = GetEmployeeIds();
            Set<Guid> categoryIds = GetCategoryIds();

            foreach (var key in employeeIds)
            {
                TableRow row = CreateEmployeeTotalRow(key);
                if (row != null)
                {
                    table.RowGroups[0].Rows.Add(row);
                }
            }
            // The category argument is ignored when isTotalTable is true, so Guid.Empty here only
            // fills the parameter.
            table.RowGroups[0].Rows.Add(CreateTotalRow(Guid.Empty, true));
            _document.Blocks.Add(table);

            foreach (var key in categoryIds)
            {
                _document.Blocks.Add(ReportParagraphs.H1(_categories[key].Name.CapitalizeFirstLetter()));
                List<KeyValuePair<string, decimal>> chartPairs = new List<KeyValuePair<string, decimal>>();

                var categoryTable = CreateNewTable();

                foreach (var employeeId in employeeIds)
                {
                    Tuple<Guid, Guid> tuple = new Tuple<Guid, Guid>(employeeId, key);
                    // Pairs that summed to zero, such as 100 billed and -100 credited, stay in the
                    // dictionary as keys, so this check keeps them out of the table and the chart.
                    if (_amountsPerCategory.ContainsKey(tuple) && _amountsPerCategory[tuple] != 0)
                    {
                        KeyValuePair<string, decimal> chartData;
                        var row = CreateEmployeeRow(employeeId, key, out chartData);
                        categoryTable.RowGroups[0].Rows.Add(row);
                        chartPairs.Add(chartData);
                    }
                }

                // The pie chart is placed above its category table, and it uses the same pairs as
                // the rows added above.
                _document.Blocks.Add(new BlockUIContainer(CreatePieChart(chartPairs)));
                categoryTable.RowGroups[0].Rows.Add(CreateTotalRow(key, false));
                _document.Blocks.Add(categoryTable);
            }
        }


        /// <summary>
        /// Example: with sums (A,c1)=100, (B,c1)=50 and (A,c2)=30, the grand total row shows 180
        /// and the row for category c1 shows 150. Every category id in _amountsPerCategory must
        /// also be a key of _categories; otherwise the indexer on the accumulation line throws
        /// KeyNotFoundException.
        /// </summary>
        private TableRow CreateTotalRow(Guid categoryId, bool isTotalTable)
        {
            TableRow row = new TableRow();

            row.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));

            var categoryAmounts = new Dictionary<Guid, decimal>();

            // Each known category is seeded with zero so that the later summing can use += without
            // checking for the key first.
            foreach (var categoryKvp in _categories)
            {
                categoryAmounts.Add(categoryKvp.Key, 0);
            }

            foreach (var kvp in _amountsPerCategory)
            {
                if (kvp.Key.Item2 == categoryId || isTotalTable)
                {
                    categoryAmounts[kvp.Key.Item2] += kvp.Value;
                }
            }

            decimal total = 0;
            foreach (var categoryKvp in _categories)
            {
                var amount = 0.0m;
                // The lookup cannot miss, because the keys were seeded from the same _categories
                // above; the sum is therefore the total of all matching amounts.
                categoryAmounts.TryGetValue(categoryKvp.Key, out amount);
                total += amount;
            }

            row.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(total.MoneyToPrintableString())));
            Elements.SetTopLine(row);
            return row;
        }

        private TableRow CreateEmployeeRow(Guid employeeId, Guid categoryId, out KeyValuePair<string, decimal> chartData)
        {
            TableRow row = new TableRow();
            var employee = _employees[employeeId];
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(employee.FullName)));

            var key = new Tuple<Guid, Guid>(employeeId, categoryId);

            decimal amount = 0;
            // A missing pair leaves the amount at 0, and the same amount is returned as chart data
            // labelled with the employee's full name.
            _amountsPerCategory.TryGetValue(key, out amount);
            row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(amount.MoneyToPrintableString())));
            chartData = new KeyValuePair<string, decimal>(employee.FullName, amount);

            return row;
        }

        /// <summary>
        /// Sums the employee's amounts over every known category and returns null when the net is
        /// zero, so the caller leaves that employee out of the grand table.
        /// </summary>
        private TableRow CreateEmployeeTotalRow(Guid employeeId)
        {
            TableRow row = new TableRow();
            var employee = _employees[employeeId];
            decimal amount = 0;
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(employee.FullName)));

            foreach (var kvp in _categories)
            {
                var key = new Tuple<Guid, Guid>(employeeId, kvp.Key);
                decimal next = 0;
                _amountsPerCategory.TryGetValue(key, out next);
                amount += next;
            }
            if (amount != 0)
            {
                row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(amount.MoneyToPrintableString())));
                return row;
            }
            return null;
        }

        /// <summary>
        /// Creates a two-column table (150 and 250 units wide) with a bold header row. Its single
        /// row group at index 0 is where every caller appends rows.
        /// </summary>
        private Table CreateNewTable()
        {
            Table table = new Table() { CellSpacing = 0 };
            TableRow topRow = new TableRow();
            table.RowGroups.Add(new TableRowGroup());

            table.Columns.Add(new TableColumn() { Width = new GridLength(150) });
            topRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Medewerker")));

            table.Columns.Add(new System.Windows.Documents.TableColumn() { Width = new GridLength(250) });
            topRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Honorarium")));
            Elements.SetBottomLine(topRow);

            table.RowGroups[0].Rows.Add(topRow);
            table.CellSpacing = 0;
            return table;
        }

        /// <summary>
        /// Collects the employee half of each accumulated key, so employees with no invoiced
        /// activity in the period never appear in the report.
        /// </summary>
        private Set<Guid> GetEmployeeIds()
        {
            Set<Guid> employeeIds = new Set<Guid>();
            foreach (Tuple<Guid, Guid> key in _amountsPerCategory.Keys)
            {
                employeeIds.Add(key.Item1);
            }
            return employeeIds;
        }

        private Set<Guid> GetCategoryIds()
        {
            Set<Guid> categoryIds = new Set<Guid>();
            foreach (Tuple<Guid, Guid> key in _amountsPerCategory.Keys)
            {
                categoryIds.Add(key.Item2);
            }
            return categoryIds;
        }

        private void FillDictionary()
        {
            // The transaction is committed in finally, so it is also committed when a read or a
            // lookup throws, for example when an activity's CaseId is missing from categoryByCase.
            DataCommandFactory.Instance.BeginTransaction();
            try
            {
                var categoryByCase = GetCategoryByCase();
                FillCategories();
                FillEmployees();

                var filter = new InvoiceFilter();
                filter.FromDate = StartDate.TypedAnswer;
                filter.ToDate = EndDate.TypedAnswer;

                var invoices = InvoiceWithActivitiesReader.ReadQuery(filter);

                foreach (var invoice in invoices)
                {
                    foreach (var activity in invoice.InvoicedActivities)
                    {
                        var employeeId = activity.EmployeeId;
                        // Amounts are grouped by the category of the activity's case, found
                        // through the map from GetCategoryByCase.
                        AddAmountToDictionary(employeeId, categoryByCase[activity.CaseId], activity.Amount);
                    }
                }
            }
            finally
            {
                DataCommandFactory.Instance.CommitTransaction();
            }
        }

        private Dictionary<Guid, Guid> GetCategoryByCase()
        {
            using (var command = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                var categoryByCase = new Dictionary<Guid, Guid>();
                // Seeding Guid.Empty to Guid.Empty makes activities without a case land in the
                // Guid.Empty category, which FillCategories registers as the uncategorised entry.
                categoryByCase.Add(Guid.Empty, Guid.Empty);
                command.TableName = "Cases";
                command.AddField("CasesGUID");
                command.AddField("CasesCategaryGUID");
                command.Execute();

                while (command.Read())
                {
                    categoryByCase.Add(command.GetGuid("CasesGUID"), command.GetGuid("CasesCategaryGUID"));
                }
                return categoryByCase;
            }
        }

        private void FillEmployees()
        {
            var emplyeeList = new EmployeeList();
            emplyeeList.ReadAllIncludingDeletedRecords();
            // This replaces the dictionary created in ReadData. Deleted employees are included so
            // that activities billed by former staff still resolve in the row builders.
            _employees = emplyeeList.ToDictionary(x => x.Id);
        }

        private void FillCategories()
        {
            var categoryList = new CaseCategoryList();
            categoryList.ReadAllIncludingDeletedRecords();
            // This pseudo-category must exist, because case ids of Guid.Empty map to it and
            // GenerateDocument looks up every category id that has amounts.
            _categories.Add(Guid.Empty, new CaseCategory() { Code = "Ongecategoriseerd", Name = string.Empty });
            foreach (var category in categoryList)
            {
                _categories.Add(category.Id, category);
            }
        }

        /// <summary>
        /// Accumulates amounts, so several activities by one employee in one category end up as a
        /// single summed entry.
        /// </summary>
        private void AddAmountToDictionary(Guid employeeId, Guid categoryId, decimal amount)
        {
            var key = new Tuple<Guid, Guid>(employeeId, categoryId);
            if (_amountsPerCategory.ContainsKey(key))
            {
                _amountsPerCategory[key] += amount;
            }
            else
            {
                _amountsPerCategory.Add(key, amount);
            }
        }
    }
}
