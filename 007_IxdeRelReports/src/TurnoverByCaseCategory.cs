/*
 * Builds a management report of invoiced fees per month, split by case category, for the selected
 * time writers and date range. ReadData fills one shared dictionary keyed by month, employee and
 * category from final invoices, using both fixed-turnover distributions and invoiced activities.
 * Each item's category comes from its own case, else from the invoice's case, else it is
 * Guid.Empty. GenerateDocument takes the category columns and the employee list from that
 * dictionary's keys, so FillUpCaseCategories must run before any table is built. It writes a
 * combined section summed over all employees, then one section per employee id found. Each section
 * gets a stacked column chart and a table of month rows plus a total row, and columns whose total
 * is zero are removed.
 */
using Norlania.DataAccess;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataStructure;
using Norlania.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.DataQueryReaders;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    public class TurnoverByCaseCategory : ManagementReportAbstract
    {
        //dictionary<y-m, employeeid, caseCategoryId, amount>
        private Dictionary<Tuple<string, Guid, Guid>, decimal> _amountsPerMonthAndCategory;
        /// <summary>
        /// A lazy OrderBy over a local dictionary, re-evaluated on each enumeration. Its order by
        /// display text fixes the column order of every table, the order of the visibility flags
        /// and the order of the chart series.
        /// </summary>
        private IOrderedEnumerable<KeyValuePair<Guid, string>> _orderedCasecategories;
        private const string _monthFormat = "yyyyMM";
        /// <summary>
        /// Used when columns are created and again in FixTableSize to estimate how much page width
        /// the visible category columns take.
        /// </summary>
        private const double _pxWidthCategoryColumn = 75;
        private const double _pxMinimumWidthFirstColumn = 150;
        private const int _countColumns = 8;
        /// <summary>
        /// GetMonths uses only the year and month of this answer, while ReadData passes the full
        /// date to the invoice filter.
        /// </summary>
        public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime>()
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
        /// ReadData keeps only the amounts of these employees, except activities with no employee,
        /// which are kept regardless.
        /// </summary>
        public ReportQuestion<List<Employee>> Employees = new ReportQuestion<List<Employee>>()
        {
            Question = "Tijdschrijver(s)",
            QuestionType = QuestionTypeEnum.SelectEmployees,
        };

        public TurnoverByCaseCategory()
        {
            _title = "Honorarium: Per dossiercategorie op declaratiedatum";
            _description = "Dit rapport toont voor de geselecteerde tijdschrijvers en periode het totaal gedeclareerde honorarium per maand gesplitst naar dossiercategorie. Dit rapport is exclusief btw en kantoorkosten.";
            _questions = new List<ReportQuestion>() { StartDate, EndDate, Employees };
        }

        protected override void GenerateDocument()
        {
            // Must run first, because the landscape check, CreateNewTable and both row builders
            // all enumerate _orderedCasecategories.
            FillUpCaseCategories();
            Set<Guid> employeeIds = GetEmployeeIds();
            List<string> months = GetMonths();
            Dictionary<Guid, SeriesDefinition> chartData = new Dictionary<Guid, SeriesDefinition>();

            if (_orderedCasecategories.Count() > 5)
            {
                // Switching orientation here, before any table is sized, makes FixTableSize
                // compute the first column from the wider landscape page width.
                SetA4Landscape(_document, 1.0);
            }

            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
            _document.Blocks.Add(ReportParagraphs.H1("Totaal"));
            // Passing chartData makes CreateNewTable register one empty series per category, which
            // the month rows then fill with one point each.
            Table table = CreateNewTable(chartData);

            foreach (string month in months)
            {
                // Generate monthly table
                TableRow row = CreateMonthRow(month, chartData);
                table.RowGroups[0].Rows.Add(row);
            }

            // 'Totaal' row
            table.RowGroups[0].Rows.Add(CreateTotalRow(Guid.Empty, true, out List<bool> columnVisibility));
            // More than one true flag means at least one category has a non-zero total. Otherwise
            // the heading stays but the chart and table are left out.
            if (columnVisibility.Count(v => v) > 1)
            {
                FixTableSize(table, columnVisibility);
                // The chart is added before the table, so it is printed above it.
                _document.Blocks.Add(new BlockUIContainer(CreateStackedColumnChart(chartData.Values.ToArray())));
                AddTableToDocument(table, _countColumns);
            }

            foreach (Guid employeeId in employeeIds)
            {

                if (employeeId == Guid.Empty)
                {
                    _document.Blocks.Add(ReportParagraphs.H1("Kantoor"));
                }
                else
                {
                    _document.Blocks.Add(ReportParagraphs.H1(new Employee(employeeId).FullName));
                }
                // CreateNewTable registers each category with Dictionary.Add, so without clearing,
                // the second section would throw on duplicate keys.
                chartData.Clear();
                Table tableEmployee = CreateNewTable(chartData);

                foreach (string month in months)
                {
                    // Generate monthly table
                    TableRow row = CreateMonthRow(employeeId, month, chartData);
                    tableEmployee.RowGroups[0].Rows.Add(row);
                }

                // 'Totaal' row
                tableEmployee.RowGroups[0].Rows.Add(CreateTotalRow(employeeId, false, out columnVisibility));
                if (columnVisibility.Count(v => v) > 1)
                {
                    FixTableSize(tableEmployee, columnVisibility);
                    _document.Blocks.Add(new BlockUIContainer(CreateStackedColumnChart(chartData.Values.ToArray())));
                    AddTableToDocument(tableEmployee, _countColumns);
                }
            }
        }

        private void FixTableSize(Table table, List<bool> columnVisibility)
        {
            // Example: flags [true, true, false, true] give 2 visible category columns.
            int relevantColumns = columnVisibility.Count(visible => visible) - 1; // -1 because the first column is always visible
            // Walks from the last column down to index 1, so each removal leaves the indexes still
            // to check unchanged; column 0 is never removed. This relies on the table columns and
            // the flags having the same order and count.
            for (int i = table.Columns.Count - 1; i > 0; i--)
            {
                if (!columnVisibility[i])
                {
                    table.RemoveColumn(i);
                }
            }

            // Example: a page width of 800 with 3 visible categories gives 800 - 200 - 225 = 375.
            // With 8 categories it gives 0, which is raised to the 150 minimum below.
            double firstColumnWidth = _document.PageWidth - 200 - (_pxWidthCategoryColumn * relevantColumns);
            if (firstColumnWidth < _pxMinimumWidthFirstColumn)
            {
                firstColumnWidth = _pxMinimumWidthFirstColumn;
            }

            table.Columns[0].Width = new GridLength(firstColumnWidth);
        }

        /// <summary>
        /// Builds a label column plus one column per category, with a header row of category names.
        /// With a non-null chartData, it also registers one series per category, keyed by category
        /// id, whose ItemsSource is an empty list of (month label, amount) pairs.
        /// </summary>
        private Table CreateNewTable(Dictionary<Guid, SeriesDefinition> chartData)
        {
            Table table = new Table();
            TableRow tableRow = new TableRow();

            table.RowGroups.Add(new TableRowGroup());
            table.Columns.Add(new TableColumn() { Width = new GridLength(_pxMinimumWidthFirstColumn) });

            tableRow.Cells.Add(new TableCell() { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(0, 0, 0, 1) });

            foreach (KeyValuePair<Guid, string> categoryInfo in _orderedCasecategories)
            {
                table.Columns.Add(new TableColumn() { Width = new GridLength(_pxWidthCategoryColumn) });

                TableCell tableCell = new TableCell(ReportParagraphs.StandardBoldAlignedRight(categoryInfo.Value));
                tableCell.BorderBrush = Brushes.Gray;
                tableCell.BorderThickness = new Thickness(0, 0, 0, 1);

                tableRow.Cells.Add(tableCell);

                if (chartData != null)
                {
                    chartData.Add(categoryInfo.Key, new SeriesDefinition()
                    {
                        Title = categoryInfo.Value,
                        IndependentValueBinding = new Binding("Key"),
                        DependentValueBinding = new Binding("Value"),
                        ItemsSource = new List<KeyValuePair<string, decimal>>()
                    });
                }
            }

            table.RowGroups[0].Rows.Add(tableRow);
            table.CellSpacing = 0;

            return table;
        }

        private TableRow CreateMonthRow(Guid employeeId, string month, Dictionary<Guid, SeriesDefinition> chartData)
        {
            TableRow row = new TableRow();

            // Example: "202403" gives "2024", a space, and the name GetMonthName returns for 3.
            string yearDotMonth = month.Substring(0, 4);
            yearDotMonth += " " + DateTools.GetMonthName(int.Parse(month.Substring(4, 2)));
            row.Cells.Add(new TableCell(ReportParagraphs.StandardBold(yearDotMonth)));

            foreach (KeyValuePair<Guid, string> categoryInfo in _orderedCasecategories)
            {
                Tuple<string, Guid, Guid> key = new Tuple<string, Guid, Guid>(month, employeeId, categoryInfo.Key);  // yyyyMM/employee/casecategory
                decimal amount = 0;
                // A missing key leaves amount at 0, so months without invoices still get a cell
                // and a chart point.
                _amountsPerMonthAndCategory.TryGetValue(key, out amount);

                row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(amount))));
                if (chartData != null)
                {
                    // The cast holds because CreateNewTable set every ItemsSource to this list
                    // type. The indexer needs chartData to have been built by CreateNewTable over
                    // the same categories.
                    List<KeyValuePair<string, decimal>> source = (List<KeyValuePair<string, decimal>>)chartData[categoryInfo.Key].ItemsSource;
                    string shortFormattedMonth = GetShortFormattedMonth(month);
                    source.Add(new KeyValuePair<string, decimal>(shortFormattedMonth, amount));
                }
            }

            return row;
        }

        /// <summary>
        /// Month row for the combined section: each cell sums the entries of that month and
        /// category over all employees, Guid.Empty included.
        /// </summary>
        private TableRow CreateMonthRow(string month, Dictionary<Guid, SeriesDefinition> chartData)
        {
            TableRow row = new TableRow();

            string yearDotMonth = month.Substring(0, 4);
            yearDotMonth += " " + DateTools.GetMonthName(int.Parse(month.Substring(4, 2)));
            row.Cells.Add(new TableCell(ReportParagraphs.StandardBold(yearDotMonth)));

            // Sum up over employees
            foreach (KeyValuePair<Guid, string> categoryInfo in _orderedCasecategories)
            {
                decimal amount = 0;
                // Scans every key for every cell, so the work grows with months times categories
                // times entries.
                foreach (Tuple<string, Guid, Guid> key in _amountsPerMonthAndCategory.Keys)
                {
                    if (key.Item1 == month && key.Item3 == categoryInfo.Key)
                    {
                        decimal value;
                        if (_amountsPerMonthAndCategory.TryGetValue(key, out value))
                        {
                            amount += value;
                        }
                    }
                }

                row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(amount))));
                if (chartData != null)
                {
                    List<KeyValuePair<string, decimal>> source = (List<KeyValuePair<string, decimal>>)chartData[categoryInfo.Key].ItemsSource;
                    string shortFormattedMonth = GetShortFormattedMonth(month);
                    source.Add(new KeyValuePair<string, decimal>(shortFormattedMonth, amount));
                }
            }

            return row;
        }

        /// <summary>
        /// Builds the bold total row with a top border and reports which category columns have a
        /// non-zero total. With isTotalTable true every entry counts; otherwise only the entries of
        /// employeeId count.
        /// </summary>
        private TableRow CreateTotalRow(Guid employeeId, bool isTotalTable, out List<bool> columnVisibility)
        {
            columnVisibility = new List<bool>();

            columnVisibility.Add(true); // first column is always visible
            TableRow row = new TableRow();

            TableCell cell = new TableCell(ReportParagraphs.StandardBold("Totaal"));
            cell.BorderBrush = Brushes.Gray;
            cell.BorderThickness = new Thickness(0, 1, 0, 0);
            row.Cells.Add(cell);

            // Every category is seeded with zero, so the indexer below never misses. Every
            // category found in the keys is present here, because FillUpCaseCategories built the
            // list from those same keys.
            Dictionary<Guid, decimal> amountsPerCategory = new Dictionary<Guid, decimal>();
            foreach (KeyValuePair<Guid, string> categoryInfo in _orderedCasecategories)
            {
                amountsPerCategory.Add(categoryInfo.Key, decimal.Zero);
            }

            foreach(KeyValuePair<Tuple<string, Guid, Guid>, decimal> keyValuePair in _amountsPerMonthAndCategory)
            {
                if (keyValuePair.Key.Item2 == employeeId || isTotalTable)
                {
                    amountsPerCategory[keyValuePair.Key.Item3] += keyValuePair.Value;
                }
            }

            foreach (KeyValuePair<Guid, string> categoryInfo in _orderedCasecategories)
            {
                decimal tempAmount = decimal.Zero;
                amountsPerCategory.TryGetValue(categoryInfo.Key, out tempAmount);

                // A category whose amounts cancel out, say 100 and -100, totals zero and is hidden
                // as well.
                columnVisibility.Add(tempAmount != decimal.Zero);

                cell = new TableCell(ReportParagraphs.StandardBoldAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(tempAmount)));
                cell.BorderBrush = Brushes.Gray;
                cell.BorderThickness = new Thickness(0, 1, 0, 0);
                row.Cells.Add(cell);
            }

            return row;
        }

        private Set<Guid> GetEmployeeIds()
        {
            Set<Guid> employeeIdSet = new Set<Guid>();

            // Guid.Empty is included when activities without an employee were read. The Set
            // removes duplicates across months and categories.
            foreach (Tuple<string, Guid, Guid> keysOfAmountsPerMonthAndCategory in _amountsPerMonthAndCategory.Keys)
            {
                employeeIdSet.Add(keysOfAmountsPerMonthAndCategory.Item2);
            }

            return employeeIdSet;
        }

        /// <summary>
        /// Collects each distinct category id in the keys with its display text: CaseCategory.Code
        /// for real categories, and "Zonder categorie" for Guid.Empty, which is handled before any
        /// lookup.
        /// </summary>
        private void FillUpCaseCategories()
        {
            Dictionary<Guid, string> caseCategories = new Dictionary<Guid, string>();

            foreach(Tuple<string,Guid,Guid> key in _amountsPerMonthAndCategory.Keys)
            {
                if(!caseCategories.ContainsKey(key.Item3))
                {
                    if(key.Item3 == Guid.Empty)
                    {
                        caseCategories.Add(key.Item3, "Zonder categorie");
                        continue;
                    }

                    CaseCategory category = new CaseCategory(key.Item3);
                    caseCategories.Add(category.Id, category.Code);
                }
            }

            _orderedCasecategories = caseCategories.OrderBy(a => a.Value);
        }

        private List<string> GetMonths()
        {
            List<string> months = new List<string>();

            //add all first days of months
            DateTime startDate = new DateTime(StartDate.TypedAnswer.Year, StartDate.TypedAnswer.Month, 1);
            // Starting both dates on the first of the month makes the end month inclusive.
            // Example: 15 Jan 2024 to 3 Mar 2024 yields 202401, 202402 and 202403; an end month
            // before the start month yields an empty list.
            DateTime endDate = new DateTime(EndDate.TypedAnswer.Year, EndDate.TypedAnswer.Month, 1);

            for (DateTime date = startDate; date <= endDate; date = date.AddMonths(1))
            {
                months.Add(date.ToString(_monthFormat));
            }

            return months;
        }

        protected override void ReadData()
        {
            _amountsPerMonthAndCategory = new Dictionary<Tuple<string, Guid, Guid>, decimal>();
            // Every case id looked up below must exist in this map, otherwise the indexer throws
            // KeyNotFoundException.
            Dictionary<Guid, Guid> categoryByCase = GetCategoryByCase();
            List<Guid> employeeIds = Employees.TypedAnswer.Select(e => e.Id).ToList();

            InvoiceFilter filter = new InvoiceFilter();
            filter.IsConcept = false;
            filter.FromDate = StartDate.TypedAnswer;
            filter.ToDate = EndDate.TypedAnswer;

            FinalInvoiceList invoices = new FinalInvoiceList();
            invoices.ReadList(filter);

            // One query fetches the fixed turnovers of all read invoices, and each invoice below
            // picks its own out of this result.
            var fixedTurnavers = FixedTurnoverWithEmployeeIdReader.ReadQuery(new FixedTurnoverFilter()
            {
                InvoiceIds = invoices.Select(inv => inv.Id)
            });

            foreach (FinalInvoice invoice in invoices)
            {
                // All amounts of an invoice are booked under the month of the invoice date.
                string yearMonth = invoice.Date.ToString(_monthFormat);

                foreach (FixedTurnover fixedTurnOver in fixedTurnavers.Where(t => t.InvoiceId == invoice.Id))
                {
                    Guid caseCategoryId;
                    if (fixedTurnOver.CaseId != Guid.Empty)
                    {
                        caseCategoryId = categoryByCase[fixedTurnOver.CaseId];
                    }
                    else
                    {
                        if (invoice.CaseId != Guid.Empty)
                        {
                            caseCategoryId = categoryByCase[invoice.CaseId];
                        }
                        else
                        {
                            caseCategoryId = Guid.Empty;
                        }
                    }

                    // The distribution splits the turnover over employees, and shares of
                    // unselected employees are dropped. Unlike the activity loop below, Guid.Empty
                    // gets no exception here.
                    foreach(KeyValuePair<Guid,decimal> keyValuePair in fixedTurnOver.GetDistribution())
                    {
                        Guid employeeId = keyValuePair.Key;
                        if (!employeeIds.Contains(employeeId))
                        {
                            continue;
                        }

                        AddAmountToDictionary(yearMonth, employeeId, caseCategoryId, keyValuePair.Value);
                    }
                }

                foreach (InvoicedActivity activity in invoice.InvoicedActivities)
                {
                    Guid employeeId = activity.EmployeeId;
                    // Activities with no employee are kept whatever the selection, and they later
                    // appear under "Kantoor".
                    if (employeeId != Guid.Empty && !employeeIds.Contains(employeeId))
                    {
                        // employee should not be on the report, skip
                        continue;
                    }

                    Guid caseCategoryId;
                    if (activity.CaseId != Guid.Empty)
                    {
                        caseCategoryId = categoryByCase[activity.CaseId];
                    }
                    else
                    {
                        if (invoice.CaseId != Guid.Empty)
                        {
                            caseCategoryId = categoryByCase[invoice.CaseId];
                        }
                        else
                        {
                            caseCategoryId = Guid.Empty; // tijdregistraties zonder dossier
                        }
                    }

                    AddAmountToDictionary(yearMonth, employeeId, caseCategoryId, activity.Amount);
                }
            }
        }

        /// <summary>
        /// Adds to the running total for the key, creating the entry on first use. Tuple compares
        /// by value, so the same month, employee and category always reach the same entry.
        /// </summary>
        private void AddAmountToDictionary(string month, Guid employeeId, Guid categoryId, decimal amount)
        {
            Tuple<string, Guid, Guid> key = new Tuple<string, Guid, Guid>(month, employeeId, categoryId);
            if (_amountsPerMonthAndCategory.ContainsKey(key))
            {
                _amountsPerMonthAndCategory[key] += amount;
            }
            else
            {
                _amountsPerMonthAndCategory.Add(key, amount);
            }
        }

        private Dictionary<Guid, Guid> GetCategoryByCase()
        {
            // Reads every row of Cases without a filter, and the using block disposes the command
            // afterwards.
            using (IDbSelectCommand selcom = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                Dictionary<Guid, Guid> categoryByCase = new Dictionary<Guid, Guid>();

                selcom.TableName = "Cases";
                selcom.AddField("CasesGUID");
                selcom.AddField("CasesCategaryGUID");
                selcom.Execute();
                while (selcom.Read())
                {
                    // Dictionary.Add throws if a case id occurs twice.
                    categoryByCase.Add(selcom.GetGuid("CasesGUID"), selcom.GetGuid("CasesCategaryGUID"));
                }

                return categoryByCase;
            }
        }

        /// <summary>
        /// Example: "202403" parses to March 2024 and gives the short month name followed by '24.
        /// The year is not zero-padded, so 2005 gives '5.
        /// </summary>
        private string GetShortFormattedMonth(string month)
        {
            DateTime monthDateTime = DateTime.ParseExact(month, _monthFormat, CultureInfo.InvariantCulture);

            return string.Format("{1} '{0}", monthDateTime.Year % 100, DateTools.GetShortDutchMonthName(monthDateTime.Month));
        }
    }
}
