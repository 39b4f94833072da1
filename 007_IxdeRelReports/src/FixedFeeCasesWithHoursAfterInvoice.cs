/*
 * Lists fixed-price cases on which unbilled time was recorded after an invoice date, grouped under
 * each selected case owner. ReadData runs one grouped query across cases, activities, fee
 * policies, client shares, invoices and fixed turnover, keeps one row per case in _rows, and sets
 * _showColumnCaseNumber. GenerateDocument reads both fields, so ReadData must have run first. For
 * each selected owner it writes a heading and then either a table from AddTableForLawyer or a "no
 * cases" line. CreateNewTable, CreateNewRow and CreateTotalRow all check _showColumnCaseNumber, so
 * header, data and total rows keep the same number of cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    public class FixedFeeCasesWithHoursAfterInvoice : ManagementReportAbstract
    {
        /// <summary>
        /// One output line per case. FirstActivity and LastActivity are the earliest and latest
        /// activity dates after the chosen invoice, and Duration is the sum of those activities'
        /// durations.
        /// </summary>
        private class RowData
        {
            public Guid CaseId { get; set; }
            public string CaseNumber { get; set; }
            public string CaseName { get; set; }
            public string ClientName { get; set; }
            public DateTime InvoiceDate { get; set; }
            public string InvoiceNumber { get; set; }
            public DateTime FirstActivity { get; set; }
            public DateTime LastActivity { get; set; }
            public int Duration { get; set; }
            public Guid CaseOwnerId { get; set; }
        }

        /// <summary>
        /// Rebuilt by each ReadData call, with at most one entry per case id.
        /// </summary>
        private List<RowData> _rows;

        /// <summary>
        /// The selected employees limit the query to their cases and also give the headings in
        /// GenerateDocument, so a selected owner with no matching cases still gets a heading.
        /// </summary>
        public ReportQuestion<List<Employee>>
            Employees =
                new ReportQuestion<List<Employee>>()
                {
                    Question = "Dossiereigenaar",
                    QuestionType = QuestionTypeEnum.SelectEmployees
                };

        /// <summary>
        /// Set at the end of ReadData. It is false when every loaded case number is null or
        /// whitespace, or when no rows were found.
        /// </summary>
        private bool _showColumnCaseNumber = true;

        public FixedFeeCasesWithHoursAfterInvoice()
            : base()
        {
            _title = "Dossier: Vaste-prijs-dossiers met uren na declaratiedatum";
            _description =
                "Dit rapport toont alle vaste-prijs-dossiers waarop uren zijn geschreven na de laatste honorariumdeclaratie.";

            _questions = new List<ReportQuestion>(new[]
            {
                Employees
            });
        }

        protected override void ReadData()
        {
            // Starting with a new list keeps repeated runs from piling up rows.
            _rows = new List<RowData>();
            using (var selectCaseData = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                // These tables are joined only through the equality conditions added to Where
                // below.
                selectCaseData.TableName = "Cases, Activities, FeePolicies, ActivityForClient, CaseForClient, Clients, Invoices, FixedTurnover";
                selectCaseData.AddField("CasesGUID");
                selectCaseData.AddField("ClientsGUID");
                selectCaseData.AddField("CasesNumber");
                selectCaseData.AddField("CasesName");
                selectCaseData.AddField("ClientsCompanyName");
                selectCaseData.AddField("ClientsLastname");
                selectCaseData.AddField("CaseForClientPercentage");
                selectCaseData.AddField("CasesDefaultLawyerGUID");
                selectCaseData.AddField("InvoicesDate");
                selectCaseData.AddField("InvoicesNumber");
                selectCaseData.AddGroupByFields();
                // The MIN, MAX and SUM added here are read back below as MinOfActivitiesDate,
                // MaxOfActivitiesDate and Duration.
                selectCaseData.AddMin("ActivitiesDate");
                selectCaseData.AddMax("ActivitiesDate");
                selectCaseData.AddSumAs("ActivitiesDuration", "Duration");
                selectCaseData.Where.AddWhere("CasesGUID=ActivitiesCaseGUID");
                selectCaseData.Where.AddWhere("CasesFeePolicyGUID=FeePoliciesGUID");
                selectCaseData.Where.AddWhere("ActivityForClientActivityGUID=ActivitiesGUID");
                // An activity counts only for the client it is booked for, and that client must
                // also be linked to the case and own the invoice. This gives one grouped row per
                // case, client and invoice.
                selectCaseData.Where.AddWhere("ActivityForClientClientGUID=CaseForClientClientGUID");
                selectCaseData.Where.AddWhere("ActivityForClientClientGUID=ClientsGUID");
                selectCaseData.Where.AddWhere("ActivitiesCaseGUID=CaseForClientCaseGUID");
                selectCaseData.Where.AddWhere("InvoicesClientGUID=ClientsGUID");
                selectCaseData.Where.AddWhere("InvoicesCaseGUID=CasesGUID");
                selectCaseData.Where.AddWhere("InvoicesGUID=FixedTurnoverInvoiceGUID");
                selectCaseData.Where.AddWhere("FixedTurnoverType", TurnoverType.WorkForClient);
                selectCaseData.Where.AddWhere("CasesIsDeleted", false);
                selectCaseData.Where.AddWhere("CasesPhase", CasePhase.Ready, DbFieldComparer.IsNot);
                selectCaseData.Where.AddWhere("CasesType", CaseType.Normal);
                // Only cases whose default lawyer is one of the selected employees are returned.
                selectCaseData.Where.AddWhere("CasesDefaultLawyerGUID", Employees.TypedAnswer.Select(employee => employee.Id));
                // Pro deo cases are excluded at both levels: the case flag may be anything but
                // True, while the per-client flag must be exactly False and the client share must
                // be above zero.
                selectCaseData.Where.AddWhere("CasesIsProDeo", Trivalent.True, DbFieldComparer.IsNot);
                selectCaseData.Where.AddWhere("CaseForClientProDeo", Trivalent.False);
                selectCaseData.Where.AddWhere("CaseForClientPercentage", 0, DbFieldComparer.Greater);
                selectCaseData.Where.AddWhere("CaseForClientIsDeleted", false);
                selectCaseData.Where.AddWhere("InvoicesIsDeleted", false);
                selectCaseData.Where.AddWhere("InvoicesIsConcept", false);
                selectCaseData.Where.AddWhere("FeePoliciesType", FeePolicyType.FixedPrice);
                selectCaseData.Where.AddWhere("ActivitiesIsDeleted", false);
                selectCaseData.Where.AddWhere("ActivitiesIsCanceled", false);
                selectCaseData.Where.AddWhere("ActivityForClientIsDeleted", false);
                // Only activity shares that are still unbilled and have a positive percentage are
                // counted.
                selectCaseData.Where.AddWhere("ActivityForClientIsBilled", false);
                selectCaseData.Where.AddWhere("ActivityForClientPercentage", decimal.Zero, DbFieldComparer.Greater);
                // The date test is applied per invoice row. Example: invoices dated 10 Jan and 1
                // Mar, activities on 5 Feb and 10 Mar. The 10 Jan row covers both activities
                // (first 5 Feb), and the 1 Mar row covers only 10 Mar. The 1 Mar row sorts first,
                // so it is the one kept.
                selectCaseData.Where.AddWhere("ActivitiesDate>InvoicesDate");
                selectCaseData.AddOrderByField("CasesName");
                selectCaseData.AddOrderByField("CasesGUID");
                selectCaseData.AddOrderByField("InvoicesDate", false);
                selectCaseData.Execute();
                // The query sorts by case name, then by case, then by newest invoice date first. Only the
                // first row seen for a case is kept, so a case shows its latest invoice. Later
                // rows for the same case, with older invoices or other clients, are skipped.
                Guid caseId = Guid.Empty;
                while (selectCaseData.Read())
                {
                    Guid row = selectCaseData.GetGuid("CasesGUID");
                    // This check works because all rows of a case are adjacent. Ordering by
                    // CasesGUID after CasesName keeps two cases with the same name from mixing.
                    if (row != caseId)
                    {
                        caseId = row;
                        // The company name is used when present; otherwise the client's last name
                        // is shown.
                        string clientName = string.IsNullOrEmpty(selectCaseData.GetString("ClientsCompanyName"))
                            ? selectCaseData.GetString("ClientsLastname")
                            : selectCaseData.GetString("ClientsCompanyName");
                        RowData rowData = new RowData()
                        {
                            CaseId = row,
                            CaseNumber = selectCaseData.GetString("CasesNumber"),
                            CaseName = selectCaseData.GetString("CasesName"),
                            ClientName = clientName,
                            FirstActivity = selectCaseData.GetDateTime("MinOfActivitiesDate"),
                            LastActivity = selectCaseData.GetDateTime("MaxOfActivitiesDate"),
                            Duration = selectCaseData.GetInteger("Duration"),
                            InvoiceDate = selectCaseData.GetDateTime("InvoicesDate"),
                            InvoiceNumber = selectCaseData.GetString("InvoicesNumber"),
                            CaseOwnerId = selectCaseData.GetGuid("CasesDefaultLawyerGUID")
                        };
                        _rows.Add(rowData);
                    }
                }
            }

            // This decides whether the case number column is shown at all.
            _showColumnCaseNumber = _rows.Any(line => !String.IsNullOrWhiteSpace(line.CaseNumber));
        }

        protected override void GenerateDocument()
        {
            SetA4Landscape(_document, 1);
            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
            _document.Blocks.Add(ReportParagraphs.Standard(_description));
            _document.Blocks.Add(ReportParagraphs.Standard(DateTools.ToLongDutchDate(DateTime.Today, false)));
            // The loop runs over the selected employees, not over the data, so owners appear
            // sorted by full name whether or not they have rows.
            foreach (var caseOwner in Employees.TypedAnswer.OrderBy(lawyer => lawyer.FullName))
            {
                _document.Blocks.Add(ReportParagraphs.H1("Dossiereigenaar: " + caseOwner.FullName));
                if (_rows.Any(record => record.CaseOwnerId == caseOwner.Id))
                {
                    AddTableForLawyer(caseOwner.Id);
                }
                else
                {
                    _document.Blocks.Add(ReportParagraphs.Standard("Geen dossiers gevonden."));
                }
            }
        }

        /// <summary>
        /// Builds the table with its column widths and a header row as the first row of its single
        /// row group. Data and total rows are later added to that same group.
        /// </summary>
        private Table CreateNewTable()
        {
            int widthCaseNumber = 100;
            int widthCaseName = 200;

            Table table = new Table()
            {
                CellSpacing = 0,
            };
            TableRow row = new TableRow();
            table.RowGroups.Add(new TableRowGroup());
            if (_showColumnCaseNumber)
            {
                table.Columns.Add(new System.Windows.Documents.TableColumn() { Width = new GridLength(widthCaseNumber) });
                row.Cells.Add(CreateHeaderCell("Dossiernr", false));
            }
            else
            {
                // When the case number column is dropped, half its width goes to the name width,
                // which both the case name and client columns use: 200 becomes 250. The total
                // stays at 975 either way (100+200+200+4×100+75 = 250+250+4×100+75).
                widthCaseName += widthCaseNumber / 2;
                widthCaseNumber = 0;
            }
            table.Columns.Add(new System.Windows.Documents.TableColumn() { Width = new GridLength(widthCaseName) });
            row.Cells.Add(CreateHeaderCell("Dossiernaam", false));
            table.Columns.Add(new System.Windows.Documents.TableColumn() { Width = new GridLength(widthCaseName) });
            row.Cells.Add(CreateHeaderCell("Cliënt / Debiteur", false));
            table.Columns.Add(new System.Windows.Documents.TableColumn() { Width = new GridLength(100) });
            row.Cells.Add(CreateHeaderCell("Decl. datum", false));
            table.Columns.Add(new System.Windows.Documents.TableColumn() { Width = new GridLength(100) });
            row.Cells.Add(CreateHeaderCell("Decl. nummer", false));
            table.Columns.Add(new System.Windows.Documents.TableColumn() { Width = new GridLength(100) });
            row.Cells.Add(CreateHeaderCell("Eerste tijdr.", false));
            table.Columns.Add(new System.Windows.Documents.TableColumn() { Width = new GridLength(100) });
            row.Cells.Add(CreateHeaderCell("Laatste tijdr.", false));
            table.Columns.Add(new System.Windows.Documents.TableColumn() { Width = new GridLength(75) });
            row.Cells.Add(CreateHeaderCell("Tijdsduur", true));

            table.RowGroups[0].Rows.Add(row);
            table.CellSpacing = 0;
            return table;
        }

        /// <summary>
        /// Cells must follow the header order from CreateNewTable. Dates go through DateToString,
        /// and the duration is formatted and aligned right like its header.
        /// </summary>
        private TableRow CreateNewRow(RowData rowData)
        {
            TableRow row = new TableRow();
            if (_showColumnCaseNumber)
            {
                row.Cells.Add(new TableCell(ReportParagraphs.Standard(rowData.CaseNumber)));
            }
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(rowData.CaseName)));
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(rowData.ClientName)));
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(NorlaniaToStringConverter.DateToString(rowData.InvoiceDate))));
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(rowData.InvoiceNumber)));
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(NorlaniaToStringConverter.DateToString(rowData.FirstActivity))));
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(NorlaniaToStringConverter.DateToString(rowData.LastActivity))));
            row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(rowData.Duration))));
            return row;
        }

        /// <summary>
        /// "Totaal" fills the first cell and blank cells fill the rest, so the total lands in the
        /// last column. That is 8 cells with the case number column (1+1+5+1) and 7 without it
        /// (1+5+1), matching the header.
        /// </summary>
        private TableRow CreateTotalRow(IEnumerable<RowData> rows)
        {
            TableRow row = new TableRow();
            // Sums the raw Duration values first and formats only the result, so the total is not
            // built from formatted text.
            int durationTotal = rows.Sum(openActivity => openActivity.Duration);
            row.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));
            if (_showColumnCaseNumber)
                row.Cells.Add(new TableCell());
            row.Cells.Add(new TableCell());
            row.Cells.Add(new TableCell());
            row.Cells.Add(new TableCell());
            row.Cells.Add(new TableCell());
            row.Cells.Add(new TableCell());
            row.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(GlobalMethods.FormatDuration(durationTotal))));
            Elements.SetTopLine(row);
            return row;
        }

        /// <summary>
        /// Adds one owner's cases, sorted by case name, as a table, or adds nothing when the owner
        /// has none. The query is deferred, so Any, the foreach and CreateTotalRow each filter
        /// _rows again, and the total covers exactly the rows listed.
        /// </summary>
        protected void AddTableForLawyer(Guid caseOwnerId)
        {
            var rows = _rows.Where(record => record.CaseOwnerId == caseOwnerId).OrderBy(record => record.CaseName);
            if (rows.Any())
            {
                Table table = CreateNewTable();
                foreach (var row in rows)
                {
                    TableRow tableRow = CreateNewRow(row);
                    table.RowGroups[0].Rows.Add(tableRow);
                }
                // The total row is added after all data rows so that it appears last, under the
                // final case.
                table.RowGroups[0].Rows.Add(CreateTotalRow(rows));
                _document.Blocks.Add(table);
            }
        }
    }
}
