/*
 * Builds a report of debit invoices still open on a chosen date, showing the amount paid up to
 * that date and the balance due. ReadData runs one grouped SQL query over clients, invoices and
 * payments, optionally limited to the chosen senders. It turns each row into a
 * DebtorsBalanceInformation, then filters and sorts the rows into _resultList. GenerateDocument
 * reads only _resultList, so ReadData must have run first. It lays out one landscape table with a
 * header row, one row per invoice and a total row.
 */
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    public class DebtorsBalanceReport : ManagementReportAbstract
    {
        CompanyStructure _companyStructure;
        /// <summary>
        /// Ids of the senders chosen in the Senders question; set to null when nothing was chosen
        /// or the configuration has no company structure.
        /// </summary>
        List<Guid> _senderIds;

        List<DebtorsBalanceInformation> _debtorsBalanceInformationList;
        /// <summary>
        /// Rows from _debtorsBalanceInformationList whose balance exceeds 0.05, ordered by invoice
        /// date and then invoice number; this is the only list GenerateDocument prints.
        /// </summary>
        List<DebtorsBalanceInformation> _resultList;        
        
        /// <summary>
        /// Cut-off date: only invoices dated on or before it, and only payments dated on or before
        /// it, count toward the balance.
        /// </summary>
        public ReportQuestion<DateTime> Date = new ReportQuestion<DateTime> { Question = "Datum debiteurenstand", QuestionType = QuestionTypeEnum.Date };

        public DebtorsBalanceReport()
        {
            _title = "Debiteuren: Saldo op specifieke datum";
            _description = "Dit rapport toont de debiteurenstand op de ingegeven datum. Dit rapport kan erg handig zijn voor de jaarafronding, of om het debiteurensaldo van de boekhouder te vergelijken met de stand in Urios.";

            _questions = new List<ReportQuestion> { Date, Senders };
        }

        protected override void ReadData()
        {
            // Both lists are recreated on each call, so running the report again does not add to
            // earlier results.
            _debtorsBalanceInformationList = new List<DebtorsBalanceInformation>();
            _resultList = new List<DebtorsBalanceInformation>();
            
            _companyStructure = Configuration.Instance.GetCompanyStructure();

            // Sender ids are only collected when a company structure exists; the Where clauses
            // below add a sender condition only for WithCompanyLocations or WithOfficers.
            if (Senders.TypedAnswer != null && _companyStructure != CompanyStructure.NoCompanyStructure)
            {
                _senderIds = Senders.TypedAnswer.Select(sender => sender.Id).ToList();
            }
            else
            {
                _senderIds = null;
            }

            using (IDbSelectCommand selectCmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {                
                // The deleted flag and date conditions on Payments sit in the ON clause rather
                // than in WHERE. In WHERE they would drop invoices that have no payment, which the
                // LEFT JOIN keeps with null payment columns. Payments dated after the cut-off are
                // left out, so an invoice paid later still shows as open on the chosen date.
                // Clients is linked by the InvoicesClientGUID=ClientsGUID condition below.
                selectCmd.TableName = 
                    $"Clients"
                    + $",Invoices LEFT JOIN Payments ON PaymentsInvoiceGUID=InvoicesGUID AND PaymentsIsDeleted=0 AND (PaymentsDate IS NULL OR PaymentsDate<={DataCommandFactory.Instance.ConvertToSqlValue(Date.TypedAnswer, addQuotesAroundValues: true)})";

                selectCmd.AddField("InvoicesDate");
                selectCmd.AddField("InvoicesNumber");
                selectCmd.AddField("InvoicesCompanyName");
                selectCmd.AddField("InvoicesLastName");
                selectCmd.AddField("InvoicesCaseNumbers");
                selectCmd.AddField("InvoicesConcerning");
                selectCmd.AddField("InvoicesTotal");
                selectCmd.AddField("ClientsCompanyName");
                selectCmd.AddField("ClientsLastname");
                selectCmd.AddField("ClientsNumber");

                // SUM is an aggregate, so the per-invoice fields above need grouping; this is what
                // makes the payment sum come out per invoice.
                selectCmd.AddGroupByFields();
                
                // Read back below under the column name SumOfPaymentsAmount.
                selectCmd.AddSum("PaymentsAmount");
                
                selectCmd.Where.AddWhere("InvoicesClientGUID=ClientsGUID");
                // With company locations the senders are matched against the invoice's company,
                // and with officers against its employee; with no company structure no sender
                // condition is added.
                if (_companyStructure == CompanyStructure.WithCompanyLocations)
                {                    
                    selectCmd.Where.AddWhere("InvoicesCompanyGUID", _senderIds);
                }
                else if(_companyStructure == CompanyStructure.WithOfficers)
                {
                    selectCmd.Where.AddWhere("InvoicesEmployeeGUID", _senderIds);
                }    
                
                // Only debit invoices that are not deleted, not concepts, dated on or before the
                // cut-off and with a non-zero total qualify.
                selectCmd.Where.AddWhere("InvoicesIsDebet=1");
                selectCmd.Where.AddWhere("InvoicesDate",Date.TypedAnswer, DbFieldComparer.LessOrEqualThan);
                selectCmd.Where.AddWhere("InvoicesIsDeleted=0");
                selectCmd.Where.AddWhere("InvoicesIsConcept=0");
                selectCmd.Where.AddWhere("InvoicesTotal", 0, DbFieldComparer.NotEqualThan);
                
                // An invoice stays if it has no counted payments or if more than 0.05 remains. For
                // example, a total of 100.00 with payments of 60.00 and 39.97 leaves 0.03 and is
                // dropped, while 100.00 with one payment of 50.00 leaves 50.00 and stays. The null
                // case needs its own test because InvoicesTotal minus a null sum is null and fails
                // the comparison.
                selectCmd.Having.AddWhereOr(new[] { "SUM(PaymentsAmount) is null", "InvoicesTotal - SUM(PaymentsAmount) > 0.05" });

                selectCmd.Execute();

                while(selectCmd.Read())
                {
                    // DebtorName and ClientName each take the company name and fall back to the
                    // last name when the company name is null or empty.
                    var debtorsBalanceInformation = new DebtorsBalanceInformation()
                    {
                        InvoiceDate = selectCmd.GetDateTime("InvoicesDate"),
                        InvoiceNumber = selectCmd.GetString("InvoicesNumber"),
                        DebtorName = string.IsNullOrEmpty(selectCmd.GetString("InvoicesCompanyName")) ? selectCmd.GetString("InvoicesLastName") : selectCmd.GetString("InvoicesCompanyName"),
                        ClientName = string.IsNullOrEmpty(selectCmd.GetString("ClientsCompanyName")) ? selectCmd.GetString("ClientsLastname") : selectCmd.GetString("ClientsCompanyName"),
                        CaseNumbers = selectCmd.GetString("InvoicesCaseNumbers"),
                        CaseName = selectCmd.GetString("InvoicesConcerning"),
                        InvoiceTotal = selectCmd.GetDecimal("InvoicesTotal"),
                        AmountPaid = selectCmd.GetDecimal("SumOfPaymentsAmount"),
                        DebtorNumber = selectCmd.GetString("ClientsNumber"),
                    };

                    _debtorsBalanceInformationList.Add(debtorsBalanceInformation);
                }

                // Applies the 0.05 threshold again in memory, on AmountDue (InvoiceTotal minus
                // AmountPaid), so rows with 0.05 or less left are dropped here too; the sort gives
                // the printed order.
                _resultList = _debtorsBalanceInformationList
                    .Where(debtorsBalanceInformation => debtorsBalanceInformation.AmountDue > 0.05M)
                    .OrderBy(debtorsBalanceInformation => debtorsBalanceInformation.InvoiceDate)
                    .ThenBy(debtorsBalanceInformation => debtorsBalanceInformation.InvoiceNumber)
                    .ToList();
            }
        }

        /// <summary>
        /// An empty _resultList still yields a header row and a total row showing zero.
        /// </summary>
        protected override void GenerateDocument()
        {                        
            BaseReport.SetA4Landscape(_document, 1);

            _document.Blocks.Add(ReportParagraphs.DocumentTitle($"{_title} {DateTools.ToLongDutchDate(Date.TypedAnswer, false)}"));

            var resultTable = CreateNewTable();

            foreach (var debtorsBalanceInformation in _resultList)
            {
                var resultTableRow = CreateNewRow(debtorsBalanceInformation);
                resultTable.RowGroups[0].Rows.Add(resultTableRow);
            }         

            // Appended after all invoice rows so the total closes the table.
            resultTable.RowGroups[0].Rows.Add(CreateTotalRow(_resultList));
            
            _document.Blocks.Add(resultTable);
        }

        /// <summary>
        /// Creates the table with one row group that starts with the header row. The nine columns
        /// here must stay in step with the nine cells built by CreateNewRow and CreateTotalRow; the
        /// widths add up to 900.
        /// </summary>
        Table CreateNewTable()
        {
            var table = new Table() { CellSpacing = 0 };
            var tableRow = new TableRow();

            table.RowGroups.Add(new TableRowGroup());
            table.Columns.Add(new TableColumn() { Width = new GridLength(100) });
            tableRow.Cells.Add(CreateHeaderCell("Decl.datum"));

            table.Columns.Add(new TableColumn() { Width = new GridLength(100) });
            tableRow.Cells.Add(CreateHeaderCell("Decl.nr."));

            table.Columns.Add(new TableColumn() { Width = new GridLength(50) });
            tableRow.Cells.Add(CreateHeaderCell("Deb.nr."));

            table.Columns.Add(new TableColumn() { Width = new GridLength(150) });
            tableRow.Cells.Add(CreateHeaderCell("Debiteur"));

            table.Columns.Add(new TableColumn() { Width = new GridLength(100) });
            tableRow.Cells.Add(CreateHeaderCell("Dossiernr."));

            table.Columns.Add(new TableColumn() { Width = new GridLength(125) });
            tableRow.Cells.Add(CreateHeaderCell("Inzake"));

            table.Columns.Add(new TableColumn() { Width = new GridLength(100) });
            tableRow.Cells.Add(CreateHeaderCell("Decl.totaal", true));

            table.Columns.Add(new TableColumn() { Width = new GridLength(75) });
            tableRow.Cells.Add(CreateHeaderCell("Voldaan ", true));            

            table.Columns.Add(new TableColumn() { Width = new GridLength(100) });
            tableRow.Cells.Add(CreateHeaderCell("Openstaand ", true));

            table.RowGroups[0].Rows.Add(tableRow);
            table.CellSpacing = 0;

            return table;
        }

        /// <summary>
        /// One cell per column in header order; the debtor column shows DebtorName, or ClientName
        /// when the invoice carries no name of its own.
        /// </summary>
        TableRow CreateNewRow(DebtorsBalanceInformation debtorsBalanceInformation)
        {
            return new TableRow
            {
                Cells =
                    {
                        new TableCell(ReportParagraphs.Standard(NorlaniaToStringConverter.DateToString(debtorsBalanceInformation.InvoiceDate))),
                        new TableCell(ReportParagraphs.Standard(debtorsBalanceInformation.InvoiceNumber)),
                        new TableCell(ReportParagraphs.Standard(debtorsBalanceInformation.DebtorNumber)),
                        new TableCell(ReportParagraphs.Standard(string.IsNullOrEmpty(debtorsBalanceInformation.DebtorName) ? debtorsBalanceInformation.ClientName : debtorsBalanceInformation.DebtorName)),
                        new TableCell(ReportParagraphs.Standard(debtorsBalanceInformation.CaseNumbers)),
                        new TableCell(ReportParagraphs.Standard(debtorsBalanceInformation.CaseName)),
                        new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(debtorsBalanceInformation.InvoiceTotal))),
                        new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(debtorsBalanceInformation.AmountPaid))),
                        new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(debtorsBalanceInformation.AmountDue))),
                    }
            };
        }

        /// <summary>
        /// Sums AmountDue over the given rows, giving 0 when there are none. The label goes in the
        /// first column, seven empty cells follow, and the total lands in the ninth column under
        /// Openstaand.
        /// </summary>
        TableRow CreateTotalRow(IEnumerable<DebtorsBalanceInformation> debtorsBalances)
        {
            var tableRow = new TableRow();
            var totalAmount = debtorsBalances.Sum(debtorsBalance => debtorsBalance.AmountDue);            

            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));
            tableRow.Cells.Add(new TableCell());
            tableRow.Cells.Add(new TableCell());
            tableRow.Cells.Add(new TableCell());
            tableRow.Cells.Add(new TableCell());
            tableRow.Cells.Add(new TableCell());
            tableRow.Cells.Add(new TableCell());
            tableRow.Cells.Add(new TableCell());
            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(totalAmount))));

            Elements.SetTopLine(tableRow);            

            return tableRow;
        }

        /// <summary>
        /// One invoice row of the query; AmountDue is derived rather than read, e.g. a total of
        /// 1210.00 with 500.00 paid gives 710.00.
        /// </summary>
        private class DebtorsBalanceInformation
        {
            public DateTime InvoiceDate { get; set; }
            public string InvoiceNumber { get; set; }
            public string DebtorNumber { get; set; }
            public string DebtorName { get; set; }
            public string ClientName { get; set; }
            public string CaseNumbers { get; set; }
            public string CaseName { get; set; }
            public decimal InvoiceTotal { get; set; }            
            public decimal AmountPaid { get; set; }
            public decimal AmountDue { get { return InvoiceTotal - AmountPaid; } }
        }
    }
}
