/*
 * Builds a turnover and VAT report for a chosen date range and, optionally, chosen senders.
 * ReadData must run first: it sums non-deleted invoice lines per invoice, VAT percentage and tax
 * region into a dictionary, and loads taxed disbursements for the same range. GenerateDocument
 * then turns that state into a flow document: title, period, senders, one table per VAT rate for
 * Netherlands-taxed lines, then tables for untaxed, export and intra-EU lines, and finally a table
 * of disbursements with their VAT. Each invoice table takes its column layout from its first line,
 * and the row builders repeat that choice so cells line up with the header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
	public class TurnoverAndVatReport : ManagementReportAbstract
	{
		/// <summary>
		/// Defaults to the first day of the current year, set when the report object is created;
		/// invoices on this date are included, since the query compares with greater than or equal.
		/// </summary>
		public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime>
		{
			Question = "Vanaf",
			Answer = new DateTime(DateTime.Today.Year, 1, 1),
			QuestionType = QuestionTypeEnum.Date
		};

		/// <summary>
		/// Defaults to the last day of the current year; the end is inclusive, compared with less
		/// than or equal.
		/// </summary>
		public ReportQuestion<DateTime> EndDate = new ReportQuestion<DateTime>
		{
			Question = "Tot en met",
			Answer = new DateTime(DateTime.Today.Year, 12, 31),
			QuestionType = QuestionTypeEnum.Date
		};

		private CompanyStructure _companyStructure;
		/// <summary>
		/// Ids of the selected senders, or null when nothing is selected or the company structure
		/// is None; used both in the invoice query and in the disbursement filter.
		/// </summary>
		private List<Guid> _senderIds;
		/// <summary>
		/// Filled by ReadData and read by GenerateDocument, so ReadData must run first; holds one
		/// entry per combination of invoice, VAT percentage and tax region.
		/// </summary>
		private Dictionary<LineKey, LineOnReport> _linesOnReport;
		/// <summary>
		/// Taxed disbursements in the date range; rendered as the last section and summed again for
		/// its total row.
		/// </summary>
		private DisbursementList _disbursementsList;

		/// <summary>
		/// One report row: turnover and VAT of one invoice at one VAT percentage in one tax region,
		/// split into own turnover and disbursement-like turnover.
		/// </summary>
		private class LineOnReport
		{
			public LineOnReport()
			{
			}

			/// <summary>
			/// Copies the key fields, so each row knows its own grouping without holding on to the
			/// key.
			/// </summary>
			public LineOnReport(LineKey key)
			{
				InvoiceId = key.InvoiceId;
				VatPercentage = key.VatPercentage;
				TaxRegion = key.TaxRegion;
			}

			public Guid InvoiceId { get; set; }
			public DateTime InvoiceDate { get; set; }
			public string InvoiceNumber { get; set; }
			public decimal OwnTurnover { get; set; }
			public decimal DisbursementsTurnover { get; set; }
			public decimal VatAmount { get; set; }
			public decimal VatPercentage { get; set; }
			public string VatNumber { get; set; }
			public TaxRegion TaxRegion { get; set; }

			/// <summary>
			/// For example, 800 own turnover plus 200 disbursements gives 1000.
			/// </summary>
			public decimal TotalTurnover => OwnTurnover + DisbursementsTurnover;
			/// <summary>
			/// Decides whether the extra VAT column is shown; only Netherlands lines with a
			/// positive rate get it, so untaxed, export and EU rows do not.
			/// </summary>
			public bool ShowTaxColumn => TaxRegion == TaxRegion.Netherlands && VatPercentage > 0;
		}

		private enum TaxRegion
		{
			Netherlands,
			EuropeanUnion,
			RestOfWorld
		}

		/// <summary>
		/// Dictionary key. The line type is not part of it, so query rows for the same invoice and
		/// rate but different line types fold into one entry.
		/// </summary>
		private struct LineKey
		{
			public Guid InvoiceId;
			public decimal VatPercentage;
			public TaxRegion TaxRegion;
		}

		public TurnoverAndVatReport()
		{
			_title = "Omzet: Omzet en omzetbelasting";
			_description =
				"Rapport dat gebruikt kan worden ter ondersteuning van de btw-aangifte. Let er op dat dit rapport alleen declaraties / verkoopfacturen en verschotten (voorbelasting) laat zien die in Urios zijn ingevoerd. Dit is geen volledige weergave van uw boekhouding.";

			_questions = new List<ReportQuestion> { StartDate, EndDate, Senders };
		}

		protected override void ReadData()
		{
			_linesOnReport = new Dictionary<LineKey, LineOnReport>();

			_companyStructure = Configuration.Instance.GetCompanyStructure();
			// Senders only narrow the selection when an answer exists and the company structure is
			// not None.
			if (Senders.TypedAnswer != null && _companyStructure != CompanyStructure.None)
				_senderIds = Senders.TypedAnswer.Select(sender => sender.Id).ToList();
			else
				_senderIds = null;

			using (var sql = DataCommandFactory.Instance.GetSelectDataCommand())
			{
				// Comma-joined table list; the join conditions are added as where clauses below.
				sql.TableName = "Invoices, InvoiceLines, Clients";

				sql.AddField("InvoicesDate");
				sql.AddField("InvoicesNumber");
				sql.AddField("InvoicesGUID");
				sql.AddField("InvoiceLinesVatPercentage");
				sql.AddField("InvoiceLinesType");
				sql.AddField("InvoicesIsTaxable");
				sql.AddField("InvoicesNoVatOutsideEU");
				sql.AddField("ClientsVatNumber");
				// The loop below reads the amount sum as SumOfInvoiceLinesAmount and the VAT
				// product sum as SumOfInvoiceLinesVatAmount.
				sql.AddGroupByFields();
				sql.AddSum("InvoiceLinesAmount");
				// VAT is rate times amount, so the rate is a fraction: a rate of 0.21 on an amount
				// of 100 gives 21.
				sql.AddSumAs("InvoiceLinesVatPercentage * InvoiceLinesAmount", "SumOfInvoiceLinesVatAmount");

				sql.Where.AddWhere("InvoicesGUID=InvoiceLinesInvoiceGUID");
				sql.Where.AddWhere("InvoicesClientGUID=ClientsGUID");
				// The sender list filters on company or on employee depending on the structure;
				// with None, no sender condition is added.
				if (_companyStructure == CompanyStructure.MultipleCompanies)
					sql.Where.AddWhere("InvoicesCompanyGUID", _senderIds);
				else if (_companyStructure == CompanyStructure.Employees)
					sql.Where.AddWhere("InvoicesEmployeeGUID", _senderIds);
				sql.Where.AddWhere("InvoicesDate", StartDate.TypedAnswer, DbFieldComparer.GreaterThanOrEqual);
				sql.Where.AddWhere("InvoicesDate", EndDate.TypedAnswer, DbFieldComparer.LessThanOrEqual);
				sql.Where.AddWhere("InvoicesIsDeleted=0");
				sql.Where.AddWhere("InvoiceLinesIsDeleted=0");

				sql.Execute();
				while (sql.Read())
				{
					LineKey key;
					key.InvoiceId = sql.GetGuid("InvoicesGUID");
					key.VatPercentage = sql.GetDecimal("InvoiceLinesVatPercentage");
					// Order matters here: a taxable invoice counts as Netherlands even when its
					// outside-EU flag is set, and only untaxed invoices are split into rest of
					// world or EU.
					if (sql.GetBoolean("InvoicesIsTaxable"))
						key.TaxRegion = TaxRegion.Netherlands;
					else if (sql.GetBoolean("InvoicesNoVatOutsideEU"))
						key.TaxRegion = TaxRegion.RestOfWorld;
					else
						key.TaxRegion = TaxRegion.EuropeanUnion;

					// The first row for a key fills the descriptive fields; later rows for the
					// same key only add to the amounts.
					if (!_linesOnReport.TryGetValue(key, out LineOnReport meText))
					{
						meText = new LineOnReport(key);
						meText.InvoiceDate = sql.GetDateTime("InvoicesDate");
						meText.InvoiceNumber = sql.GetString("InvoicesNumber");
						meText.VatPercentage = sql.GetDecimal("InvoiceLinesVatPercentage");
						meText.VatNumber = sql.GetString("ClientsVatNumber");
						_linesOnReport.Add(key, meText);
					}

					var lineType = (LineType)sql.GetInteger("InvoiceLinesType");
					var turnover = sql.GetDecimal("SumOfInvoiceLinesAmount");
					// Disbursement, wage run and analytical depreciation lines go to the
					// disbursement column, and all other line types go to own turnover; VAT is
					// added in either case.
					if (IsDisbursementsLineType(lineType))
						meText.DisbursementsTurnover += turnover;
					else
						meText.OwnTurnover += turnover;
					meText.VatAmount += sql.GetDecimal("SumOfInvoiceLinesVatAmount");
				}
			}

			// Disbursements use the same date range and sender selection as the invoices, limited
			// to taxed ones because their VAT is listed in the 5b section.
			var filter = new DisbursementFilter();
			filter.FromDate = StartDate.TypedAnswer;
			filter.ToDate = EndDate.TypedAnswer;
			filter.IsTaxed = Trivalent.Yes;
			if (_companyStructure == CompanyStructure.MultipleCompanies)
				filter.CompanyIds = _senderIds;
			else if (_companyStructure == CompanyStructure.Employees)
				filter.EmployeeIds = _senderIds;

			_disbursementsList = new DisbursementList();
			_disbursementsList.ReadList(filter);
		}

		/// <summary>
		/// Decides which line types count as disbursement turnover rather than own turnover.
		/// </summary>
		private bool IsDisbursementsLineType(LineType lineType)
		{
			switch (lineType)
			{
				case LineType.Disbursement:
				case LineType.WageRun:
				case LineType.AnalyticalDepreciation:
					return true;
				default:
					return false;
			}
		}

		protected override void GenerateDocument()
		{
			_document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
			_document.Blocks.Add(CreatePeriodParagraph(StartDate.TypedAnswer, EndDate.TypedAnswer));

			// Same condition as in ReadData, so sender names are shown exactly when the query was
			// narrowed by sender.
			if (Senders.TypedAnswer != null && _companyStructure != CompanyStructure.None)
			{
				var sendersText = Senders.TypedAnswer.Select(sender => sender.FullName).ToList().CreateEnumerationText("en");
				_document.Blocks.Add(ReportParagraphs.StandardBold(sendersText));
			}

			// Netherlands lines with a positive rate are grouped on the rate rounded to three
			// decimals and listed from the highest rate down; for example, rates of 0.21 and 0.09
			// give a 21% table first and a 9% table after it.
			foreach (var group in _linesOnReport.Values
				.Where(line => line.TaxRegion == TaxRegion.Netherlands && line.VatPercentage > 0)
				.GroupBy(turnoverVatResult => decimal.Round(turnoverVatResult.VatPercentage, 3))
				.OrderByDescending(group => group.Key))
			{
				// Rates above 0.1 get suffix a and the others get b, so 0.21 gives 1a and 0.09
				// gives 1b.
				_document.Blocks.Add(ReportParagraphs.H1(
					$"1{(group.Key > 0.1m ? "a" : "b")} Diensten belast met {NorlaniaToStringConverter.PercentageToPrintableString(group.Key)}"));
				_document.Blocks.Add(CreateVatTable(group));
			}

			// Netherlands lines at rate zero share one table, which has no VAT column.
			var linesWithoutVat = _linesOnReport.Values
				.Where(line => line.TaxRegion == TaxRegion.Netherlands && line.VatPercentage == 0);
			if (linesWithoutVat.Any())
			{
				_document.Blocks.Add(ReportParagraphs.H1("1e Diensten niet bij u belast"));
				_document.Blocks.Add(CreateVatTable(linesWithoutVat));
			}

			// Untaxed invoices flagged as outside the EU; their table has only the five turnover
			// columns.
			var linesRestOfTheWorld = _linesOnReport.Values
				.Where(line => line.TaxRegion == TaxRegion.RestOfWorld);
			if (linesRestOfTheWorld.Any())
			{
				_document.Blocks.Add(ReportParagraphs.H1("3a Leveringen naar landen buiten de EU (uitvoer)"));
				_document.Blocks.Add(CreateVatTable(linesRestOfTheWorld));
			}

			// The remaining untaxed invoices; their table adds the client VAT number.
			var linesEu = _linesOnReport.Values
				.Where(line => line.TaxRegion == TaxRegion.EuropeanUnion);
			if (linesEu.Any())
			{
				_document.Blocks.Add(ReportParagraphs.H1("3b Leveringen naar landen binnen de EU"));
				_document.Blocks.Add(CreateVatTable(linesEu));
			}

			// The disbursement section is skipped entirely when nothing was read.
			if (_disbursementsList.Count > 0)
			{
				_document.Blocks.Add(ReportParagraphs.H1("5b Voorbelasting"));
				var table = CreateNewDisbursementTable();

				foreach (var disbursement in _disbursementsList)
				{
					var row = CreateDisbursementRow(disbursement);
					table.RowGroups[0].Rows.Add(row);
				}

				// The total row is added last, after all disbursement rows.
				table.RowGroups[0].Rows.Add(CreateTotalDisbursementRow());
				_document.Blocks.Add(table);
			}
		}

		/// <summary>
		/// Returns null for an empty sequence; the callers in GenerateDocument check Any first, so
		/// no null table is added.
		/// </summary>
		private Table CreateVatTable(IEnumerable<LineOnReport> lines)
		{
			// Search for the first line object with information (for the header and column widths)
			if (!lines.Any())
				return null;
			var firstLine = lines.First();

			// The first line decides the columns. This works because each caller passes lines of a
			// single tax region and, for the Netherlands, rates that are either all positive or
			// all zero.
			var table = CreateNewTable(firstLine);

			// Create the rows, sorted first by invoice date, second by the invoice number itself
			foreach (var line in lines.OrderBy(line => line.InvoiceDate).ThenBy(line => line.InvoiceNumber))
			{
				var row = CreateInvoiceRow(line);
				table.RowGroups[0].Rows.Add(row);
			}

			// The total row goes beneath the sorted rows and sums every line in the sequence.
			table.RowGroups[0].Rows.Add(CreateTotalRow(lines));
			return table;
		}

		/// <summary>
		/// Five 100-wide turnover columns, plus either a VAT column or a 25-wide blank spacer and a
		/// 125-wide VAT number column; CreateInvoiceRow and CreateTotalRow must add the same cells
		/// in the same order.
		/// </summary>
		private Table CreateNewTable(LineOnReport line)
		{
			var res = new Table { CellSpacing = 0 };
			var headerRow = new TableRow();

			res.RowGroups.Add(new TableRowGroup());
			res.Columns.Add(new TableColumn { Width = new GridLength(100) });
			headerRow.Cells.Add(CreateHeaderCell("Datum"));
			res.Columns.Add(new TableColumn { Width = new GridLength(100) });
			headerRow.Cells.Add(CreateHeaderCell("Declaratie"));
			res.Columns.Add(new TableColumn { Width = new GridLength(100) });
			headerRow.Cells.Add(CreateHeaderCell("Eigen omzet", true));
			res.Columns.Add(new TableColumn { Width = new GridLength(100) });
			headerRow.Cells.Add(CreateHeaderCell("Verschotten", true));
			res.Columns.Add(new TableColumn { Width = new GridLength(100) });
			headerRow.Cells.Add(CreateHeaderCell("Totaal omzet", true));
			if (line.ShowTaxColumn)
			{
				res.Columns.Add(new TableColumn { Width = new GridLength(100) });
				headerRow.Cells.Add(CreateHeaderCell("Btw", true));
			}
			else if (line.TaxRegion == TaxRegion.EuropeanUnion)
			{
				res.Columns.Add(new TableColumn { Width = new GridLength(25) });
				headerRow.Cells.Add(CreateHeaderCell(""));
				res.Columns.Add(new TableColumn { Width = new GridLength(125) });
				headerRow.Cells.Add(CreateHeaderCell("Btw-nummer"));
			}
			res.RowGroups[0].Rows.Add(headerRow);
			res.CellSpacing = 0;

			return res;
		}

		/// <summary>
		/// Date, description, amount and VAT columns, matching the cells added by
		/// CreateDisbursementRow and CreateTotalDisbursementRow.
		/// </summary>
		private Table CreateNewDisbursementTable()
		{
			var res = new Table { CellSpacing = 0 };
			var headerRow = new TableRow();

			res.RowGroups.Add(new TableRowGroup());
			res.Columns.Add(new TableColumn { Width = new GridLength(100) });
			headerRow.Cells.Add(CreateHeaderCell("Datum"));
			res.Columns.Add(new TableColumn { Width = new GridLength(300) });
			headerRow.Cells.Add(CreateHeaderCell("Omschrijving"));
			res.Columns.Add(new TableColumn { Width = new GridLength(100) });
			headerRow.Cells.Add(CreateHeaderCell("Bedrag", true));
			res.Columns.Add(new TableColumn { Width = new GridLength(100) });
			headerRow.Cells.Add(CreateHeaderCell("Btw", true));
			res.RowGroups[0].Rows.Add(headerRow);
			res.CellSpacing = 0;

			return res;
		}

		private TableRow CreateInvoiceRow(LineOnReport line)
		{
			var row = new TableRow();
			row.Cells.Add(new TableCell(ReportParagraphs.Standard(line.InvoiceDate.DateToString())));
			row.Cells.Add(new TableCell(ReportParagraphs.Standard(line.InvoiceNumber)));
			row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(line.OwnTurnover.MoneyToPrintableString())));
			row.Cells.Add(
				new TableCell(ReportParagraphs.StandardAlignedRight(line.DisbursementsTurnover.MoneyToPrintableString())));
			row.Cells.Add(
				new TableCell(ReportParagraphs.StandardAlignedRight(line.TotalTurnover.MoneyToPrintableString())));
			// Mirrors the header choice in CreateNewTable; rows of other regions get no extra
			// cell.
			if (line.ShowTaxColumn)
				row.Cells.Add(
					new TableCell(ReportParagraphs.StandardAlignedRight(line.VatAmount.MoneyToPrintableString())));

			else if (line.TaxRegion == TaxRegion.EuropeanUnion)
			{
				// Empty cell under the spacer column, so the VAT number lines up with its header.
				row.Cells.Add(new TableCell());
				row.Cells.Add(new TableCell(ReportParagraphs.Standard(line.VatNumber)));
			}

			return row;
		}

		/// <summary>
		/// VAT is computed here as rate times amount, for example 0.21 times 50 gives 10.50; it is
		/// not stored on the disbursement row.
		/// </summary>
		private TableRow CreateDisbursementRow(Disbursement disbursement)
		{
			var row = new TableRow
			{
				Cells =
				{
					new TableCell(ReportParagraphs.Standard(disbursement.Date.DateToString())),
					new TableCell(ReportParagraphs.Standard(disbursement.Description)),
					new TableCell(ReportParagraphs.StandardAlignedRight(disbursement.Amount.MoneyToPrintableString())),
					new TableCell(
						ReportParagraphs.StandardAlignedRight((disbursement.VatPercentage * disbursement.Amount)
						.MoneyToPrintableString()))
				}
			};

			return row;
		}

		/// <summary>
		/// Bold row with a top line: a blank cell under the invoice column and a sum for each
		/// amount column.
		/// </summary>
		private TableRow CreateTotalRow(IEnumerable<LineOnReport> lines)
		{
			var res = new TableRow();
			res.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));
			res.Cells.Add(new TableCell());
			res.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(lines.Sum(line => line.OwnTurnover)
				.MoneyToPrintableString())));
			res.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(lines.Sum(line => line.DisbursementsTurnover)
				.MoneyToPrintableString())));
			res.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(lines.Sum(line => line.TotalTurnover)
				.MoneyToPrintableString())));

			// Needs at least one line, which CreateVatTable ensures by calling this only after its
			// Any check. The first line picks the extra cells exactly as in CreateNewTable.
			var firstLine = lines.First();
			if (firstLine.ShowTaxColumn)
				res.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(lines.Sum(line => line.VatAmount).MoneyToPrintableString())));
			else if (firstLine.TaxRegion == TaxRegion.EuropeanUnion)
			{
				res.Cells.Add(new TableCell());
				res.Cells.Add(new TableCell());
			}

			res.SetTopLine();
			return res;
		}

		/// <summary>
		/// Recomputes the totals by walking the disbursements again: amounts are added up, and VAT
		/// adds rate times amount for each item, matching the per-row values.
		/// </summary>
		private TableRow CreateTotalDisbursementRow()
		{
			decimal turnover = 0;
			decimal vat = 0;
			var res = new TableRow();
			res.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));
			res.Cells.Add(new TableCell());

			foreach (var disbursement in _disbursementsList)
			{
				turnover += disbursement.Amount;
				vat += disbursement.VatPercentage * disbursement.Amount;
			}

			res.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(turnover.MoneyToPrintableString())));
			res.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight((vat).MoneyToPrintableString())));
			res.SetTopLine();
			return res;
		}
	}
}
