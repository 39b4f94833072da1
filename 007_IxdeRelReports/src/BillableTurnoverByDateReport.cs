/*
 * Builds a work-in-progress report for a chosen date. For each case it shows hourly-rate fees and
 * disbursements dated on or before that date that are still uninvoiced now, next to those that
 * were invoiced only on invoices dated after it. ReadData runs five queries in sequence into the
 * shared _billableAmountsByCaseId dictionary, keyed by case id; the last query attaches case
 * names, numbers and the sender id used for grouping. GenerateDocument then reads that dictionary
 * to print an optional grand-total table across senders and one table per sender. The company
 * structure loaded in the constructor decides whether queries are filtered by default lawyer, by
 * company or not at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using UriosCommon.DatabaseLayer.Enumerations;
using Norlania.Library.DataTypes;
using IxdeRel.WpfDocument;
using System.Windows.Documents;

namespace IxdeRel.Reports
{
	/// <summary>
	/// Overzicht van nog te declareren bedragen en bedragen die sinds bepaalde datum reeds zijn gedeclareerd
	/// </summary>
	public class BillableTurnoverByDateReport : ManagementReportAbstract
	{
		/// <summary>
		/// Per-case accumulator filled by the Read methods. The Billable fields hold amounts still
		/// to be invoiced today; the Billed fields hold amounts for work on or before the report
		/// date that appear on invoices dated after it.
		/// </summary>
		private class BillableAmounts
		{
			public Guid SenderId;
			public Guid CaseId;
			public string CaseNumber;
			public string CaseName;
			/// <summary>
			/// Amounts start at zero when AddRecordIfNeeded creates the entry, and the read loops
			/// only ever add to them with +=.
			/// </summary>
			public int BillableMinutes;
			public decimal BillableSalary;
			public decimal BillableDisbursements;
			public int MinutesBilled;
			public decimal SalaryBilled;
			public decimal DisbursementsBilled;

			public int TotalMinutes { get { return BillableMinutes + MinutesBilled; } }
			public decimal TotalSalary { get { return BillableSalary + SalaryBilled; } }
			public decimal TotalDisbursements { get { return BillableDisbursements + DisbursementsBilled; } }
			/// <summary>
			/// Total combines only money, never minutes: salary 200 plus 50 billed and
			/// disbursements 10 plus 5 billed give 265.
			/// </summary>
			public decimal Total { get { return TotalSalary + TotalDisbursements; } }
		}

		/// <summary>
		/// Snapshot date
		/// </summary>
		public ReportQuestion<DateTime> ReportDate;

		#region Constructor
		/// <summary>
		/// Sets up the two questions and caches the company structure. GetSenders, AddSendersFilter
		/// and ReadCaseNamesAndNumbersAndSenderIds consult that structure through the OneCompany,
		/// CompanyPerLawyer and CompanyList properties.
		/// </summary>
		public BillableTurnoverByDateReport() : base()
		{
			// Defaults to January 1 of the current year, the date the description advises when
			// closing the previous year's books.
			ReportDate = new ReportQuestion<DateTime>()
			{
				Question = "Datum",
				Answer = new DateTime(DateTime.Today.Year, 1, 1),
				QuestionType = QuestionTypeEnum.Date
			};

			_title = "Boekhouding: Onderhanden werk";
			// Both strings are computed when the report object is created, so the description
			// names the previous year's number and January 1 of the current year as of that
			// moment.
			string previousYear = (DateTime.Today.Year - 1).ToString();
			string win31st = new DateTime(DateTime.Today.Year, 1, 1).ToShortDateString();
			_description = "Onderhandenwerkpositie op een bepaalde datum." +
				" Geeft de nog te declareren omzet weer op een bepaalde datum. Veel boekhouders zullen jaarlijks om dit rapport vragen om het onderhanden werk (OHW) te bepalen voor afsluiting van het jaar." +
				" Rapport bevat alleen dossiers op basis van uurtarief. Bedragen zijn exclusief btw." +
				" Als u dit rapport nodig heeft voor de afsluiting van " + previousYear + ", gebruik dan datum " + win31st + ".";
			// Senders comes from the base class; its answer drives both the query filter and the
			// sections printed per sender.
			_questions = new List<ReportQuestion>()
			{
				ReportDate,
				Senders
			};

			_companyStructure = Configuration.Instance.GetCompanyStructure();
		}
		#endregion

		/// <summary>
		/// Generates the report
		/// </summary>
		protected override void GenerateDocument()
		{
			// Landscape leaves room for the table, whose columns add up to 1000 device-independent
			// units: 350 for case number and name together, then 75, 100, 100, 75, 100, 100 and
			// 100.
			BaseReport.SetA4Landscape(_document);

			string qryDate = DateTools.ToLongDutchDate(ReportDate.TypedAnswer, false);
			string todayDate = DateTools.ToLongDutchDate(DateTime.Today, false);
			_document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
			_document.Blocks.Add(ReportParagraphs.StandardBold(qryDate));
			// These two footnote lines explain the (*) and (**) markers used in the column-group
			// captions built by CreateNewTable and AddTotalRows.
			_document.Blocks.Add(ReportParagraphs.Standard("(*) Bedragen zijn gebaseerd op uren en verschotten van voor " + qryDate + " die nu (" + todayDate + ") nog niet gedeclareerd zijn."));
			_document.Blocks.Add(ReportParagraphs.Standard("(**) Bedragen zijn gebaseerd op uren en verschotten van voor " + qryDate + " die nu (" + todayDate + ") gedeclareerd zijn."));

			var senders = GetSenders();

			// The per-sender grand-total table is printed only with several senders. Under
			// OneCompany, GetSenders yields just the office, so this section is skipped there.
			if (senders.Count() > 1)
			{
				PrintTotalsSection();
			}

			// Each sender gets its own heading even when it has no cases; in that case
			// PrintSendersSection prints a short notice instead of a table.
			foreach (var sender in senders)
			{
				PrintSendersSection(sender);
			}
		}

		/// <summary>
		/// Under OneCompany the office is the only sender; otherwise the user's selection from the
		/// Senders question is used.
		/// </summary>
		private IEnumerable<ILetterSender> GetSenders()
		{
			return OneCompany
				? new List<ILetterSender>() { Office.Instance }
				: Senders?.TypedAnswer;
		}

		/// <summary>
		/// Reuses the case table layout but relabels the header cells, so each row stands for one
		/// sender instead of one case, followed by a grand-total row.
		/// </summary>
		private void PrintTotalsSection()
		{
			_document.Blocks.Add(ReportParagraphs.H1("Totaal"));

			var table = CreateNewTable();

			// Rows
			if (_showColumnCaseNumber)
			{
				// Row index 1 is the second header row built by CreateNewTable. With the
				// case-number column present, its first cell is blanked and the second, which said
				// "Dossiernaam", becomes "Onderneming".
				table.RowGroups[0].Rows[1].Cells[0] = CreateHeaderCell("");
				table.RowGroups[0].Rows[1].Cells[1] = CreateHeaderCell("Onderneming");
			}
			else
			{
				table.RowGroups[0].Rows[1].Cells[0] = CreateHeaderCell("Onderneming");
			}

			// Grouping by SenderId relies on ReadCaseNamesAndNumbersAndSenderIds having filled
			// that field; each group becomes one summed row.
			var amountsBySendorId = _billableAmountsByCaseId.Values.GroupBy(record => record.SenderId);

			foreach (var amountsBySenderId in amountsBySendorId)
			{
				var row = CreateTableRow(amountsBySenderId);
				table.RowGroups[0].Rows.Add(row);
			}

			// The single-argument overload appends one unlabeled row summing every case in the
			// dictionary.
			AddTotalRows(table);

			_document.Blocks.Add(table);
		}

		/// <summary>
		/// Cases are matched to the sender through the SenderId read from the case. A sender with
		/// no matching records gets "Geen dossiers gevonden." instead of an empty table.
		/// </summary>
		private void PrintSendersSection(ILetterSender sender)
		{
			_document.Blocks.Add(ReportParagraphs.H1(sender.FullName));

			if (_billableAmountsByCaseId.Values.Any(record => record.SenderId == sender.Id))
			{
				PrintSendersTable(sender);
				return;
			}

			_document.Blocks.Add(ReportParagraphs.Standard("Geen dossiers gevonden."));
		}

		/// <summary>
		/// Rows are sorted by case name, not by case number, and then closed with the sender's
		/// total rows.
		/// </summary>
		private void PrintSendersTable(ILetterSender sender)
		{
			var table = CreateNewTable();

			var amountsByNumber = _billableAmountsByCaseId.Values.Where(record => record.SenderId == sender.Id).OrderBy(record => record.CaseName);

			foreach (var amounts in amountsByNumber)
			{
				var row = CreateTableRow(amounts);
				table.RowGroups[0].Rows.Add(row);
			}

			AddTotalRows(table, sender);

			_document.Blocks.Add(table);
		}

		/// <summary>
		/// Builds a table with two header rows: the first groups columns under the uninvoiced (*)
		/// and invoiced (**) captions, the second names each column. When no case has a number, the
		/// case-number column is dropped and its 100 units go to the case-name column, making that
		/// column 350 wide.
		/// </summary>
		private Table CreateNewTable()
		{
			const int caseNumberWidth = 100;
			int caseNameWidth = 250;

			// Specify the table and add the rows.
			Table table = new Table();

			table.CellSpacing = 0;

			TableRow row1 = new TableRow();
			TableRow row2 = new TableRow();

			table.RowGroups.Add(new TableRowGroup());

			// Header row 1 gets an empty cell for each leading text column, so its spanning
			// captions line up over the numeric columns.
			if (_showColumnCaseNumber)
			{
				table.Columns.Add(new TableColumn() { Width = new GridLength(caseNumberWidth) });
				row1.Cells.Add(new TableCell());
				row2.Cells.Add(CreateHeaderCell("Dossiernr"));
			}
			else
			{
				caseNameWidth += caseNumberWidth;
			}


			table.Columns.Add(new TableColumn() { Width = new GridLength(caseNameWidth) });
			row1.Cells.Add(new TableCell());
			row2.Cells.Add(CreateHeaderCell("Dossiernaam"));

			GridLength gridColumnWidth = new GridLength(75);

			table.Columns.Add(new TableColumn() { Width = gridColumnWidth });
			row2.Cells.Add(CreateHeaderCell("Tijdsduur", true));

			gridColumnWidth = new GridLength(100);

			table.Columns.Add(new TableColumn() { Width = gridColumnWidth });
			row2.Cells.Add(CreateHeaderCell("Honorarium", true));

			table.Columns.Add(new TableColumn() { Width = gridColumnWidth });
			row2.Cells.Add(CreateHeaderCell("Verschotten", true));


			gridColumnWidth = new GridLength(75);
			table.Columns.Add(new TableColumn() { Width = gridColumnWidth });
			row2.Cells.Add(CreateHeaderCell("Tijdsduur", true));

			gridColumnWidth = new GridLength(100);

			table.Columns.Add(new TableColumn() { Width = gridColumnWidth });
			row2.Cells.Add(CreateHeaderCell("Honorarium", true));

			table.Columns.Add(new TableColumn() { Width = gridColumnWidth });
			row2.Cells.Add(CreateHeaderCell("Verschotten", true));

			table.Columns.Add(new TableColumn() { Width = gridColumnWidth });
			row2.Cells.Add(CreateHeaderCell("Totaal", true));

			// Each caption spans three columns (duration, fee and disbursements) through the
			// default of CreateColSpanHeader. The trailing empty cell sits above the Totaal
			// column.
			row1.Cells.Add(CreateColSpanHeader("Nog te declareren (*)"));
			row1.Cells.Add(CreateColSpanHeader("Inmiddels gedeclareerd (**)"));
			row1.Cells.Add(new TableCell());

			table.RowGroups[0].Rows.Add(row1);
			table.RowGroups[0].Rows.Add(row2);
			table.CellSpacing = 0;

			return table;
		}

		/// <summary>
		/// The default span of 3 covers one group of duration, fee and disbursement columns.
		/// </summary>
		private TableCell CreateColSpanHeader(string text, int colSpan = 3)
		{
			var result = ReportParagraphs.StandardBold(text);
			result.TextAlignment = System.Windows.TextAlignment.Center;
			return new TableCell(result) { ColumnSpan = colSpan };
		}
	
		/// <summary>
		/// Cell order must match the columns from CreateNewTable: optional case number, name, three
		/// uninvoiced values, three invoiced values, then the combined total.
		/// </summary>
		private TableRow CreateTableRow(BillableAmounts amounts)
		{
			var result = new TableRow();

			if (_showColumnCaseNumber)
			{
				result.Cells.Add(CreateTextCell(amounts.CaseNumber));
			}

			result.Cells.Add(CreateTextCell(amounts.CaseName));
			result.Cells.Add(CreateTimeCell(amounts.BillableMinutes));
			result.Cells.Add(CreateMoneyCell(amounts.BillableSalary));
			result.Cells.Add(CreateMoneyCell(amounts.BillableDisbursements));
			result.Cells.Add(CreateTimeCell(amounts.MinutesBilled));
			result.Cells.Add(CreateMoneyCell(amounts.SalaryBilled));
			result.Cells.Add(CreateMoneyCell(amounts.DisbursementsBilled));
			result.Cells.Add(CreateMoneyCell(amounts.Total));

			return result;
		}

		/// <summary>
		/// Sums the case records of one sender into a single row. When case numbers are shown, the
		/// first text column holds the sender's short name, followed by its full name.
		/// </summary>
		private TableRow CreateTableRow(IGrouping<Guid, BillableAmounts> amountsBySenderId)
		{
			var row = new TableRow();

			var senderId = amountsBySenderId.Key;
			// When no selected sender has the group's id, a placeholder whose full name is the id
			// string keeps the row printable.
			var sender = Senders.TypedAnswer.SingleOrDefault(s => s.Id == senderId);
			if (sender == null)
			{
				// Should not happen, but just in case
				sender = new LetterSender() { Id = senderId, FullName = senderId.ToString() };
			}

			if (_showColumnCaseNumber)
			{
				row.Cells.Add(CreateTextCell(sender.ShortName));
			}

			row.Cells.Add(CreateTextCell(sender.FullName));
			row.Cells.Add(CreateTimeCell(amountsBySenderId.Sum(amount => amount.BillableMinutes)));
			row.Cells.Add(CreateMoneyCell(amountsBySenderId.Sum(amount => amount.BillableSalary)));
			row.Cells.Add(CreateMoneyCell(amountsBySenderId.Sum(amount => amount.BillableDisbursements)));
			row.Cells.Add(CreateTimeCell(amountsBySenderId.Sum(amount => amount.MinutesBilled)));
			row.Cells.Add(CreateMoneyCell(amountsBySenderId.Sum(amount => amount.SalaryBilled)));
			row.Cells.Add(CreateMoneyCell(amountsBySenderId.Sum(amount => amount.DisbursementsBilled)));
			row.Cells.Add(CreateMoneyCell(amountsBySenderId.Sum(amount => amount.Total)));

			return row;
		}

		/// <summary>
		/// Appends a repeat of the two header rows, then a row labelled with the sender's name that
		/// holds the sums over that sender's cases.
		/// </summary>
		private void AddTotalRows(Table table, ILetterSender sender)
		{
			TableRow row1 = new TableRow();
			TableRow row2 = new TableRow();
			TableRow row3 = new TableRow();

			if (_showColumnCaseNumber)
			{
				row1.Cells.Add(new TableCell());
				row2.Cells.Add(new TableCell());
				row3.Cells.Add(new TableCell());
			}

			// The name column needs a cell in every row; row3 gets its label cell further down
			// instead of an empty one.
			row1.Cells.Add(new TableCell());
			row2.Cells.Add(new TableCell());

			var gridColumnWidth = new GridLength(75);
			table.Columns.Add(new TableColumn() { Width = gridColumnWidth });
			row2.Cells.Add(CreateHeaderCell("Tijdsduur", true));

			gridColumnWidth = new GridLength(100);

			table.Columns.Add(new TableColumn() { Width = gridColumnWidth });
			row2.Cells.Add(CreateHeaderCell("Honorarium", true));

			table.Columns.Add(new TableColumn() { Width = gridColumnWidth });
			row2.Cells.Add(CreateHeaderCell("Verschotten", true));

			gridColumnWidth = new GridLength(75);
			table.Columns.Add(new TableColumn() { Width = gridColumnWidth });
			row2.Cells.Add(CreateHeaderCell("Tijdsduur", true));

			gridColumnWidth = new GridLength(100);

			table.Columns.Add(new TableColumn() { Width = gridColumnWidth });
			row2.Cells.Add(CreateHeaderCell("Honorarium", true));

			table.Columns.Add(new TableColumn() { Width = gridColumnWidth });
			row2.Cells.Add(CreateHeaderCell("Verschotten", true));

			table.Columns.Add(new TableColumn() { Width = gridColumnWidth });
			row2.Cells.Add(CreateHeaderCell("Totaal", true));

			row1.Cells.Add(CreateColSpanHeader("Nog te declareren (*)"));
			row1.Cells.Add(CreateColSpanHeader("Inmiddels gedeclareerd (**)"));
			row1.Cells.Add(new TableCell());

			// Filtered again with the same SenderId match, so the totals cover exactly the cases
			// PrintSendersTable listed.
			var amountsRecords =
				_billableAmountsByCaseId.Values.Where(record => record.SenderId == sender.Id);
			string totaltext = "Totaal " + sender.FullName;
			row3.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(totaltext)));
			row3.Cells.Add(CreateTimeCell(amountsRecords.Sum(record => record.BillableMinutes)));
			row3.Cells.Add(CreateMoneyCell(amountsRecords.Sum(record => record.BillableSalary)));
			row3.Cells.Add(CreateMoneyCell(amountsRecords.Sum(record => record.BillableDisbursements)));
			row3.Cells.Add(CreateTimeCell(amountsRecords.Sum(record => record.MinutesBilled)));
			row3.Cells.Add(CreateMoneyCell(amountsRecords.Sum(record => record.SalaryBilled)));
			row3.Cells.Add(CreateMoneyCell(amountsRecords.Sum(record => record.DisbursementsBilled)));
			row3.Cells.Add(CreateMoneyCell(amountsRecords.Sum(record => record.Total)));

			// The top line separates the case rows above from the repeated header and totals
			// block.
			Elements.SetTopLine(row1);
			Elements.RemoveAllLines(row2);

			table.RowGroups[0].Rows.Add(row1);
			table.RowGroups[0].Rows.Add(row2);
			table.RowGroups[0].Rows.Add(row3);
		}

		/// <summary>
		/// Grand-total row for PrintTotalsSection, summing over all cases of all senders in the
		/// dictionary, with an empty label cell.
		/// </summary>
		private void AddTotalRows(Table table)
		{
			TableRow row1 = new TableRow();

			if (_showColumnCaseNumber)
			{
				row1.Cells.Add(new TableCell());
			}

			IEnumerable<BillableAmounts> recordsPerSenderNo = _billableAmountsByCaseId.Values;
			string totaltext = "";
				// The empty label keeps the cell count equal to the header rows, so the sums land
				// under the right columns.
				row1.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(totaltext)));
			row1.Cells.Add(CreateTimeCell(recordsPerSenderNo.Sum(record => record.BillableMinutes)));
			row1.Cells.Add(CreateMoneyCell(recordsPerSenderNo.Sum(record => record.BillableSalary)));
			row1.Cells.Add(CreateMoneyCell(recordsPerSenderNo.Sum(record => record.BillableDisbursements)));
			row1.Cells.Add(CreateTimeCell(recordsPerSenderNo.Sum(record => record.MinutesBilled)));
			row1.Cells.Add(CreateMoneyCell(recordsPerSenderNo.Sum(record => record.SalaryBilled)));
			row1.Cells.Add(CreateMoneyCell(recordsPerSenderNo.Sum(record => record.DisbursementsBilled)));
			row1.Cells.Add(CreateMoneyCell(recordsPerSenderNo.Sum(record => record.Total)));

			Elements.SetTopLine(row1);

			table.RowGroups[0].Rows.Add(row1);
		}

		private TableCell CreateTextCell(string text)
		{
			return new TableCell(ReportParagraphs.Standard(text));
		}
		
		/// <summary>
		/// Minutes are formatted by the base class's FormatDuration and right-aligned like the
		/// money cells.
		/// </summary>
		private TableCell CreateTimeCell(int minutes)
		{
			var result = ReportParagraphs.Standard(FormatDuration(minutes, false));
			result.TextAlignment = System.Windows.TextAlignment.Right;
			return new TableCell(result);
		}

		private TableCell CreateMoneyCell(decimal amount)
		{
			return new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(amount)));
		}

		/// <summary>
		/// Leest de data uit de database
		/// </summary>
		protected override void ReadData()
		{
			// Clearing first makes a repeated run start from zero, since each read method adds
			// onto existing entries. Order matters: the four amount queries create entries, and
			// the final case query only fills names, numbers and sender ids for entries that
			// already exist.
			_billableAmountsByCaseId.Clear();
			ReadBillableDurationAndSalary();
			ReadBilledDurationAndSalary();
			ReadBillableDisbursements();
			ReadBilledDisbursements();
			ReadCaseNamesAndNumbersAndSenderIds();
		}

		/// <summary>
		/// Sums uninvoiced hourly work per case. It reads activities on non-closed, normal,
		/// non-pro-deo cases with an hourly-type fee policy that are not deleted or canceled and
		/// are dated on or before the report date. Each fee is computed through FeePolicyCache from
		/// policy, lawyer, date, duration and rate factor.
		/// </summary>
		private void ReadBillableDurationAndSalary()
		{
			using (IDbSelectCommand selectCmd = DataCommandFactory.Instance.GetSelectDataCommand())
			{
				selectCmd.TableName = "Activities";
				selectCmd.AddInnerJoin("Cases", "ActivitiesCaseGUID", "CasesGUID");
				selectCmd.AddInnerJoin("FeePolicies", "CasesFeePolicyGUID", "FeePoliciesGUID");

				AddSendersFilter(selectCmd);

				selectCmd.AddField("ActivitiesDate");
				selectCmd.AddField("ActivitiesDuration");
				selectCmd.AddField("ActivitiesRateFactor");
				selectCmd.AddField("ActivitiesIsBilled");
				selectCmd.AddField("ActivitiesCaseGUID");
				selectCmd.AddField("ActivitiesLawyerGUID");
				selectCmd.AddField("FeePoliciesGUID");

				// Closed cases are left out of the uninvoiced amounts; the invoiced queries have
				// no phase filter.
				selectCmd.Where.AddWhere("CasesPhase", CasePhase.Closed, DbFieldComparer.NotEqual);
				selectCmd.Where.AddWhere("CasesType", CaseType.Normal);  // In dit rapport alleen gewone zaken.
				selectCmd.Where.AddWhere("CasesIsProDeo", Trivalent.No);
				selectCmd.Where.AddWhere("ActivitiesIsDeleted", false);
				selectCmd.Where.AddWhere("ActivitiesIsCanceled", false);

				// Inclusive bound: activities on the report date itself count.
				selectCmd.Where.AddWhere("ActivitiesDate", ReportDate.TypedAnswer, DbFieldComparer.LessThanOrEqual);

				// Niet bevroren:
				selectCmd.Where.AddWhere("ActivitiesIsBilled", 1, DbFieldComparer.LessThanOrEqual);
				// Only these two policy types are read, so cases with other fee policies add no
				// activity fees here.
				List<FeePolicyType> feePolicyTypes = new List<FeePolicyType>() {
					FeePolicyType.OneHourFee,
					FeePolicyType.CompletePolicy
				};

				selectCmd.Where.AddWhere("FeePoliciesType", feePolicyTypes);

				selectCmd.Execute();

				while (selectCmd.Read())
				{
					var caseId = selectCmd.GetGuid("ActivitiesCaseGUID");
					var feePolicyId = selectCmd.GetGuid("FeePoliciesGUID");
					var lawyerId = selectCmd.GetGuid("ActivitiesLawyerGUID");
					var date = selectCmd.GetDateTime("ActivitiesDate");
					var duration = selectCmd.GetInteger("ActivitiesDuration");
					var rateFactor = selectCmd.GetDecimal("ActivitiesRateFactor");
					// The billed flag is read as a decimal so it can act as a multiplier below.
					var isBilled = selectCmd.GetDecimal("ActivitiesIsBilled");
					var amount = FeePolicyCache.Instance.CalculateBillableAmount(
						feePolicyId, lawyerId, date, duration, rateFactor, true);
					// The filter above admits flags up to 1. A computed 150.00 stays 150.00 with
					// flag 0 and becomes 0 with flag 1.
					amount = amount * (Decimal.One - isBilled);

					AddRecordIfNeeded(caseId);

					_billableAmountsByCaseId[caseId].BillableSalary += amount;
					_billableAmountsByCaseId[caseId].BillableMinutes += duration;
				}
			}
		}

		/// <summary>
		/// Collects invoiced activity lines dated on or before the report date that sit on final,
		/// non-deleted debit invoices dated after it, so they were still uninvoiced on the report
		/// date. Credited lines are excluded.
		/// </summary>
		private void ReadBilledDurationAndSalary()
		{
			using (IDbSelectCommand selectCmd = DataCommandFactory.Instance.GetSelectDataCommand())
			{
				selectCmd.TableName = "InvoicedActivities";
				selectCmd.AddInnerJoin("Invoices", "InvoicedActivitiesInvoiceGUID", "InvoicesGUID");
				selectCmd.AddInnerJoin("Cases", "InvoicedActivitiesCaseGUID", "CasesGUID");

				AddSendersFilter(selectCmd);

				selectCmd.AddField("InvoicedActivitiesAmount");
				selectCmd.AddField("InvoicedActivitiesDuration");
				selectCmd.AddField("InvoicedActivitiesCaseGUID");

				selectCmd.Where.AddWhere("InvoicedActivitiesIsDeleted", false);
				selectCmd.Where.AddWhere("InvoicedActivitiesDate", ReportDate.TypedAnswer, DbFieldComparer.LessThanOrEqual);
				selectCmd.Where.AddWhere("InvoicedActivitiesIsCredited", false);

				selectCmd.Where.AddWhere("InvoicesIsConcept", false);
				selectCmd.Where.AddWhere("InvoicesIsDeleted", false);
				selectCmd.Where.AddWhere("InvoicesIsDebet", true);	// geen creditfacturen
				// Strictly after: a line on an invoice dated on the report date itself is left out
				// here.
				selectCmd.Where.AddWhere("InvoicesDate", ReportDate.TypedAnswer, DbFieldComparer.GreaterThan);

				selectCmd.Execute();

				while (selectCmd.Read())
				{
					var caseId = selectCmd.GetGuid("InvoicedActivitiesCaseGUID");
					var amount = selectCmd.GetDecimal("InvoicedActivitiesAmount");
					var duration = selectCmd.GetInteger("InvoicedActivitiesDuration");

					AddRecordIfNeeded(caseId);

					_billableAmountsByCaseId[caseId].MinutesBilled += duration;
					_billableAmountsByCaseId[caseId].SalaryBilled += amount;
				}
			}
		}

		/// <summary>
		/// Sums disbursements on non-closed cases that are dated on or before the report date and
		/// are not deleted or canceled. Already billed ones are zeroed the same way as activity
		/// fees. Unlike the activity query, no case-type, pro-deo or fee-policy filter applies.
		/// </summary>
		private void ReadBillableDisbursements()
		{
			using (IDbSelectCommand selectCmd = DataCommandFactory.Instance.GetSelectDataCommand())
			{
				selectCmd.TableName = "Disbursements";
				selectCmd.AddInnerJoin("Cases", "DisbursementsCaseGUID", "CasesGUID");

				AddSendersFilter(selectCmd);

				selectCmd.AddField("DisbursementsAmount");
				selectCmd.AddField("DisbursementsIsBilled");
				selectCmd.AddField("DisbursementsCaseGUID");

				selectCmd.Where.AddWhere("CasesPhase", CasePhase.Closed, DbFieldComparer.NotEqual);
				selectCmd.Where.AddWhere("DisbursementsIsDeleted", false);
				selectCmd.Where.AddWhere("DisbursementsIsCanceled", false);
				selectCmd.Where.AddWhere("DisbursementsDate", ReportDate.TypedAnswer, DbFieldComparer.LessThanOrEqual);
				selectCmd.Where.AddWhere("DisbursementsIsBilled", 1, DbFieldComparer.LessThanOrEqual); // Niet bevroren

				selectCmd.Execute();

				while (selectCmd.Read())
				{
					var caseId = selectCmd.GetGuid("DisbursementsCaseGUID");
					var amount = selectCmd.GetDecimal("DisbursementsAmount");
					// Same multiplier as for activities: a 40.00 disbursement adds 40.00 with flag
					// 0 and nothing with flag 1.
					amount = amount * (Decimal.One - selectCmd.GetDecimal("DisbursementsIsBilled"));

					AddRecordIfNeeded(caseId);

					_billableAmountsByCaseId[caseId].BillableDisbursements += amount;
				}
			}
		}

		/// <summary>
		/// Mirrors ReadBilledDurationAndSalary for disbursements: invoiced amounts dated on or
		/// before the report date, on final debit invoices dated after it.
		/// </summary>
		private void ReadBilledDisbursements()
		{

			using (IDbSelectCommand selectCmd = DataCommandFactory.Instance.GetSelectDataCommand())
			{
				selectCmd.TableName = "InvoicedDisbursements";
				selectCmd.AddInnerJoin("Invoices", "InvoicedDisbursementsInvoiceGUID", "InvoicesGUID");
				selectCmd.AddInnerJoin("Cases", "InvoicedDisbursementsCaseGUID", "CasesGUID");

				AddSendersFilter(selectCmd);

				selectCmd.AddField("InvoicedDisbursementsInvoicedAmount");
				selectCmd.AddField("InvoicedDisbursementsCaseGUID");

				selectCmd.Where.AddWhere("InvoicedDisbursementsIsDeleted", false);
				selectCmd.Where.AddWhere("InvoicedDisbursementsDate", ReportDate.TypedAnswer, DbFieldComparer.LessThanOrEqual);
				selectCmd.Where.AddWhere("InvoicedDisbursementsIsCredited", false);

				selectCmd.Where.AddWhere("InvoicesIsConcept", false);
				selectCmd.Where.AddWhere("InvoicesIsDeleted", false);
				selectCmd.Where.AddWhere("InvoicesIsDebet", true);	// geen creditfacturen
				selectCmd.Where.AddWhere("InvoicesDate", ReportDate.TypedAnswer, DbFieldComparer.GreaterThan);

				selectCmd.Execute();

				while (selectCmd.Read())
				{
					var caseId = selectCmd.GetGuid("InvoicedDisbursementsCaseGUID");
					var amount = selectCmd.GetDecimal("InvoicedDisbursementsInvoicedAmount");

					AddRecordIfNeeded(caseId);

					_billableAmountsByCaseId[caseId].DisbursementsBilled += amount;
				}
			}
		}

		/// <summary>
		/// Runs last because it only updates entries the amount queries already created; cases read
		/// here without amounts are ignored. It also decides whether the case-number column is
		/// shown.
		/// </summary>
		private void ReadCaseNamesAndNumbersAndSenderIds()
		{
			using (IDbSelectCommand selectCmd = DataCommandFactory.Instance.GetSelectDataCommand())
			{
				selectCmd.TableName = "Cases";

				AddSendersFilter(selectCmd);

				selectCmd.AddField("CasesNumber");
				selectCmd.AddField("CasesName");
				selectCmd.AddField("CasesGUID");
				// The sender field is aliased to SenderId so the loop reads it the same way under
				// either structure; under OneCompany no such column is added.
				if (CompanyPerLawyer)
				{
					selectCmd.AddFieldAs("CasesDefaultLawyerGUID", "SenderId");
				}
				if (CompanyList)
				{
					selectCmd.AddFieldAs("CasesCompanyGUID", "SenderId");
				}

				selectCmd.Execute();

				while (selectCmd.Read())
				{
					var caseId = selectCmd.GetGuid("CasesGUID");
					BillableAmounts amounts;
					if (_billableAmountsByCaseId.TryGetValue(caseId, out amounts))
					{
						// Under OneCompany every record gets Guid.Empty, which is also the default
						// of a new record.
						var senderId = OneCompany ? Guid.Empty : selectCmd.GetGuid("SenderId");
						amounts.SenderId = senderId;
						amounts.CaseName = selectCmd.GetString("CasesName");
						amounts.CaseNumber = selectCmd.GetString("CasesNumber");
					}
				}
			}

			// If no case has a non-blank number, or no cases were found at all, the number column
			// is hidden in every table.
			_showColumnCaseNumber = _billableAmountsByCaseId.Values.Any(record => !String.IsNullOrWhiteSpace(record.CaseNumber));
		}

		/// <summary>
		/// Restricts a query to cases of the selected senders through the case field matching the
		/// company structure. Every query reads or joins Cases, so that field is available. Under
		/// OneCompany nothing is added, and an unrecognized structure throws.
		/// </summary>
		private void AddSendersFilter(IDbSelectCommand selectCmd)
		{
			if (OneCompany)
			{
				return;
			}

			string fieldName =
				CompanyPerLawyer ? "CasesDefaultLawyerGUID"
				: CompanyList ? "CasesCompanyGUID"
				: throw new InvalidOperationException($"{nameof(BillableTurnoverByDateReport)}.{nameof(AddSendersFilter)}: Unexpected {nameof(Configuration.CompanyStructure)}.");


			// A list of ids is passed, so the filter matches any of the selected senders.
			var senderIds = Senders.TypedAnswer.Select(sender => sender.Id);
			selectCmd.Where.AddWhere(fieldName, senderIds);
		}

		/// <summary>
		/// AddSendersFilter throws when none of these three is true.
		/// </summary>
		private bool OneCompany { get { return _companyStructure == Configuration.CompanyStructure.OneCompany; } }
		private bool CompanyPerLawyer { get { return _companyStructure == Configuration.CompanyStructure.CompanyPerLawyer; } }
		private bool CompanyList { get { return _companyStructure == Configuration.CompanyStructure.CompaniesFromList; } }

		/// <summary>
		/// Ensures a record exists before a read loop adds to it, so the += lines never hit an
		/// absent key. The first row for a case creates the record with only CaseId set.
		/// </summary>
		private void AddRecordIfNeeded(Guid caseId)
		{
			if (_billableAmountsByCaseId.ContainsKey(caseId))
			{
				return;
			}

			_billableAmountsByCaseId.Add(caseId, new BillableAmounts() { CaseId = caseId });
		}

		private Configuration.CompanyStructure _companyStructure;
		/// <summary>
		/// State shared by ReadData and GenerateDocument: one record per case, created by the
		/// amount queries and later completed with names and sender id.
		/// </summary>
		private Dictionary<Guid, BillableAmounts> _billableAmountsByCaseId = new Dictionary<Guid, BillableAmounts>();
		/// <summary>
		/// Starts true and is recomputed at the end of ReadData. It controls the column count in
		/// every table and row builder, and all of them must agree on it.
		/// </summary>
		private bool _showColumnCaseNumber = true;
	}
}
