/*
 * Builds a turnover-per-client report for an invoice-date period, optionally limited to the
 * selected senders. ReadData runs one grouped query over non-deleted, non-concept invoices joined
 * to their clients and stores one LineOnReport per client GUID in _data. GenerateDocument reads
 * only that dictionary, so ReadData must run first. The document shows a top-ten table by invoiced
 * total, then a pie chart and an alphabetical table of all clients, each table closed by a total
 * row. Both tables share one header builder and the same row builders, so their four columns stay
 * aligned.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Tables;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
	public class TurnoverPerCustomerReport : ManagementReportAbstract
	{
		/// <summary>
		/// Holds one client's summed amounts from the grouped query, with Name set to the display
		/// name chosen in ReadData.
		/// </summary>
		private class LineOnReport
		{
			public Guid ClientId { get; set; }
			public string Name { get; set; }
			public decimal TotalInvoices { get; set; }
			public decimal TotalAmountPaid { get; set; }
			/// <summary>
			/// A fraction, not a percentage: 200 invoiced and 50 paid gives 0.25. A client with
			/// zero or negative invoicing counts as fully paid (1), and one with nothing or a
			/// negative amount paid counts as 0, which also keeps the division away from a zero
			/// divisor.
			/// </summary>
			public decimal PercentagePaid
			{
				get
				{
					if (TotalInvoices <= 0)
					{
						return 1;
					}
					else if (TotalAmountPaid <= 0)
					{
						return 0;
					}
					else
					{
						return TotalAmountPaid / TotalInvoices;
					}
				}
			}
		}

		/// <summary>
		/// Set on each ReadData run; it decides which invoice column, if any, the sender filter
		/// applies to.
		/// </summary>
		private CompanyStructure _companyStructure;
		private System.Collections.Generic.List<Guid> _senderIds;
		/// <summary>
		/// Keyed by client GUID; filled by ReadData and read by GenerateDocument.
		/// </summary>
		private System.Collections.Generic.Dictionary<Guid, LineOnReport> _data;

		/// <summary>
		/// The default period is the current calendar year; the queries compare the invoice date
		/// with &gt;= StartDate and &lt;= EndDate.
		/// </summary>
		public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime> { Question = "Vanaf", Answer = new DateTime(DateTime.Today.Year, 1, 1), QuestionType = QuestionTypeEnum.Date };
		public ReportQuestion<DateTime> EndDate = new ReportQuestion<DateTime> { Question = "Tot en met", Answer = new DateTime(DateTime.Today.Year, 12, 31), QuestionType = QuestionTypeEnum.Date };

		public TurnoverPerCustomerReport()
		{
			_title = "Omzet: Per relatie";
			_description = "Toont een rapport met de totale omzet (inclusief btw, verschotten, voorschotten, etc.) per relatie over de geselecteerde periode.";

			_questions = new System.Collections.Generic.List<ReportQuestion>
			{
				StartDate,
				EndDate,
				Senders
			};
		}

		protected override void ReadData()
		{
			_data = new System.Collections.Generic.Dictionary<Guid, LineOnReport>();
			_companyStructure = Configuration.Instance.GetCompanyStructure();
			// Sender ids are only collected when the company structure has senders; otherwise the
			// field is null and the query adds no sender filter.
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
				selectCmd.TableName = InvoicesTableConstants.TableName;
				selectCmd.AddInnerJoin(ClientsTableConstants.TableName, InvoicesTableConstants.ClientGUIDColumnName, ClientsTableConstants.GUIDColumnName, false);
				selectCmd.AddField(InvoicesTableConstants.ClientGUIDColumnName);
				selectCmd.AddField(ClientsTableConstants.CompanyNameColumName);
				selectCmd.AddField(ClientsTableConstants.LastnameColumName);
				selectCmd.AddField(ClientsTableConstants.FirstnameColumnName);
				selectCmd.AddGroupByFields();
				// With NoCompany neither branch runs, so invoices of every sender in the period
				// are counted.
				if (_companyStructure == CompanyStructure.WithCompany)
				{
					selectCmd.Where.AddWhere(InvoicesTableConstants.CompanyGUIDColumnName, _senderIds);
				}
				else if (_companyStructure == CompanyStructure.WithEmployee)
				{
					selectCmd.Where.AddWhere(InvoicesTableConstants.EmployeeGUIDColumnName, _senderIds);
				}
				selectCmd.Where.AddWhere(InvoicesTableConstants.DateColumnName, StartDate.TypedAnswer, DbFieldComparer.GreaterThanOrEqual);
				selectCmd.Where.AddWhere(InvoicesTableConstants.DateColumnName, EndDate.TypedAnswer, DbFieldComparer.LessThanOrEqual);
				selectCmd.Where.AddWhere(InvoicesTableConstants.IsDeletedColumnName, false);
				selectCmd.Where.AddWhere(InvoicesTableConstants.IsConceptColumnName, false);
				selectCmd.AddSum(InvoicesTableConstants.TotalColumnName);
				// Caps each invoice's paid amount at its own total before summing, so an overpaid
				// invoice does not raise the client's paid sum: a total of 100 with 120 paid
				// counts as 100.
				selectCmd.AddSumAs(string.Format("case when {0}>{1} then {1} else {0} end", InvoicesTableConstants.AmountPaidColumnName, InvoicesTableConstants.TotalColumnName), "SumOfInvoicesAmountPaid");
				selectCmd.Execute();
				while (selectCmd.Read())
				{
					Guid clientGuid = selectCmd.GetGuid(InvoicesTableConstants.ClientGUIDColumnName);
					// Uses the company name when it is present, otherwise last name, a space, then
					// first name.
					LineOnReport lineData = new LineOnReport()
					{
						Name = string.IsNullOrEmpty(selectCmd.GetString(ClientsTableConstants.CompanyNameColumName)) ?
							selectCmd.GetString(ClientsTableConstants.LastnameColumName) + " " + selectCmd.GetString(ClientsTableConstants.FirstnameColumnName) :
							selectCmd.GetString(ClientsTableConstants.CompanyNameColumName)
					};
					// The name read here must match the one AddSum gives the summed total column,
					// while the paid sum uses the alias set explicitly above.
					lineData.TotalInvoices += selectCmd.GetDecimal("SumOfInvoicesTotal");
					lineData.TotalAmountPaid += selectCmd.GetDecimal("SumOfInvoicesAmountPaid");
					// Dictionary.Add throws on a duplicate key, so this relies on the grouping
					// returning one row per client GUID.
					_data.Add(clientGuid, lineData);
				}
			}
		}

		protected override void GenerateDocument()
		{
			_document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
			_document.Blocks.Add(CreatePeriodParagraph(StartDate.TypedAnswer, EndDate.TypedAnswer));
			// Sum over all clients; it is the denominator for each client's pie-chart share below.
			decimal total = _data.Select(client => client.Value.TotalInvoices).Sum();
			decimal totalOther = 0;
			_document.Blocks.Add(ReportParagraphs.H1("Top 10"));
			Table table = this.CreateNewTable();
			// Highest invoiced totals come first; with fewer than ten clients, all of them are
			// listed.
			foreach (LineOnReport line in _data.Select(client => client.Value).OrderByDescending(client => client.TotalInvoices).Take(10))
			{
				TableRow row = this.CreateInvoiceRow(line);
				table.RowGroups[0].Rows.Add(row);
			}
			// Repeats the same ordering and Take, so this total covers only the listed clients,
			// not the whole period.
			table.RowGroups[0].Rows.Add(this.CreateTotalRow(_data.Select(client => client.Value).OrderByDescending(client => client.TotalInvoices).Take(10)));
			_document.Blocks.Add(table);

			_document.Blocks.Add(ReportParagraphs.H1("Alle relaties"));
			System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, decimal>> graphData = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, decimal>>();
			table = this.CreateNewTable();
			// Sorted by display name; each client gets a table row and then either its own pie
			// slice or a share of the remainder.
			foreach (LineOnReport line in _data.Select(client => client.Value).OrderBy(client => client.Name))
			{
				TableRow row = this.CreateInvoiceRow(line);
				table.RowGroups[0].Rows.Add(row);
				// The threshold is 0.05, since decimal(5, 0, 0, false, 2) means 5 scaled by two
				// decimals. Clients with at least 5% of total turnover get their own slice;
				// smaller ones are summed into "overige relaties". If total is zero, every client
				// is summed into "overige relaties".
				if (total != 0 && (line.TotalInvoices / total) >= new decimal(5, 0, 0, false, 2))
				{
					graphData.Add(new System.Collections.Generic.KeyValuePair<string, decimal>(line.Name, line.TotalInvoices));
				}
				else
				{
					// With a total of 1000, a client at 60 (0.06) gets a slice, while one at 40
					// (0.04) is added here.
					totalOther += line.TotalInvoices;
				}
			}
			table.RowGroups[0].Rows.Add(this.CreateTotalRow(_data.Select(client => client.Value).OrderBy(client => client.Name)));
			// The remainder slice is always added, even when it is zero.
			graphData.Add(new System.Collections.Generic.KeyValuePair<string, decimal>("overige relaties", totalOther));

			// The chart goes into the document above the table, although the table was built
			// first.
			_document.Blocks.Add(new BlockUIContainer(CreatePieChart(graphData)));
			_document.Blocks.Add(table);
		}

		/// <summary>
		/// Returns a table whose first row group holds only the header; callers append data and
		/// total rows to that same group, so these four columns must stay in step with
		/// CreateInvoiceRow and CreateTotalRow.
		/// </summary>
		private Table CreateNewTable()
		{
			Table table = new Table() { CellSpacing = 0 };
			TableRow headerRow = new TableRow();

			// Used to split the numeric headers over two lines.
			string enter = System.Environment.NewLine;
			table.RowGroups.Add(new TableRowGroup());
			table.Columns.Add(new TableColumn() { Width = new GridLength(200) });
			headerRow.Cells.Add(this.CreateHeaderCell("Debiteur", false));
			table.Columns.Add(new TableColumn() { Width = new GridLength(100) });
			headerRow.Cells.Add(this.CreateHeaderCell("Totaal" + enter + "incl. btw", true));
			table.Columns.Add(new TableColumn() { Width = new GridLength(100) });
			headerRow.Cells.Add(this.CreateHeaderCell("Totaal" + enter + "voldaan", true));
			table.Columns.Add(new TableColumn() { Width = new GridLength(100) });
			headerRow.Cells.Add(this.CreateHeaderCell("Percentage" + enter + "voldaan", true));
			
			table.RowGroups[0].Rows.Add(headerRow);
			table.CellSpacing = 0;

			return table;
		}

		/// <summary>
		/// Builds one cell per column, in header order, with amounts formatted as money and the
		/// paid fraction shown as a whole percentage.
		/// </summary>
		private TableRow CreateInvoiceRow(LineOnReport line)
		{
			TableRow row = new TableRow
			{
				Cells =
				{
					new TableCell(ReportParagraphs.Standard(line.Name)),
					new TableCell(ReportParagraphs.StandardAlignedRight(line.TotalInvoices.MoneyToPrintableString())),
					new TableCell(ReportParagraphs.StandardAlignedRight(line.TotalAmountPaid.MoneyToPrintableString())),
					new TableCell(ReportParagraphs.StandardAlignedRight(line.PercentagePaid.PercentageWithoutDecimalsToPrintableString()))
				}
			};

			return row;
		}

		private TableRow CreateTotalRow(System.Collections.Generic.IEnumerable<LineOnReport> lines)
		{
			// The callers pass LINQ queries, so each Sum evaluates the query again.
			decimal total = lines.Sum(line => line.TotalInvoices);
			decimal totalAmountPaid = lines.Sum(line => line.TotalAmountPaid);
			// Applies the same rule as PercentagePaid, but to the summed amounts.
			decimal percentagePaid =
				total <= 0 ? 1 :
				totalAmountPaid <= 0 ? 0 :
				totalAmountPaid / total;
			TableRow row = new TableRow
			{
				Cells =
				{
					new TableCell(ReportParagraphs.StandardBold("Totaal")),
					new TableCell(ReportParagraphs.StandardBoldAlignedRight(total.MoneyToPrintableString())),
					new TableCell(ReportParagraphs.StandardBoldAlignedRight(totalAmountPaid.MoneyToPrintableString())),
					new TableCell(ReportParagraphs.StandardBoldAlignedRight(percentagePaid.PercentageWithoutDecimalsToPrintableString()))
				}
			};
			WpfDocument.Elements.SetTopLine(row);

			return row;
		}
	}
}
