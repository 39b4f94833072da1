/*
 * Builds a landscape report of escrow account entries for all non-deleted cases within a chosen
 * date range. ReadData must run before GenerateDocument: it queries the Cases table joined to its
 * escrow entries and fills _escrowPaymentsList, which GenerateDocument then reads. The company
 * structure setting controls two things: whether entries are filtered by the chosen senders, and
 * which column supplies the sender key used for grouping. Each sender group becomes its own table
 * with a heading, its rows in date order and a closing total row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using IxdeRel.WpfDocument;


namespace IxdeRel.Reports
{
	/*
	 * Report on all escrow payments in all cases.
	 * */
	public class EscrowPaymentsReport : ManagementReportAbstract
	{
        /// <summary>
        /// Read on every ReadData call; it selects the filter column and the grouping key.
        /// </summary>
        private Configuration.CompanyStructure _companyStructure;
		/// <summary>
		/// Stays null for a singular company or when no senders were answered.
		/// </summary>
		private List<Guid> _senderIds;
        private List<EscrowPaymentsInformation> _escrowPaymentsList;

        /// <summary>
        /// Defaults to the first day of the current year, fixed when the report object is created.
        /// </summary>
        public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime>
        {
            Question = "Vanaf",
            Answer = new DateTime(DateTime.Today.Year, 1, 1),
            QuestionType = QuestionTypeEnum.Date
        };

        /// <summary>
        /// Defaults to the last day of the current year, so both defaults together cover the whole
        /// year.
        /// </summary>
        public ReportQuestion<DateTime> EndDate = new ReportQuestion<DateTime>
        {
            Question = "Tot en met",
            Answer = new DateTime(DateTime.Today.Year, 12, 31),
            QuestionType = QuestionTypeEnum.Date
        };

		public EscrowPaymentsReport()
        {
            NeedsModuleManagementReports = false;

			_title = "Derdengeld: Mutaties over alle dossiers";
            _description =
                "Dit rapport toont alle ontvangen en doorbetaalde derdengelden in de gekozen periode van alle dossiers.";

            // The questions are listed in this order: period start, period end, then the senders
            // choice.
            _questions = new List<ReportQuestion>
            {
               StartDate,
               EndDate,
               Senders
            };
        }

        protected override void ReadData()
        {
			// The list is created fresh on each call, so running the report again does not keep
			// earlier rows.
			_escrowPaymentsList = new List<EscrowPaymentsInformation>();

            _companyStructure = Configuration.Instance.GetCompanyStructure();

			// A singular company has no sender dimension, so it ignores any sender answer.
			if (Senders.TypedAnswer != null && _companyStructure != Configuration.CompanyStructure.Singular)
			{
				 _senderIds = Senders.TypedAnswer.Select(sender => sender.Id).ToList();
			}
			else
			{
				 _senderIds = null;
			}

			using (var selectCmd = DataCommandFactory.Instance.GetSelectDataCommand())
			{
				selectCmd.TableName = "Cases";
				
                // The inner join keeps only cases that have escrow entries; each entry becomes one
                // result row.
                selectCmd.AddInnerJoin("EscrowAccount", "EscrowAccountCaseGUID", "CasesGUID", false);
				selectCmd.AddField("EscrowAccountDate");
				selectCmd.AddField("EscrowAccountAmount");
                selectCmd.AddField("EscrowAccountDescription");
				selectCmd.AddField("CasesName");
				selectCmd.AddField("CasesNumber");

				// A multi-firm setup groups by the case's company, and a one-firm setup groups by
				// the case's default lawyer; both filter on the chosen sender ids.
				if(_companyStructure == Configuration.CompanyStructure.MultiPlayerFirm)
				{
					selectCmd.Where.AddWhere("CasesCompanyGUID", _senderIds);
					selectCmd.AddFieldAs("CasesCompanyGUID", "SenderGUID");
				}
				else if(_companyStructure == Configuration.CompanyStructure.OneFirmSeveralLawyers)
				{
					selectCmd.Where.AddWhere("CasesDefaultLawyerGUID", _senderIds);
                    selectCmd.AddFieldAs("CasesDefaultLawyerGUID", "SenderGUID");
				}
				else
				{
					// A constant empty Guid puts every row under one key, so the report shows a
					// single table with no sender heading.
					selectCmd.AddFieldAs(DataCommandFactory.Instance.ConvertToSqlValue(Guid.Empty, true), "SenderGUID");
				}

				// Limits the entries to the chosen period, using the entry date and not the case
				// date.
				selectCmd.Where.AddWhereBetween("EscrowAccountDate", StartDate.TypedAnswer, EndDate.TypedAnswer);

				selectCmd.Where.AddWhere("EscrowAccountIsDeleted", false);
				selectCmd.Where.AddWhere("CasesIsDeleted", false);

				selectCmd.Execute();

				while (selectCmd.Read())
				{
                    var escrowPaymentsInformation = new EscrowPaymentsInformation
					{
                        EscrowAccountDate = selectCmd.GetDateTime("EscrowAccountDate"),
                        EscrowAccountAmount = selectCmd.GetDecimal("EscrowAccountAmount"),
                        EscrowAccountDescription = selectCmd.GetString("EscrowAccountDescription"),
						CasesName = selectCmd.GetString("CasesName"),
						CasesNumber = selectCmd.GetString("CasesNumber"),
						SenderId = selectCmd.GetGuid("SenderGUID"),
						SenderName = Senders.TypedAnswer?.FirstOrDefault(sender => sender.Id == selectCmd.GetGuid("SenderGUID"))?.FullName ?? string.Empty
					};

                    _escrowPaymentsList.Add(escrowPaymentsInformation);
				}

				
			}
        }

        protected override void GenerateDocument()
        {
			SetA4Landscape(_document, 1);

			_document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
            _document.Blocks.Add(CreatePeriodParagraph(StartDate.TypedAnswer, EndDate.TypedAnswer));

			// GroupBy keeps the order in which keys first appear, so sorting by name beforehand
			// orders the groups by sender name, and groups with empty names come first.
			foreach(var information in _escrowPaymentsList.OrderBy(i => i.SenderName)
                									 .GroupBy(i => i.SenderId))
			{
                // The empty key comes from the singular branch in ReadData, which has no sender to
                // name.
                if(information.Key != Guid.Empty)
				{
					// The heading is looked up among the chosen senders; a key that is not found, or a
					// missing sender answer, gives an empty heading.
					_document.Blocks.Add(ReportParagraphs.H1(Senders.TypedAnswer?.FirstOrDefault(sender => sender.Id == information.Key)?.FullName ?? string.Empty));  
				}
			   
               _document.Blocks.Add(CreateAccountTable(information));
			}
        }

		private Table CreateAccountTable(IEnumerable<EscrowPaymentsInformation> escrowPaymentsInformation)
		{
			var table = CreateNewTable();

            // Within a date, incoming entries are shown before outgoing ones because the two
            // descending sorts put the non-zero amount first.
            foreach(var escrowPayment in escrowPaymentsInformation.OrderBy(record => record.EscrowAccountDate)
                                                                  .ThenByDescending(record => record.IncommingAmount)
                                                                  .ThenByDescending(record => record.OutgoingAmount))
			{
				var row = CreateNewRow(escrowPayment);
				table.RowGroups[0].Rows.Add(row);

			}

            // The total row comes last and is computed from the same unsorted group, so the order
            // of rows does not change the sums.
            table.RowGroups[0].Rows.Add(CreateTotalRow(escrowPaymentsInformation));

			return table;
		}

		/// <summary>
		/// Builds a seven-column table with one header row. Every data row and the total row must
		/// add exactly seven cells in the same order.
		/// </summary>
		private Table CreateNewTable()
		{
			var table = new Table { CellSpacing = 0 };
			var row = new TableRow();

			table.RowGroups.Add(new TableRowGroup());

			// Date escrow account
			table.Columns.Add(new TableColumn { Width = new GridLength(100) });
			row.Cells.Add(CreateHeaderCell("Datum", false));

			// Amount
			table.Columns.Add(new TableColumn { Width = new GridLength(100) });
			row.Cells.Add(CreateHeaderCell("Bij", alignRight: true));

			table.Columns.Add(new TableColumn { Width = new GridLength(100) });
			row.Cells.Add(CreateHeaderCell("Af ", alignRight: true));

			// A 5-unit spacer column separates the amount columns from the case columns, so each
			// row adds an empty cell here.
			table.Columns.Add(new TableColumn { Width = new GridLength(5) });
			row.Cells.Add(new TableCell());

			// Cases number
			table.Columns.Add(new TableColumn { Width = new GridLength(100) });
			row.Cells.Add(CreateHeaderCell("Dossiernr"));

            // Cases name
            table.Columns.Add(new TableColumn { Width = new GridLength(200) });
			row.Cells.Add(CreateHeaderCell("Dossier"));

			// Description
			table.Columns.Add(new TableColumn { Width = new GridLength(300) });
            row.Cells.Add(CreateHeaderCell("Memo"));

            row.SetBottomLine();

			table.RowGroups[0].Rows.Add(row);

			table.CellSpacing = 0;

			return table;
		}
        /// <summary>
        /// Splits the group by the sign of each amount. For example, amounts 100, -40 and -10 give
        /// 100 under "Bij" and 50 under "Af". Zero amounts count toward neither total.
        /// </summary>
        private TableRow CreateTotalRow(IEnumerable<EscrowPaymentsInformation> escrowPaymentsInformation)
        {
            var row = new TableRow();

            decimal totalInAmount = escrowPaymentsInformation.Where(escrowPayments => escrowPayments.EscrowAccountAmount > 0)
                                                             .Sum(escrowPayments => escrowPayments.EscrowAccountAmount);
            
            // Outgoing entries are stored as negatives and are summed as absolute values, so this
            // total is positive.
            decimal totalOutAmount = escrowPaymentsInformation.Where(escrowPayments => escrowPayments.EscrowAccountAmount < 0)
                                                             .Sum(escrowPayments => Math.Abs(escrowPayments.EscrowAccountAmount));


            row.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));
            row.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(totalInAmount))));
            row.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(totalOutAmount))));
            // Four empty cells fill the spacer, case number, case name and memo columns so the row
            // lines up with the header.
            row.Cells.Add(new TableCell());
            row.Cells.Add(new TableCell());
            row.Cells.Add(new TableCell());
            row.Cells.Add(new TableCell());

            row.SetTopLine();

            return row;
        }
        /// <summary>
        /// Builds one entry row. The incoming and outgoing amount text is taken ready-formatted
        /// from the information object.
        /// </summary>
        private TableRow CreateNewRow(EscrowPaymentsInformation escrowPaymentsInformation)
		{
            var date = NorlaniaToStringConverter.DateToString(escrowPaymentsInformation.EscrowAccountDate);
           
			var row = new TableRow
					  {
                          Cells = {
                                new TableCell(ReportParagraphs.Standard(date)),
                                new TableCell(ReportParagraphs.StandardAlignedRight(escrowPaymentsInformation.FormattedIncommingAmount)),
                                new TableCell(ReportParagraphs.StandardAlignedRight(escrowPaymentsInformation.FormattedOutgoingAmount)),
                                new TableCell(),
                                new TableCell(ReportParagraphs.Standard(escrowPaymentsInformation.CasesNumber)),
                                new TableCell(ReportParagraphs.Standard(escrowPaymentsInformation.CasesName)),
                                new TableCell(ReportParagraphs.Standard(escrowPaymentsInformation.EscrowAccountDescription))
                            }
					  };


			return row;
		}
	}
}
