/*
 * Builds a management report of fee turnover per case, grouped by case owner. ReadData loads the
 * cases that match the chosen owners and categories, the final invoices, the invoiced activities
 * and the fixed turnover in the date range. It then sums each amount into per-case buckets held in
 * _data, keyed by case Id. GenerateDocument reads _data, so ReadData must run first; it writes a
 * title, the period and one table per owner, with a row per case sorted by name and a totals row.
 * Money columns whose total for an owner is zero are dropped from that owner's table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Norlania.BusinessLogic;
using Norlania.Library.Converters;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    public class TurnoverBasedOnCase : ManagementReportAbstract
    {
        /// <summary>
        /// Defaults to 1 January of the current year, evaluated when the report object is built;
        /// together with EndDate it bounds the invoice, activity and fixed turnover queries in
        /// ReadData.
        /// </summary>
        public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime>
        {
            Question = "Vanaf",
            Answer = new DateTime(DateTime.Today.Year, 1, 1),
            QuestionType = QuestionTypeEnum.Date
        };

        /// <summary>
        /// Defaults to 31 December of the current year, evaluated at construction, and is passed as
        /// the upper date bound to all three date filters in ReadData.
        /// </summary>
        public ReportQuestion<DateTime> EndDate = new ReportQuestion<DateTime>
        {
            Question = "Tot en met",
            Answer = new DateTime(DateTime.Today.Year, 12, 31),
            QuestionType = QuestionTypeEnum.Date
        };

        /// <summary>
        /// When this answer is null, ReadData sets no category filter on the case query.
        /// </summary>
        public ReportQuestion<List<CaseCategory>> CaseCategory = new ReportQuestion<List<CaseCategory>>
        {
            Question = "Dossiercategorie",
            QuestionType = QuestionTypeEnum.CaseCategory
        };

        /// <summary>
        /// ReadData projects this answer to employee Ids with no null check, so the answer must
        /// hold a list before ReadData runs.
        /// </summary>
        public ReportQuestion<List<Employee>> CaseOwners = new ReportQuestion<List<Employee>>
        {
            Question = "Dossiereigenaar",
            QuestionType = QuestionTypeEnum.SelectEmployees
        };

        public TurnoverBasedOnCase()
        {
            _title = "Honorarium: Per dossier";
            _description = "Honorarium per dossier uitgespecificeerd naar toevoeging, op uurbasis, vaste prijs, etc. Datum (Vanaf en Tot en met) is op basis van declaratiedatum. Honorarium is exclusief btw, kantoorkosten, etc.";
            _questions = new List<ReportQuestion> { StartDate, EndDate, CaseCategory, CaseOwners };
        }

        #region private members

        /// <summary>
        /// Per-case totals keyed by case Id, filled by ReadData and read by GenerateDocument;
        /// nothing here clears it, so each ReadData call adds onto amounts already present.
        /// </summary>
        private readonly CaseWithSpecifiedSalaryList _data = new CaseWithSpecifiedSalaryList();

        #endregion private members

        protected override void ReadData()
        {
            var cases = new CaseList();
            var caseFilter = new CaseFilter
            {
               EmployeeIds = CaseOwners.TypedAnswer.Select(employee => employee.Id) 
            };
            if (CaseCategory.TypedAnswer != null)
                caseFilter.CategoryIds = CaseCategory.TypedAnswer.Select(category => category.Id);

            cases.ReadList(caseFilter);
            // Only cases that pass the owner and category filter get a key here, and the loops
            // below drop turnover whose case has no key, so the filters reach every amount through
            // this lookup; ToDictionary throws on a duplicate Id.
            var caseDictionary = cases.ToDictionary(c => c.Id, c => c);
            // Guid.Empty maps to a placeholder case, so turnover without a case is still reported,
            // under the "(geen dossier)" row, instead of being dropped; this Add throws if a read
            // case already has Guid.Empty as its Id.
            caseDictionary.Add(Guid.Empty, new EmptyCase());

            var invoices = new FinalInvoiceList();
            // Only non-concept invoices in the period are kept; fixed turnover below is matched
            // against these, while invoiced activities are not.
            var invoiceFilter = new InvoiceFilter
            {
                IsConcept = false,
                FromDate = StartDate.TypedAnswer,
                ToDate = EndDate.TypedAnswer
            };
            invoices.ReadList(invoiceFilter);
            var invoiceDictionary = invoices.ToDictionary(invoice => invoice.Id, invoice => invoice);

            var invoicedActivities = new InvoicedActivityList();
            var invoicedActivityFilter = new InvoicedActivityFilter
            {
                InvoicedFromDate = StartDate.TypedAnswer,
                InvoicedToDate = EndDate.TypedAnswer
            };
            invoicedActivities.ReadList(invoicedActivityFilter);

            var fixedTurnover = new FixedTurnoverList();
            var fixedTurnoverFilter = new FixedTurnoverFilter
            {
                InvoicedFromDate = StartDate.TypedAnswer,
                InvoicedToDate = EndDate.TypedAnswer
            };
            fixedTurnover.ReadList(fixedTurnoverFilter);

            // calculate hourly based turnover
            foreach (var activity in invoicedActivities.Where(act => caseDictionary.ContainsKey(act.CaseId)))
            {
                // Hourly amounts are checked only against the case lookup, not against
                // invoiceDictionary, and each amount adds onto its case's HourlyBased total.
                _data.AddHourlyBased(caseDictionary[activity.CaseId], activity.Amount);
            }

            // calculate other turnover
            foreach (FixedTurnover turnover in fixedTurnover.Where(
                t => t.CaseId == Guid.Empty || caseDictionary.ContainsKey(t.CaseId)))
            {
                // Fixed turnover whose invoice is not in invoiceDictionary, for example a concept
                // invoice or one outside the period, is skipped.
                if (!invoiceDictionary.ContainsKey(turnover.InvoiceId))
                    continue;

                var caseId = turnover.CaseId;
                // Turnover without its own case is allocated to its invoice's case: if that case
                // was filtered out the turnover is skipped, and if the invoice has no case either,
                // the Guid.Empty key sends it to the placeholder case.
                if (caseId == Guid.Empty)
                {
                    caseId = invoiceDictionary[turnover.InvoiceId].CaseId; // subscriptions and reductions on invoice level can be allocated using invoice information
                    if (!caseDictionary.ContainsKey(caseId))
                        continue;
                }
                var amount = turnover.Amount;
                var curCase = caseDictionary[caseId];
                // Each turnover type lands in exactly one bucket: the ten legal-aid types all sum
                // into ProDeo, and Other plus any type not listed falls into Other, so an
                // unmatched type still gets counted.
                switch (turnover.Type)
                {
                    case TurnoverType.FixedPrice:
                        _data.AddFixedPrice(curCase, amount);
                        break;
                    case TurnoverType.Abonnement:
                        _data.AddSubscription(curCase, amount);
                        break;
                    case TurnoverType.Reduction:
                        _data.AddReduction(curCase, amount);
                        break;
                    case TurnoverType.LegalAid:
                    case TurnoverType.LegalAidReceived:
                    case TurnoverType.LegalAidUnpaid:
                    case TurnoverType.LegalAidNotPayable:
                    case TurnoverType.LegalAidInMutationToLowIncomeSystem:
                    case TurnoverType.LegalAidInPayment:
                    case TurnoverType.LegalAidInsufficient:
                    case TurnoverType.LegalAidApprovedHourly:
                    case TurnoverType.LegalAidApprovedUnknown:
                    case TurnoverType.LegalAidManual:
                        _data.AddProDeo(curCase, amount);
                        break;
                    case TurnoverType.Insolvency:
                        _data.AddInsolvency(curCase, amount);
                        break;
                    case TurnoverType.Retainer:
                        _data.AddRetainer(curCase, amount);
                        break;
                    case TurnoverType.Other:
                    default:
                        _data.AddOther(curCase, amount);
                        break;
                }
            }
        }

        /// <summary>
        /// Groups cases by owner Id in the order the groups first appear in _data, and sorts each
        /// group's rows by case name. The skip list is computed once per owner and shared by the
        /// head row, every case row and the totals row, so all rows hold the same number of cells:
        /// two text cells plus one per kept money column.
        /// </summary>
        protected override void GenerateDocument()
        {
            SetA4Landscape(_document, 1);
            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
            _document.Blocks.Add(CreatePeriodParagraph(StartDate.TypedAnswer, EndDate.TypedAnswer));
            foreach (var employees in _data.Values.GroupBy(caseWithTurnover => caseWithTurnover.Case.EmployeeId))
            {
                var employeeId = employees.Key;
                // A Guid.Empty owner Id gets a fixed label; any other Id is turned into a name by
                // constructing an Employee from it.
                var employeeName = employeeId == Guid.Empty ? "(geen dossiereigenaar)" : new Employee(employeeId).FullName;
                _document.Blocks.Add(ReportParagraphs.H1(employeeName));
                var columnsForSkip = CaseWithSpecifiedSalary.DetermineSkippedColumns(employees);
                var table = CreateNewTable(columnsForSkip);
                foreach (var caseWithTurnover in employees.OrderBy(c => c.Case.Name))
                {
                    var row = caseWithTurnover.CreateTableRow(columnsForSkip);
                    table.RowGroups[0].Rows.Add(row);
                }
                // Totals are summed over the same owner group, and the top line separates them
                // from the case rows above.
                var rowTotal = CaseWithSpecifiedSalary.CreateTotalRow(employees, columnsForSkip);
                rowTotal.SetTopLine();
                table.RowGroups[0].Rows.Add(rowTotal);
                _document.Blocks.Add(table);
            }
        }

        /// <summary>
        /// The column count follows the head row, so it shrinks with each skipped money column.
        /// Every column is 75 wide except the case name column at index 1, which gets the page
        /// width minus 75 per column; with four money columns kept there are six cells, so the name
        /// column gets PageWidth minus 450.
        /// </summary>
        private Table CreateNewTable(IEnumerable<CaseWithSpecifiedSalary.ColumnType> columnsForSkip)
        {
            var table = new Table { CellSpacing = 0 };
            var headRow = CaseWithSpecifiedSalary.CreateTableHeadRow(columnsForSkip);
            table.RowGroups.Add(new TableRowGroup());
            for (int i = 0; i < headRow.Cells.Count; i++)
            {
                double width = 75;
                if (i == 1)
                    width = _document.PageWidth - (width * headRow.Cells.Count);
                table.Columns.Add(new TableColumn { Width = new GridLength(width) });
            }
            headRow.SetBottomLine();
            table.RowGroups[0].Rows.Add(headRow);
            table.CellSpacing = 0;
            return table;
        }

        /// <summary>
        /// Dictionary of per-case totals keyed by case Id; each Add method creates a zeroed entry
        /// the first time it sees a case, then adds the value onto one bucket, so 100 and then 50
        /// hourly for one case gives HourlyBased 150.
        /// </summary>
        private class CaseWithSpecifiedSalaryList: Dictionary<Guid, CaseWithSpecifiedSalary>
        {
            public void AddHourlyBased(Case c, decimal value)
            {
                AddCaseIfNeeded(c);
                this[c.Id].HourlyBased += value;
            }

            public void AddFixedPrice(Case c, decimal value)
            {
                AddCaseIfNeeded(c);
                this[c.Id].FixedPrice += value;
            }

            public void AddSubscription(Case c, decimal value)
            {
                AddCaseIfNeeded(c);
                this[c.Id].Subscription += value;
            }

            public void AddReduction(Case c, decimal value)
            {
                AddCaseIfNeeded(c);
                this[c.Id].Reduction += value;
            }

            public void AddInsolvency(Case c, decimal value)
            {
                AddCaseIfNeeded(c);
                this[c.Id].Insolvency += value;
            }

            public void AddRetainer(Case c, decimal value)
            {
                AddCaseIfNeeded(c);
                this[c.Id].Retainer += value;
            }

            public void AddProDeo(Case c, decimal value)
            {
                AddCaseIfNeeded(c);
                this[c.Id].ProDeo += value;
            }

            public void AddOther(Case c, decimal value)
            {
                AddCaseIfNeeded(c);
                this[c.Id].Other += value;
            }

            /// <summary>
            /// Keeps one entry per case Id; the Case stored is the first one passed, and later
            /// calls only reuse that entry.
            /// </summary>
            private void AddCaseIfNeeded(Case c)
            {
                if (ContainsKey(c.Id))
                    return;

                Add(c.Id, new CaseWithSpecifiedSalary { Case = c});
            }
        }

        /// <summary>
        /// One report row: the case plus a decimal total per turnover bucket, each starting at
        /// zero.
        /// </summary>
        private class CaseWithSpecifiedSalary
        {
            public Case Case { get; set; }
            public decimal HourlyBased { get; set; }
            public decimal FixedPrice { get; set; }
            public decimal Subscription { get; set; }
            public decimal Reduction { get; set; }
            public decimal ProDeo { get; set; }
            public decimal Insolvency { get; set; }
            public decimal Retainer { get; set; }
            public decimal Other { get; set; }

            /// <summary>
            /// Order of the money columns; the head, case and total row builders all add cells in
            /// this order, so headers, values and totals line up.
            /// </summary>
            public enum ColumnType { HourlyBased, FixedPrice, Subscription, Reduction, ProDeo, Insolvency, Retainer, Other, }

            /// <summary>
            /// The label fills the first cell and the second stays empty under the case name
            /// column, which keeps each money total under its header.
            /// </summary>
            public static TableRow CreateTotalRow(IEnumerable<CaseWithSpecifiedSalary> cases, IEnumerable<ColumnType> columnsForSkip)
            {
                var row = new TableRow();
                row.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));
                row.Cells.Add(new TableCell());
                AddCell(columnsForSkip, ColumnType.HourlyBased, row, CreateMoneyCell(cases.Sum(c => c.HourlyBased)));
                AddCell(columnsForSkip, ColumnType.FixedPrice, row, CreateMoneyCell(cases.Sum(c => c.FixedPrice)));
                AddCell(columnsForSkip, ColumnType.Subscription, row, CreateMoneyCell(cases.Sum(c => c.Subscription)));
                AddCell(columnsForSkip, ColumnType.Reduction, row, CreateMoneyCell(cases.Sum(c => c.Reduction)));
                AddCell(columnsForSkip, ColumnType.ProDeo, row, CreateMoneyCell(cases.Sum(c => c.ProDeo)));
                AddCell(columnsForSkip, ColumnType.Insolvency, row, CreateMoneyCell(cases.Sum(c => c.Insolvency)));
                AddCell(columnsForSkip, ColumnType.Retainer, row, CreateMoneyCell(cases.Sum(c => c.Retainer)));
                AddCell(columnsForSkip, ColumnType.Other, row, CreateMoneyCell(cases.Sum(c => c.Other)));
                return row;
            }

            /// <summary>
            /// A column is skipped when its sum over the given cases is exactly zero, so amounts
            /// that cancel out also hide it: Reduction totals of 100 and -100 sum to 0 and drop the
            /// column even though both rows had values.
            /// </summary>
            public static IEnumerable<ColumnType> DetermineSkippedColumns(IEnumerable<CaseWithSpecifiedSalary> cases)
            {
                ICollection<ColumnType> columnsForSkip = new List<ColumnType>();
                if (cases.Sum(c => c.HourlyBased) == 0)
                    columnsForSkip.Add(ColumnType.HourlyBased);
                if (cases.Sum(c => c.FixedPrice) == 0)
                    columnsForSkip.Add(ColumnType.FixedPrice);
                if (cases.Sum(c => c.Subscription) == 0)
                    columnsForSkip.Add(ColumnType.Subscription);
                if (cases.Sum(c => c.Reduction) == 0)
                    columnsForSkip.Add(ColumnType.Reduction);
                if (cases.Sum(c => c.ProDeo) == 0)
                    columnsForSkip.Add(ColumnType.ProDeo);
                if (cases.Sum(c => c.Insolvency) == 0)
                    columnsForSkip.Add(ColumnType.Insolvency);
                if (cases.Sum(c => c.Retainer) == 0)
                    columnsForSkip.Add(ColumnType.Retainer);
                if (cases.Sum(c => c.Other) == 0)
                    columnsForSkip.Add(ColumnType.Other);
                return columnsForSkip;
            }

            public TableRow CreateTableRow(IEnumerable<ColumnType> columnsForSkip)
            {
                var row = new TableRow();
                row.Cells.Add(new TableCell(ReportParagraphs.Standard(Case.Number)));
                row.Cells.Add(new TableCell(ReportParagraphs.Standard(Case.Name)));
                AddCell(columnsForSkip, ColumnType.HourlyBased, row, CreateMoneyCell(HourlyBased));
                AddCell(columnsForSkip, ColumnType.FixedPrice, row, CreateMoneyCell(FixedPrice));
                AddCell(columnsForSkip, ColumnType.Subscription, row, CreateMoneyCell(Subscription));
                AddCell(columnsForSkip, ColumnType.Reduction, row, CreateMoneyCell(Reduction));
                AddCell(columnsForSkip, ColumnType.ProDeo, row, CreateMoneyCell(ProDeo));
                AddCell(columnsForSkip, ColumnType.Insolvency, row, CreateMoneyCell(Insolvency));
                AddCell(columnsForSkip, ColumnType.Retainer, row, CreateMoneyCell(Retainer));
                AddCell(columnsForSkip, ColumnType.Other, row, CreateMoneyCell(Other));
                return row;
            }

            /// <summary>
            /// A zero amount gives an empty cell rather than a printed 0, so a row shows only the
            /// buckets that case used.
            /// </summary>
            private static TableCell CreateMoneyCell(decimal amount)
            {
                if (amount == 0)
                    return new TableCell();

                return new TableCell(ReportParagraphs.StandardAlignedRight(amount.MoneyToPrintableString()));
            }

            public static TableRow CreateTableHeadRow(IEnumerable<ColumnType> columnsForSkip)
            {
                var row = new TableRow();
                row.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Nummer")));
                row.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Dossiernaam")));
                AddCell(columnsForSkip, ColumnType.HourlyBased, row, new TableCell(ReportParagraphs.StandardBoldAlignedRight("Op uur\u00ADtarief")));
                AddCell(columnsForSkip, ColumnType.FixedPrice, row, new TableCell(ReportParagraphs.StandardBoldAlignedRight("Vaste prijs")));
                AddCell(columnsForSkip, ColumnType.Subscription, row, new TableCell(ReportParagraphs.StandardBoldAlignedRight("Abon\u00ADnement")));
                AddCell(columnsForSkip, ColumnType.Reduction, row, new TableCell(ReportParagraphs.StandardBoldAlignedRight("Korting / mutatie")));
                AddCell(columnsForSkip, ColumnType.ProDeo, row, new TableCell(ReportParagraphs.StandardBoldAlignedRight("Toevoe\u00ADging")));
                AddCell(columnsForSkip, ColumnType.Insolvency, row, new TableCell(ReportParagraphs.StandardBoldAlignedRight("Insolventies")));
                AddCell(columnsForSkip, ColumnType.Retainer, row, new TableCell(ReportParagraphs.StandardBoldAlignedRight("Voorschot")));
                AddCell(columnsForSkip, ColumnType.Other, row, new TableCell(ReportParagraphs.StandardBoldAlignedRight("Overig")));
                return row;
            }

            /// <summary>
            /// Adds the cell only when its column is not in the skip list; the caller builds the
            /// cell either way.
            /// </summary>
            private static void AddCell(IEnumerable<ColumnType> columnsForSkip, ColumnType column, TableRow row, TableCell cell)
            {
                if (!columnsForSkip.Contains(column))
                    row.Cells.Add(cell);
            }
        }

        /// <summary>
        /// Placeholder for turnover with no case; its Id is forced to Guid.Empty to match the key
        /// that ReadData stores it under.
        /// </summary>
        private class EmptyCase : Case
        {
            public EmptyCase()
            {
                Name = "(geen dossier)";
            }

            public override Guid Id => Guid.Empty;
        }
    }
}
