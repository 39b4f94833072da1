/*
 * Builds a landscape A4 specification report for one final invoice. ReadData loads the invoice
 * picked through the InvoiceId question, its invoiced activities, and the distinct cases those
 * activities refer to. GenerateDocument adds a title with the invoice number and a nine-column
 * table. The table has a header row, one row per case ordered by case number with that case's
 * summed duration and amount, and a closing total row. GenerateDocument relies on _invoice, _cases
 * and _invoicedActivities, which only ReadData fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Norlania.DataAccess.AbstractClasses;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.Printing;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    public class InsideCaseManagementSpecification: ManagementReportAbstract
    {
        /// <summary>
        /// Width for the six narrow columns. With the three wider columns below, the table totals 6
        /// × 80 + 3 × 150 = 930 units.
        /// </summary>
        private const int _dataColWidth = 80;
        /// <summary>
        /// Width for the insurer, employer and employee name columns.
        /// </summary>
        private const int _infoColWidth = 150;
        private FinalInvoice _invoice;
        private CaseList _cases;
        private ICollection<InvoicedActivity> _invoicedActivities;

        /// <summary>
        /// The only question this report asks. Its Guid answer selects the invoice that ReadData
        /// loads.
        /// </summary>
        public ReportQuestion<Guid> InvoiceId = new ReportQuestion<Guid> {Question = "Declaratie", QuestionType = QuestionTypeEnum.Invoice };

        public InsideCaseManagementSpecification()
        {
            _title = "Inside Case Management: Factuurspecificatie";
            _description = "Factuurspecificatie voor volmachtspartij.";
            _questions = new List<ReportQuestion>
            {
                InvoiceId,
            };
        }

        protected override void ReadData()
        {
            // An empty Guid means the question was not answered, so no invoice can be loaded.
            if (Guid.Empty.Equals(InvoiceId.TypedAnswer))
            {
                throw new InvalidOperationException("InvoiceId is not set");
            }

            _invoice = new FinalInvoice(InvoiceId.TypedAnswer);
            _invoicedActivities = _invoice.InvoicedActivities;

            // Distinct keeps each case id once, even when a case has several invoiced activities.
            var caseFilter = new CaseFilter {CaseIds = _invoicedActivities.Select(act => act.CaseId).Distinct()};
            _cases = new CaseList();
            _cases.ReadList(caseFilter);
        }

        protected override void GenerateDocument()
        {
            SetA4Landscape(_document, 1.0);
            _document.Blocks.Add(ReportParagraphs.DocumentTitle("Declaratie: " + _invoice.Number));
            AddInsideCaseSpecificationTable();
        }

        private void AddInsideCaseSpecificationTable()
        {
            var table = CreateNewTable();

            int totalDurationInMinutes = 0;
            decimal totalAmount = default;
            // Rows and totals are built only from the cases read back by ReadData. Activities
            // whose case is not in _cases add to neither the rows nor the totals.
            foreach (var clientCase in _cases.OrderBy(c => c.Number))
            {
                // This is a deferred query, so each of the two Sum calls below runs its own pass
                // over _invoicedActivities.
                var caseActivities = _invoicedActivities.Where(act => act.CaseId == clientCase.Id);
                var caseDurationInMinutes = caseActivities.Sum(act => act.Duration);
                var caseAmount = caseActivities.Sum(act => act.Amount);
                // A missing relationship or client gives an empty string instead of failing. The
                // extra fields are read by their literal names.
                var row = CreateNewRow(
                    clientCase.Number,
                    clientCase.GetExtraFieldValueAsDateTime("eerstziektedag"),
                    clientCase.GetExtraFieldValueAsString("polisnummer"),
                    clientCase.GetClientRelationshipByRoleNameOrCode("verzekeraar")?.Client?.CompanyFullName ?? string.Empty,
                    clientCase.GetClientRelationshipByRoleNameOrCode("werkgever")?.Client?.CompanyFullName ?? string.Empty,
                    clientCase.GetClientRelationshipByRoleNameOrCode("werknemer")?.Client?.FullName ?? string.Empty,
                    caseDurationInMinutes,
                    caseAmount);
                // The running totals equal the sum of the case rows shown above the total row.
                totalDurationInMinutes += caseDurationInMinutes;
                totalAmount += caseAmount;
                table.RowGroups[0].Rows.Add(row);
            }

            //Add total row:
            var totalLine = CreateTotalLine(totalDurationInMinutes, totalAmount);
            // Added after the loop, so the total row is always the last row, below the header and
            // every case row.
            table.RowGroups[0].Rows.Add(totalLine);

            _document.Blocks.Add(table);
        }

        /// <summary>
        /// The cells must keep the same order as the columns in CreateNewTable. For example, 90
        /// minutes fills the two time columns with "90" and the hour value 1.5 from FormatAsHours.
        /// </summary>
        private TableRow CreateNewRow(string caseNumber, DateTime firstAbsentDate, string casePolisnummer, string caseVerzekeraar, string caseWerkgever, string caseWerknemer, 
            int caseTimeInMinutes, decimal caseAmount)
        {
            var row = new TableRow
            {
                Cells =
                {
                    new TableCell(ReportParagraphs.Standard(caseNumber)),
                    new TableCell(ReportParagraphs.Standard(DateTools.ToShortDutchDate(firstAbsentDate))),
                    new TableCell(ReportParagraphs.Standard(casePolisnummer)),
                    new TableCell(ReportParagraphs.Standard(caseVerzekeraar)),
                    new TableCell(ReportParagraphs.Standard(caseWerkgever)),
                    new TableCell(ReportParagraphs.Standard(caseWerknemer)),
                    new TableCell(ReportParagraphs.StandardAlignedRight(caseTimeInMinutes.ToString())),
                    new TableCell(ReportParagraphs.StandardAlignedRight(FormatAsHours(caseTimeInMinutes))),
                    new TableCell(ReportParagraphs.StandardAlignedRight(FormatAmount(caseAmount))),
                }
            };
            return row;
        }

        /// <summary>
        /// The five empty cells put the "Totaal" label in the Werknemer column, so the three totals
        /// line up under the numeric columns.
        /// </summary>
        private TableRow CreateTotalLine(int totalDurationInMinutes, decimal totalAmount)
        {
            var row = new TableRow
            {
                Cells =
                {
                    new TableCell(),
                    new TableCell(),
                    new TableCell(),
                    new TableCell(),
                    new TableCell(),
                    new TableCell(ReportParagraphs.StandardBold("Totaal")),
                    new TableCell(ReportParagraphs.StandardBoldAlignedRight(totalDurationInMinutes.ToString())),
                    new TableCell(ReportParagraphs.StandardBoldAlignedRight(FormatAsHours(totalDurationInMinutes))),
                    new TableCell(ReportParagraphs.StandardBoldAlignedRight(FormatAmount(totalAmount))),
                }
            };
            Elements.SetTopLine(row);

            return row;
        }

        private Table CreateNewTable()
        {
            var table = new Table{CellSpacing = 0.0};
            var headerRow = new TableRow();
            // A single row group is created up front. The header, case rows and total row all go
            // into RowGroups[0].
            table.RowGroups.Add(new TableRowGroup());

            table.Columns.Add(new TableColumn { Width = new GridLength(_dataColWidth) });
            // The header flag is true only for the last three columns, whose data cells use the
            // right-aligned paragraph styles.
            headerRow.Cells.Add(CreateHeaderCell("Dossiernr", false));

            table.Columns.Add(new TableColumn { Width = new GridLength(_dataColWidth) });
            headerRow.Cells.Add(CreateHeaderCell("Eerste ziektedag", false));

            table.Columns.Add(new TableColumn { Width = new GridLength(_dataColWidth) });
            headerRow.Cells.Add(CreateHeaderCell("Polisnummer", false));

            table.Columns.Add(new TableColumn { Width = new GridLength(_infoColWidth) });
            headerRow.Cells.Add(CreateHeaderCell("Verzekeraar", false));

            table.Columns.Add(new TableColumn { Width = new GridLength(_infoColWidth) });
            headerRow.Cells.Add(CreateHeaderCell("Werkgever", false));

            table.Columns.Add(new TableColumn { Width = new GridLength(_infoColWidth) });
            headerRow.Cells.Add(CreateHeaderCell("Werknemer", false));

            table.Columns.Add(new TableColumn { Width = new GridLength(_dataColWidth) });
            headerRow.Cells.Add(CreateHeaderCell("Tijd in min.", true));

            table.Columns.Add(new TableColumn { Width = new GridLength(_dataColWidth) });
            headerRow.Cells.Add(CreateHeaderCell("Tijd in uren", true));

            table.Columns.Add(new TableColumn { Width = new GridLength(_dataColWidth) });
            headerRow.Cells.Add(CreateHeaderCell("Bedrag", true));

            // The header is added before any data row, so it becomes the first row of the group.
            table.RowGroups[0].Rows.Add(headerRow);

            table.CellSpacing = 0.0;

            return table;
        }

        /// <summary>
        /// Check of de rapportage zichtbaar moet zijn voor de gegeven klantnaam
        /// </summary>
        public override bool VisibleForThisCustomer(string licensedName)
        {
            // The result does not depend on licensedName. It depends only on
            // InsideCaseSpecificationBody.ConditionsOk().
            return InsideCaseSpecificationBody.ConditionsOk();
        }

        private string FormatAmount(decimal amount)
        {
            // Amounts and hour values go through the same ToDutchDecimalString call with the same
            // argument.
            return amount.ToDutchDecimalString(5);
        }

        private string FormatAsHours(int minutes)
        {
            // The cast to decimal comes before the division, so 90 minutes gives 1.5 instead of
            // the integer result 1.
            return ((decimal)minutes / 60).ToDutchDecimalString(5);
        }
    }
}
