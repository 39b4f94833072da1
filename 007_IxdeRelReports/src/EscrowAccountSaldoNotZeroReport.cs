/*
 * Lists, for each selected case owner, the cases whose escrow account balance is not zero.
 * ReadData sums escrow entries per case in SQL, keeps only cases owned by the chosen employees,
 * and stores one EscrowPaymentsInformation per case. GenerateDocument then groups these by owner
 * and writes a heading plus a table with its own total for each owner.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Documents;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using UriosCommon.BusinessLayer.Entities;
using IxdeRel.WpfDocument;
using System.Linq;

namespace IxdeRel.Reports
{
    public class EscrowAccountSaldoNotZeroReport : ManagementReportAbstract
    {
        List<EscrowPaymentsInformation> _escrowPaymentsList;

        /// <summary>
        /// The selected employees serve both to filter cases by default lawyer and to look up the
        /// owner names shown in headings.
        /// </summary>
        public ReportQuestion<List<Employee>> Employees = new ReportQuestion<List<Employee>> { Question = "Dossiereigenaar", QuestionType = QuestionTypeEnum.SelectEmployees };

        public EscrowAccountSaldoNotZeroReport()
        {
            NeedsModuleManagementReports = false;

            _title = "Derdengeld: Dossiers met openstaand saldo";
            _description = "Toont een lijst met alle dossiers waar het saldo in de derdengeldrekening niet nul is.";

            _questions = new List<ReportQuestion> { Employees };
        }

        protected override void ReadData()
        {
            _escrowPaymentsList = new List<EscrowPaymentsInformation>();

            using (IDbSelectCommand selectCmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                // The two tables are linked by the EscrowAccountCaseGUID=CasesGUID condition
                // below.
                selectCmd.TableName = "Cases, EscrowAccount";                

                selectCmd.AddSum("EscrowAccountAmount");
                selectCmd.AddField("CasesName");
                selectCmd.AddField("CasesNumber");
                selectCmd.AddField("CasesDefaultLawyerGUID");
                
                selectCmd.Where.AddWhere("EscrowAccountCaseGUID=CasesGUID");
                selectCmd.Where.AddWhere("CasesDefaultLawyerGUID", Employees.TypedAnswer.Select(employee => employee.Id));
                selectCmd.Where.AddWhere("EscrowAccountIsDeleted", false);
                selectCmd.Where.AddWhere("CasesIsDeleted", false);

                selectCmd.AddGroupByField("CasesName");
                selectCmd.AddGroupByField("CasesNumber");
                selectCmd.AddGroupByField("CasesDefaultLawyerGUID");

                // Keeps positive and negative balances alike: entries of 500 and -500 sum to 0 and
                // drop out, while 500 and -200 leave 300 and stay.
                selectCmd.Having.AddWhere("Sum(EscrowAccountAmount) <> 0");
                
                selectCmd.Execute();

                while (selectCmd.Read())
                {
                    var escrowPaymentsInformation = new EscrowPaymentsInformation()
                    {
                        CasesName = selectCmd.GetString("CasesName"),
                        CasesNumber = selectCmd.GetString("CasesNumber"),
                        OwnerId = selectCmd.GetGuid("CasesDefaultLawyerGUID"),
                        EscrowAccountSum = selectCmd.GetDecimal("SumOfEscrowAccountAmount"),
                        OwnerName = Employees.TypedAnswer.First(emp => emp.Id == selectCmd.GetGuid("CasesDefaultLawyerGUID")).FullName
                    };
                    
                    _escrowPaymentsList.Add(escrowPaymentsInformation);
                }
            }           
        }
        
        protected override void GenerateDocument()
        {
            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));

            // Ordering before GroupBy makes the owner sections come out alphabetically, since
            // GroupBy yields groups in the order each key first appears.
            foreach (IGrouping<Guid, EscrowAccountSaldoNotZeroReport.EscrowPaymentsInformation> information in _escrowPaymentsList
                .OrderBy(i => i.OwnerName)
                .ThenBy(i => i.CasesName)
                .GroupBy(group => group.OwnerId))
            {
                // No heading is written for a group whose owner id is Guid.Empty; its table is
                // still added.
                if (information.Key != Guid.Empty)
                {
                    _document.Blocks.Add(ReportParagraphs.H1(Employees.TypedAnswer.First(sender => sender.Id == information.Key).FullName));
                }
                
                _document.Blocks.Add(CreateAccountTable(information));
            }
        }

        private Table CreateAccountTable(IEnumerable<EscrowPaymentsInformation> escrowPaymentsInformation)
        {
            var table = CreateNewTable();

            // Rows are sorted again by case number here, so the case-name order set in
            // GenerateDocument does not carry into the table.
            foreach (var record in escrowPaymentsInformation.OrderBy(record => record.CasesNumber))
            {
                TableRow resultTableRow = CreateNewRow(record);
                table.RowGroups[0].Rows.Add(resultTableRow);
            }

            // Each owner's table gets its own total; no overall total is written.
            table.RowGroups[0].Rows.Add(CreateTotalRow(escrowPaymentsInformation));

            return table;
        }

        Table CreateNewTable()
        {
            var table = new Table() { CellSpacing = 0 };
            var tableRow = new TableRow();

            table.RowGroups.Add(new TableRowGroup());
            table.Columns.Add(new TableColumn() { Width = new GridLength(200) });
            tableRow.Cells.Add(CreateHeaderCell("Dossiernr"));

            table.Columns.Add(new TableColumn() { Width = new GridLength(200) });
            tableRow.Cells.Add(CreateHeaderCell("Dossier"));            

            table.Columns.Add(new TableColumn() { Width = new GridLength(200) });
            tableRow.Cells.Add(CreateHeaderCell("Saldo", true));

            table.RowGroups[0].Rows.Add(tableRow);
            table.CellSpacing = 0;

            return table;
        }

        TableRow CreateNewRow(EscrowPaymentsInformation escrowPaymentsInformation)
        {
            return new TableRow
            {
                Cells =
                    {
                        new TableCell(ReportParagraphs.Standard(escrowPaymentsInformation.CasesNumber)),
                        new TableCell(ReportParagraphs.Standard(escrowPaymentsInformation.CasesName)),
                        new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(escrowPaymentsInformation.EscrowAccountSum))),
                    }
            };
        }

        /// <summary>
        /// Three cells match the three columns, so the total sits under Saldo.
        /// </summary>
        TableRow CreateTotalRow(IEnumerable<EscrowPaymentsInformation> escrowPaymentsInformation)
        {
            TableRow tableRow = new TableRow();
            var totalAmount = escrowPaymentsInformation.Sum(escrowPayments => escrowPayments.EscrowAccountSum);

            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));
            tableRow.Cells.Add(new TableCell());
            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(totalAmount))));
            Elements.SetTopLine(tableRow);

            return tableRow;
        }

        /// <summary>
        /// Private nested type; inside this report it hides the namespace-level
        /// EscrowPaymentsInformation, which has different members.
        /// </summary>
        private class EscrowPaymentsInformation
        {
            public Guid OwnerId { get; set; }
            public string CasesNumber { get; set; }
            public string CasesName { get; set; }            
            public decimal EscrowAccountSum { get; set; }
            public string OwnerName { get; set; }
        }
    }
}
