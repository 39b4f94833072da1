/*
 * Lists payments of type UncollectibleClient together with their invoices for an invoice-date
 * period, grouped per sender, and compares their sum with everything billed in that period.
 * ReadData sets the company structure and sender ids, reads the payment rows into _paymentsList
 * and then calls TotalBilled. SetSenderGuidWhereClause applies the same sender filter to both
 * queries, so both totals cover the same senders. GenerateDocument uses only those two results: it
 * prints both totals, a pie chart of uncollectable against the rest, and one payment table per
 * sender group, each ending in a total row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.DatabaseLayer.Tables;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
	public class UncollectableInvoicesReport : ManagementReportAbstract
	{
		/// <summary>
		/// Must be set before SetSenderGuidWhereClause runs, because that method picks the sender
		/// column from it.
		/// </summary>
		private CompanyStructure _companyStructure;
		private System.Collections.Generic.List<System.Guid> _senderIds;
		/// <summary>
		/// Holds one entry per uncollectable payment, in the query's order of invoice date, then
		/// number.
		/// </summary>
		private List<TableRowInformation> _paymentsList;
		/// <summary>
		/// Filled by TotalBilled during ReadData and read when the document is generated.
		/// </summary>
		private decimal _totalBilled;

		public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime> { Question = "Vanaf", Answer = new DateTime(DateTime.Today.Year, 1, 1), QuestionType = QuestionTypeEnum.Date };
		public ReportQuestion<DateTime> EndDate = new ReportQuestion<DateTime> { Question = "Tot en met", Answer = new DateTime(DateTime.Today.Year, 12, 31), QuestionType = QuestionTypeEnum.Date };

		public UncollectableInvoicesReport()
		{
			_title = "Debiteuren: Oninbare en deels oninbare declaraties";
			_description = "Dit rapport toont alle declaraties die geheel of deels op oninbaar zijn gezet. De Vanaf en Tot en met datum hebben betrekking op de declaratiedatum.";

			_questions = new System.Collections.Generic.List<ReportQuestion>
			{
				StartDate,
				EndDate,
				Senders
			};
		}

		protected override void ReadData()
		{
			_paymentsList = new List<TableRowInformation>();
			_companyStructure = Configuration.Instance.GetCompanyStructure();
			// Sender ids are only collected when the company structure has senders; without a
			// sender column no sender filter is added at all.
			if (Senders.TypedAnswer != null && _companyStructure != CompanyStructure.NoCompany)
			{
				_senderIds = Senders.TypedAnswer.Select(sender => sender.Id).ToList();
			}
			else
			{
				_senderIds = null;
			}

			using (IDbSelectCommand selectCmd = DataCommandFactory.Instance.GetSelectDataCommand())
			{
				// Listing two tables forms an implicit join; the payment-to-invoice condition
				// added below pairs each payment with its own invoice instead of with every
				// invoice.
				selectCmd.TableName = PaymentsTableConstants.TableName + ", " + InvoicesTableConstants.TableName;
				selectCmd.AddField(InvoicesTableConstants.DateColumnName);
				selectCmd.AddField(InvoicesTableConstants.NumberColumnName);
				selectCmd.AddField(InvoicesTableConstants.TotalColumnName);
				selectCmd.AddField(PaymentsTableConstants.MemoColumnName);
				selectCmd.AddField(PaymentsTableConstants.AmountColumnName);
				selectCmd.AddField(PaymentsTableConstants.TypeColumnName);

				// Also selects the sender column under the name SenderGUID, which the read loop
				// expects to find in every case.
				this.SetSenderGuidWhereClause(selectCmd, addFieldAsSenderGUID: true);
				selectCmd.Where.AddWhere($"{PaymentsTableConstants.InvoiceGUIDColumnName}={InvoicesTableConstants.GUIDColumnName}");
				selectCmd.Where.AddWhere(InvoicesTableConstants.DateColumnName, this.StartDate.TypedAnswer, DbFieldComparer.GreaterThanOrEqual);
				selectCmd.Where.AddWhere(InvoicesTableConstants.DateColumnName, this.EndDate.TypedAnswer, DbFieldComparer.LessThanOrEqual);
				// Both the invoice and the payment must be undeleted.
				selectCmd.Where.AddWhere($"{InvoicesTableConstants.IsDeletedColumnName}=0");
				selectCmd.Where.AddWhere($"{PaymentsTableConstants.IsDeletedColumnName}=0");
				selectCmd.Where.AddWhere(PaymentsTableConstants.TypeColumnName, PaymentType.UncollectibleClient);

				// LINQ GroupBy keeps this order within each group, so each sender's table lists
				// its invoices by date, then by number.
				selectCmd.AddOrderByField(InvoicesTableConstants.DateColumnName);
				selectCmd.AddOrderByField(InvoicesTableConstants.NumberColumnName);

				selectCmd.Execute();
				while (selectCmd.Read())
				{
					var paymentInformation = new TableRowInformation
					{
						InvoiceDate = selectCmd.GetDateTime(InvoicesTableConstants.DateColumnName),
						InvoiceNumber = selectCmd.GetString(InvoicesTableConstants.NumberColumnName),
						InvoiceTotal = selectCmd.GetDecimal(InvoicesTableConstants.TotalColumnName),
						PaymentMemo = selectCmd.GetString(PaymentsTableConstants.MemoColumnName),
						PaymentAmount = selectCmd.GetDecimal(PaymentsTableConstants.AmountColumnName),
						PaymentType = (PaymentType)selectCmd.GetInteger(PaymentsTableConstants.TypeColumnName),
						SenderId = selectCmd.GetGuid("SenderGUID")
					};
					_paymentsList.Add(paymentInformation);
				}
			}

			// Runs after the payment query, with the structure and sender ids already set for the
			// shared filter.
			this._totalBilled = this.TotalBilled();
		}

		/// <summary>
		/// Sums the totals of all undeleted invoices in the period for the selected senders, with
		/// or without uncollectable payments, as the base the uncollectable amount is set against.
		/// </summary>
		protected decimal TotalBilled()
		{
			using (IDbSelectCommand selectCmd = DataCommandFactory.Instance.GetSelectDataCommand())
			{
				selectCmd.TableName = InvoicesTableConstants.TableName;
				selectCmd.AddSum(InvoicesTableConstants.TotalColumnName);

				this.SetSenderGuidWhereClause(selectCmd, addFieldAsSenderGUID: false);
				selectCmd.Where.AddWhere(InvoicesTableConstants.DateColumnName, this.StartDate.TypedAnswer, DbFieldComparer.GreaterThanOrEqual);
				selectCmd.Where.AddWhere(InvoicesTableConstants.DateColumnName, this.EndDate.TypedAnswer, DbFieldComparer.LessThanOrEqual);
				selectCmd.Where.AddWhere($"{InvoicesTableConstants.IsDeletedColumnName}=0");

				selectCmd.Execute();
				while (selectCmd.Read())
				{
					// Read under the name "SumOf" plus the column name. Each row read overwrites
					// the field; if no row is read, the field keeps its earlier value.
					this._totalBilled = selectCmd.GetDecimal($"SumOf{InvoicesTableConstants.TotalColumnName}");
				}

			}

			// Returns the field itself, so the assignment in ReadData stores the same value again.
			return this._totalBilled;
		}

		/// <summary>
		/// If addFieldAsSenderGUID is false, it will add no other field than the sumfield.
		/// </summary>
		private void SetSenderGuidWhereClause(IDbSelectCommand selectCmd, bool addFieldAsSenderGUID)
		{
			// Stays empty when no sender column applies, which is the case for NoCompany.
			string senderColumn = string.Empty;

			if (this._companyStructure == CompanyStructure.WithCompany)
			{
				senderColumn = InvoicesTableConstants.CompanyGUIDColumnName;
			}
			else if (this._companyStructure == CompanyStructure.WithEmployee)
			{
				senderColumn = InvoicesTableConstants.EmployeeGUIDColumnName;
			}

			// Filters on the selected sender ids and, for the payment query, also returns the
			// sender column under the name SenderGUID.
			if (!string.IsNullOrEmpty(senderColumn))
			{
				selectCmd.Where.AddWhere(senderColumn, this._senderIds);
				if (addFieldAsSenderGUID)
				{
					selectCmd.AddFieldAs(senderColumn, "SenderGUID");
				}
			}
			else if (addFieldAsSenderGUID)
			{
				// Without a sender column, a constant empty GUID is selected as SenderGUID so the
				// reader still finds the field; all payments then share Guid.Empty and form one
				// group with no heading.
				selectCmd.AddFieldAs(DataCommandFactory.Instance.ConvertToSqlValue(Guid.Empty, true), "SenderGUID");
			}
		}

		protected override void GenerateDocument()
		{
			_document.Blocks.Add(ReportParagraphs.DocumentTitle(this._title));
			_document.Blocks.Add(CreatePeriodParagraph(StartDate.TypedAnswer, EndDate.TypedAnswer));

			// Sums the uncollectable payment amounts across all senders.
			decimal totalUncollectable = _paymentsList.Sum(payment => payment.PaymentAmount);

			this._document.Blocks.Add(ReportParagraphs.Standard(string.Format("Totaal gedeclareerd in deze periode: {0}", this._totalBilled.MoneyToPrintableString())));
			this._document.Blocks.Add(ReportParagraphs.Standard(string.Format("Totaal oninbaar in deze periode: {0}", totalUncollectable.MoneyToPrintableString())));

			var graphData = new List<KeyValuePair<string, decimal>>();
			graphData.Add(new KeyValuePair<string, decimal>("Oninbaar", totalUncollectable));
			// The rest of the billed amount: 10000 billed with 1500 uncollectable gives 8500.
			graphData.Add(new KeyValuePair<string, decimal>("Niet oninbaar", this._totalBilled - totalUncollectable));

			_document.Blocks.Add(new BlockUIContainer(CreatePieChart(graphData)));

			// Adds one table per SenderGUID; with no payments, no tables are added.
			foreach (var paymentgroup in _paymentsList.GroupBy(paymentInformation => paymentInformation.SenderId))
			{
				// Guid.Empty, used when there is no sender column, gets no heading, and no group
				// gets one when no senders were selected.
				if (paymentgroup.Key != Guid.Empty && Senders.TypedAnswer != null)
				{
					// The sender name is looked up in the selected senders. This assumes each
					// grouped SenderGUID is among them, which the sender filter enforces whenever
					// senders were selected.
					_document.Blocks.Add(ReportParagraphs.H1(Senders.TypedAnswer.First(sender => sender.Id == paymentgroup.Key).FullName));
				}
				this._document.Blocks.Add(this.CreatePaymentTable(paymentgroup));
			}
		}

		/// <summary>
		/// Enumerates the group twice, once for the rows and once for the total.
		/// </summary>
		private Table CreatePaymentTable(IEnumerable<TableRowInformation> paymentgroup)
		{
			Table table = this.CreateNewTable();
			foreach (var paymentInformation in paymentgroup)
			{
				TableRow row = this.CreateNewRow(paymentInformation);
				table.RowGroups[0].Rows.Add(row);
			}

			table.RowGroups[0].Rows.Add(this.CreateTotalRow(paymentgroup));
			return table;
		}

		/// <summary>
		/// Builds seven columns, matching the seven cells of CreateNewRow and CreateTotalRow;
		/// callers add rows to the first row group, after the header.
		/// </summary>
		private Table CreateNewTable()
		{
			Table table = new Table() { CellSpacing = 0 };
			TableRow headerRow = new TableRow();

			table.RowGroups.Add(new TableRowGroup());
			table.Columns.Add(new TableColumn() { Width = new GridLength(100) });
			headerRow.Cells.Add(this.CreateHeaderCell("Decl.datum", false));
			table.Columns.Add(new TableColumn() { Width = new GridLength(100) });
			headerRow.Cells.Add(this.CreateHeaderCell("Decl.nummer", false));
			table.Columns.Add(new TableColumn() { Width = new GridLength(100) });
			headerRow.Cells.Add(this.CreateHeaderCell("Decl.totaal", true));
			table.Columns.Add(new TableColumn() { Width = new GridLength(100) });
			headerRow.Cells.Add(this.CreateHeaderCell("Oninbaar", true));
			table.Columns.Add(new TableColumn() { Width = new GridLength(60) });
			headerRow.Cells.Add(this.CreateHeaderCell("Perc.", true));
			table.Columns.Add(new TableColumn() { Width = new GridLength(10) });
			headerRow.Cells.Add(this.CreateHeaderCell(string.Empty, false)); // Column only for a space
			table.Columns.Add(new TableColumn() { Width = new GridLength(200) });
			headerRow.Cells.Add(this.CreateHeaderCell("Memo", false));

			table.RowGroups[0].Rows.Add(headerRow);
			table.CellSpacing = 0;

			return table;
		}

		/// <summary>
		/// The percentage cell shows the uncollectable share of the invoice total, and the empty
		/// cell fills the spacer column.
		/// </summary>
		private TableRow CreateNewRow(TableRowInformation paymentInformation)
		{
			string invoiceDate = NorlaniaToStringConverter.DateToString(paymentInformation.InvoiceDate);

			var row = new TableRow
			{
				Cells =
				{
					new TableCell(ReportParagraphs.Standard(invoiceDate)),
					new TableCell(ReportParagraphs.Standard(paymentInformation.InvoiceNumber)),
					new TableCell(ReportParagraphs.StandardAlignedRight(paymentInformation.InvoiceTotal.MoneyToPrintableString())),
					new TableCell(ReportParagraphs.StandardAlignedRight(paymentInformation.PaymentAmount.MoneyToPrintableString())),
					new TableCell(ReportParagraphs.StandardAlignedRight(paymentInformation.PercentageUncollectable.PercentageWithoutDecimalsToPrintableString())),
					new TableCell(),
					new TableCell(ReportParagraphs.Standard(paymentInformation.PaymentMemo))
				}
			};

			return row;
		}

		/// <summary>
		/// Only the fourth cell, under "Oninbaar", holds a value; the six empty cells keep it
		/// aligned with the seven columns.
		/// </summary>
		private TableRow CreateTotalRow(IEnumerable<TableRowInformation> payments)
		{
			var row = new TableRow();
			decimal total = payments.Sum(payment => payment.PaymentAmount);
			row.Cells.Add(new TableCell());
			row.Cells.Add(new TableCell());
			row.Cells.Add(new TableCell());
			row.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(total.MoneyToPrintableString())));
			row.Cells.Add(new TableCell());
			row.Cells.Add(new TableCell());
			row.Cells.Add(new TableCell());

			Elements.SetTopLine(row);

			return row;
		}

		/// <summary>
		/// Holds one uncollectable payment and the invoice it belongs to, as read in ReadData.
		/// </summary>
		private class TableRowInformation
		{
			/// <summary>
			/// Holds Guid.Empty when the company structure has no sender column.
			/// </summary>
			public Guid SenderId { get; set; }
			public DateTime InvoiceDate { get; set; }
			public string InvoiceNumber { get; set; }
			public decimal InvoiceTotal { get; set; }
			public string PaymentMemo { get; set; }
			public decimal PaymentAmount { get; set; }
			public PaymentType PaymentType { get; set; }
			/// <summary>
			/// The payment amount as a fraction of the invoice total: 250 of 1000 gives 0.25. An
			/// invoice total of zero gives 0 instead of a division by zero.
			/// </summary>
			public decimal PercentageUncollectable
			{
				get
				{
					if (this.InvoiceTotal == 0)
					{
						return 0;
					}

					return this.PaymentAmount / this.InvoiceTotal;
				}
			}
		}
	}
}
