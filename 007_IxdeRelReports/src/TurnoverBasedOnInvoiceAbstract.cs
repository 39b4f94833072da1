/*
 * Builds a monthly turnover report from invoice data. ReadData clears the shared dictionaries and
 * column set, then lets the subclass's FillDictionary record amounts through the AddAmountTo
 * helpers, and finally sorts the columns. GenerateDocument expects ReadData to have run, because
 * it reads that state. It writes a title and period, then a combined section when more than one
 * employee id was recorded, then a table and stacked column chart for each employee id, and
 * optionally a specification written by the subclass. Every recorded turnover type becomes a
 * visible column, so all tables and charts share one column layout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Documents;
using Norlania.Library.Converters;
using Norlania.Library.DataStructure;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using IxdeRel.WpfDocument;
using Internationalization;

namespace IxdeRel.Reports
{
	/// <summary>
	/// Subclasses supply the data through FillDictionary and the per-invoice detail through
	/// FillSpecification, and they use the protected helpers below so that the keys and visible
	/// columns stay consistent.
	/// </summary>
	public abstract class TurnoverBasedOnInvoiceAbstract : ManagementReportAbstract
    {
		/// <summary>
		/// Key is (month as "yyyyMM", employee id, report column); the value is the summed amount.
		/// Guid.Empty as employee id is shown under the "Kantoor" heading.
		/// </summary>
		protected Dictionary<Tuple<string, Guid, ReportTurnoverType>, decimal> _amountsPerMonthAndType;
		/// <summary>
		/// Key is (invoice or payment id as Guid string, employee id, report column). The
		/// specification rows and ContainsDataForLawyer read this dictionary with the same string
		/// form.
		/// </summary>
		protected Dictionary<Tuple<string, Guid, ReportTurnoverType>, decimal> _amountsPerInvoiceAndType;
		/// <summary>
		/// Holds every column type that received at least one amount, including zero amounts. It
		/// drives the column count of every table, chart series and total row.
		/// </summary>
		protected Set<ReportTurnoverType> _visibleColumns;

		public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime>()
		{
			Question = I.T("Vanaf"),
			Answer = new DateTime(DateTime.Today.Year, 1, 1),
			QuestionType = QuestionTypeEnum.Date
		};

		public ReportQuestion<DateTime> EndDate = new ReportQuestion<DateTime>()
		{
			Question = I.T("Tot en met"),
			Answer = new DateTime(DateTime.Today.Year, 12, 31),
			QuestionType = QuestionTypeEnum.Date
		};

		public ReportQuestion<List<Employee>> Employees = new ReportQuestion<List<Employee>>()
		{
			Question = I.T(""),
			QuestionType = QuestionTypeEnum.SelectEmployees
		};

		public ReportQuestion<bool> AddOfficeExpenses = new ReportQuestion<bool>()
		{
			Question = I.T("Kantoorkosten"),
			QuestionType = QuestionTypeEnum.YesNo
		};

		public ReportQuestion<bool> AddRetainers = new ReportQuestion<bool>
		{
			Question = I.T("Voorschotten"),
			QuestionType = QuestionTypeEnum.YesNo,
			Answer = true
		};

		public ReportQuestion<bool> AddSpecification = new ReportQuestion<bool>
		{
			Question = I.T("Specificatie"),
			QuestionType = QuestionTypeEnum.YesNo
		};

		public ReportQuestion<bool> ShowOfficeTurnover = new ReportQuestion<bool>
		{
			Question = I.T("Toon omzet die niet gerelateerd is aan een medewerker"),
			QuestionType = QuestionTypeEnum.YesNo
		};

		protected const string _monthFormat = "yyyyMM";

        /// <summary>
        /// Instances are compared by reference because no equality override exists, so only the
        /// static fields below act as valid dictionary keys and set members.
        /// </summary>
        protected class ReportTurnoverType
        {
			public string ColumnTitle { get; protected set; }
			public int Order { get; protected set; }
			public static readonly ReportTurnoverType SalaryHourFee = new ReportTurnoverType { ColumnTitle = I.T("Op uurbasis"), Order = 1};
			public static readonly ReportTurnoverType SalaryFixedPrice = new ReportTurnoverType { ColumnTitle = I.T("Vaste prijs / Abonnement"), Order = 2};
			public static readonly ReportTurnoverType SalaryProDeo = new ReportTurnoverType { ColumnTitle = I.T("Toevoeging"), Order = 3};
			public static readonly ReportTurnoverType SalaryInsolvency = new ReportTurnoverType { ColumnTitle = I.T("Insolventie"), Order = 4};
			public static readonly ReportTurnoverType SalaryTrialLawyer = new ReportTurnoverType { ColumnTitle = I.T("Procureur"), Order = 5};
			public static readonly ReportTurnoverType SalaryFeeMutation = new ReportTurnoverType { ColumnTitle = I.T("Reductie / Mutatie"), Order = 6};
			public static readonly ReportTurnoverType Retainer = new ReportTurnoverType { ColumnTitle = I.T("Voorschot"), Order = 7};
			public static readonly ReportTurnoverType OfficeExpenses = new ReportTurnoverType { ColumnTitle = I.T("Kantoorkosten"), Order = 8};

			/// <summary>
			/// Returns the eight columns in ascending Order.
			/// </summary>
			public static IEnumerable<ReportTurnoverType> GetAll()
			{
				return new List<ReportTurnoverType>
				{
					ReportTurnoverType.SalaryHourFee,
					ReportTurnoverType.SalaryFixedPrice,
					ReportTurnoverType.SalaryProDeo,
					ReportTurnoverType.SalaryInsolvency,
					ReportTurnoverType.SalaryTrialLawyer,
					ReportTurnoverType.SalaryFeeMutation,
					ReportTurnoverType.Retainer,
					ReportTurnoverType.OfficeExpenses
				};
			}

			/// <summary>
			/// Maps a source turnover type to a report column. TurnoverType.No and any unlisted
			/// value give null. SalaryHourFee and OfficeExpenses are never returned here, so
			/// subclasses must pass them directly.
			/// </summary>
			public static ReportTurnoverType ConvertTurnoverType(TurnoverType type)
			{
				switch (type)
				{
					case TurnoverType.No:
						return null;
					case TurnoverType.BillableHours:
					case TurnoverType.PercentageOfTurnover:
					case TurnoverType.WalkAway:
					case TurnoverType.Opstalbeheerder:
					case TurnoverType.Pendent:
					case TurnoverType.ArticleOne:
					case TurnoverType.MortgageDischarge:
					case TurnoverType.Crypto:
					case TurnoverType.Abonnement:
					case TurnoverType.Levering:
						return SalaryProDeo;
					case TurnoverType.Additional:
						return SalaryFixedPrice;
					case TurnoverType.FeeMutation:
						return SalaryFeeMutation;
					case TurnoverType.Procura:
						return SalaryTrialLawyer;
					case TurnoverType.Insolvency:
						return SalaryInsolvency;
					case TurnoverType.Retainer:
						return Retainer;
				}

				return null;
			}
        }

		protected List<FinalInvoice> _invoices;

		public TurnoverBasedOnInvoiceAbstract()
			: base()
		{
			// Includes the inherited Senders question alongside the ones declared in this class.
			_questions = new List<ReportQuestion>
			{
				Senders,
				StartDate,
				EndDate,
				AddOfficeExpenses,
				AddRetainers,
				AddSpecification,
				ShowOfficeTurnover,
				Employees
			};
		}

		protected override void ReadData()
		{
			// All state is recreated on each call, so repeated runs do not accumulate amounts from
			// a previous run.
			_visibleColumns = new Set<ReportTurnoverType>();
			_invoices = new List<FinalInvoice>();
			_amountsPerInvoiceAndType = new Dictionary<Tuple<string, Guid, ReportTurnoverType>, decimal>();
			_amountsPerMonthAndType = new Dictionary<Tuple<string, Guid, ReportTurnoverType>, decimal>();

			FillDictionary();

			// The set is rebuilt from the Order-sorted sequence so that columns appear as, for
			// example, Retainer (7) before OfficeExpenses (8), whatever order FillDictionary added
			// them in.
			_visibleColumns = new Set<ReportTurnoverType>(_visibleColumns.OrderBy(type => type.Order));
		}

		protected abstract void FillDictionary();

		protected override void GenerateDocument()
		{
			_document.Blocks.Add(WpfDocument.ReportParagraphs.DocumentTitle(_title));
			this._document.Blocks.Add(CreatePeriodParagraph(StartDate.TypedAnswer, EndDate.TypedAnswer));

			FillDocument();

			if (AddSpecification.TypedAnswer)
				FillSpecification();

			// With four columns the table is 300 + 4×90 + 90 = 750 units wide, so the page is
			// switched to landscape from four visible columns upward.
			if (_visibleColumns.Count() >= 4)
				BaseReport.SetA4Landscape(_document, 1.0);
		}

		private void FillDocument()
		{
			// Guid.Empty counts as an id here, so one employee plus office turnover already gives
			// two ids and triggers the combined section.
			Set<Guid> employeeIds = GetEmployeeIds();
			List<string> months = GetMonths();

			if (employeeIds.Count > 1)
			{
				_document.Blocks.Add(WpfDocument.ReportParagraphs.H1("Totaal"));

				Dictionary<ReportTurnoverType, SeriesDefinition> chartData = new Dictionary<ReportTurnoverType, SeriesDefinition>();
				// The same chartData dictionary must be passed to CreateMonthRow, because that
				// method indexes it by every visible column and throws if a series is missing.
				Table table = CreateNewTable(false, chartData);

				foreach (string month in months)
				{
					TableRow row = CreateMonthRow(month, chartData);
					table.RowGroups[0].Rows.Add(row);
				}

				// Passing true makes the totals ignore the employee id and add up every entry.
				CreateTotalRows(table, Guid.Empty, true);

				_document.Blocks.Add(new BlockUIContainer(CreateStackedColumnChart(chartData.Values.ToArray())));
				_document.Blocks.Add(table);
			}

			foreach (Guid employeeId in employeeIds)
			{
                // Amounts recorded without an employee form their own section.
                if (employeeId == Guid.Empty)
                {
					_document.Blocks.Add(WpfDocument.ReportParagraphs.H1("Kantoor"));
                }
                else
                {
                    _document.Blocks.Add(WpfDocument.ReportParagraphs.H1(new Employee(employeeId).FullName));
                }

				Dictionary<ReportTurnoverType, SeriesDefinition> chartData = new Dictionary<ReportTurnoverType, SeriesDefinition>();
				Table table = CreateNewTable(false, chartData);

				foreach (string month in months)
				{
					TableRow row = CreateMonthRow(employeeId, month, chartData);
					table.RowGroups[0].Rows.Add(row);
				}

				CreateTotalRows(table, employeeId, false);

				_document.Blocks.Add(new BlockUIContainer(CreateStackedColumnChart(chartData.Values.ToArray())));
				_document.Blocks.Add(table);
			}
		}

		/// <summary>
		/// Specification tables get three leading columns of 80, 80 and 140 units; normal tables
		/// get one 300-unit label column. The rows added later must follow the same leading-cell
		/// count. When chartData is given, one empty series is registered for each visible column
		/// in the same order.
		/// </summary>
		protected Table CreateNewTable(bool isSpecification = false, Dictionary<ReportTurnoverType, SeriesDefinition> chartData = null)
		{
			Table table = new Table
			{
				CellSpacing = 0.0
			};
			
			TableRow titleRow = new TableRow();

			table.RowGroups.Add(new TableRowGroup());

			if (isSpecification)
			{
				table.Columns.Add(new TableColumn { Width = new GridLength(80) });
				titleRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold(I.T("Declaratie"))));

				table.Columns.Add(new TableColumn { Width = new GridLength(80) });
				titleRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold(I.T("Datum"))));

				table.Columns.Add(new TableColumn { Width = new GridLength(140) });
				titleRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold(I.T("Inzake"))));
			}
			else
			{
				table.Columns.Add(new TableColumn { Width = new GridLength(300) });
				titleRow.Cells.Add(new TableCell());
			}

			foreach (ReportTurnoverType turnoverType in this._visibleColumns)
			{
				table.Columns.Add(new TableColumn { Width = new GridLength(90) });
				titleRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(turnoverType.ColumnTitle)));

				if (chartData != null)
				{
					chartData.Add(turnoverType, new SeriesDefinition
					{
						Title = turnoverType.ColumnTitle,
						IndependentValueBinding = new Binding("Key"),
						DependentValueBinding = new Binding("Value"),
						ItemsSource = new List<KeyValuePair<string, decimal>>()
					});
				}
			}

			table.Columns.Add(new TableColumn { Width = new GridLength(90) });
			titleRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(I.T("Totaal"))));

			Elements.SetBottomLine(titleRow);
			table.RowGroups[0].Rows.Add(titleRow);
			table.CellSpacing = 0.0;

			return table;
		}

		/// <summary>
		/// Produces three leading cells to match a specification table, then one cell per visible
		/// column and a row total. Zero amounts leave the cell blank but still count in the total.
		/// </summary>
		protected TableRow CreateSpecificationRow(string key, Guid employeeId, string number, DateTime date, string concerning)
		{
			TableRow row = new TableRow();

			row.Cells.Add(new TableCell(ReportParagraphs.StandardBold(number)));
			row.Cells.Add(new TableCell(ReportParagraphs.Standard(NorlaniaToStringConverter.DateToString(date))));
			row.Cells.Add(new TableCell(ReportParagraphs.Standard(concerning)));

			decimal totalInvoice = 0;

			foreach (ReportTurnoverType turnoverType in this._visibleColumns)
			{
				decimal amount;
				// For a real employee only that employee's share is read. TryGetValue leaves
				// amount at 0 when the key is missing.
				if (employeeId != Guid.Empty)
				{
					Tuple<string, Guid, ReportTurnoverType> tuple = new Tuple<string, Guid, ReportTurnoverType>(key, employeeId, turnoverType);
					_amountsPerInvoiceAndType.TryGetValue(tuple, out amount);
				}
				else
				{
					// With Guid.Empty the row shows the whole invoice, summed over all employee
					// ids including office entries.
					amount = _amountsPerInvoiceAndType.Where(kvp => kvp.Key.Item1 == key && kvp.Key.Item3 == turnoverType).Sum(kvp => kvp.Value);
				}
				row.Cells.Add(amount == 0
					? new TableCell()
					: new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(amount))));

				totalInvoice += amount;
			}

			row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(totalInvoice))));

			return row;
		}

		/// <summary>
		/// Reads one employee's amount per column for the month. Missing entries become 0, which
		/// gives a blank cell but still adds a 0 point to the chart.
		/// </summary>
		protected TableRow CreateMonthRow(Guid employeeId, string month, Dictionary<ReportTurnoverType, SeriesDefinition> chartData = null)
		{
			TableRow row = new TableRow();

			row.Cells.Add(new TableCell(ReportParagraphs.StandardBold(GetLongFormattedMonth(month))));

			decimal totaalInvoice = 0;

			foreach (ReportTurnoverType turnoverType in this._visibleColumns)
			{
				Tuple<string, Guid, ReportTurnoverType> tuple = new Tuple<string, Guid, ReportTurnoverType>(month, employeeId, turnoverType);

				decimal amount;
				_amountsPerMonthAndType.TryGetValue(tuple, out amount);

				if (amount != 0)
					row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(amount))));
				else
					row.Cells.Add(new TableCell());

				// A point is added for every column and every month, zeros included, so each
				// series has exactly one point per month and the stacked columns line up.
				if (chartData != null)
				{
					var items = (List<KeyValuePair<string, decimal>>)chartData[turnoverType].ItemsSource;
					string monthValue = GetShortFormattedMonth(month);

					items.Add(new KeyValuePair<string, decimal>(monthValue, amount));
				}

				totaalInvoice += amount;
			}

			row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(totaalInvoice))));

			return row;
		}

		/// <summary>
		/// The combined variant sums the month's entries for a column across all employee ids,
		/// including Guid.Empty. For example, 100 for one employee and 50 for the office show as
		/// 150.
		/// </summary>
		protected TableRow CreateMonthRow(string month, Dictionary<ReportTurnoverType, SeriesDefinition> chartData = null)
		{
			TableRow row = new TableRow();

			row.Cells.Add(new TableCell(ReportParagraphs.StandardBold(GetLongFormattedMonth(month))));

			decimal totaalInvoice = 0;

			foreach (ReportTurnoverType turnoverType in this._visibleColumns)
			{
				decimal amount = _amountsPerMonthAndType
					.Where(pair => pair.Key.Item1 == month && pair.Key.Item3 == turnoverType)
					.Select(pair => pair.Value)
					.Sum();

				if (amount != 0)
				{
					row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(amount))));
				}
				else
				{
					row.Cells.Add(new TableCell());
				}

				if (chartData != null)
				{
					var items = (List<KeyValuePair<string, decimal>>)chartData[turnoverType].ItemsSource;
					string monthValue = GetShortFormattedMonth(month);
					items.Add(new KeyValuePair<string, decimal>(monthValue, amount));
				}

				totaalInvoice += amount;
			}

			row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(totaalInvoice))));
			return row;
		}

		/// <summary>
		/// Adds a header row that repeats the column titles above the totals, then a row of
		/// per-column and overall totals taken from the month dictionary.
		/// </summary>
		protected void CreateTotalRows(Table table, Guid employeeId, bool isTotalTable, bool isSpecification = false)
		{
			TableRow totalRow = new TableRow();

			if (isSpecification)
			{
				totalRow.Cells.Add(new TableCell());		
				totalRow.Cells.Add(new TableCell());
                totalRow.Cells.Add(new TableCell());
            }
			else
			{
				totalRow.Cells.Add(new TableCell());
			}

			foreach (ReportTurnoverType turnoverType in this._visibleColumns)
			{
				totalRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(turnoverType.ColumnTitle)));
			}

			totalRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Totaal")));

			Elements.SetTopLine(totalRow);
			table.RowGroups[0].Rows.Add(totalRow);

			TableRow row = new TableRow();

			row.Cells.Add(new TableCell(ReportParagraphs.StandardBold(I.T("Totaal"))));

            // Together with the "Totaal" label cell, these two blank cells fill the three leading
            // specification columns.
            if (isSpecification)
            {
				row.Cells.Add(new TableCell());
				row.Cells.Add(new TableCell());
            }

			Dictionary<ReportTurnoverType, decimal> totals = new Dictionary<ReportTurnoverType, decimal>();
			decimal total = 0;

			foreach (ReportTurnoverType turnoverType in this._visibleColumns)
				totals.Add(turnoverType, 0.0M);

			// The indexer cannot miss, because AddAmountToDictionary adds every recorded type to
			// _visibleColumns, and totals has a slot for each of them.
			foreach (KeyValuePair<Tuple<string, Guid, ReportTurnoverType>, decimal> keyValuePair in this._amountsPerMonthAndType)
			{
				if (keyValuePair.Key.Item2 == employeeId || isTotalTable)
				{
					totals[keyValuePair.Key.Item3] += keyValuePair.Value;
					total += keyValuePair.Value;
				}
			}

			foreach (ReportTurnoverType turnoverType in _visibleColumns)
			{
				decimal totalOfColumn;
				totals.TryGetValue(turnoverType, out totalOfColumn);
				row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(totalOfColumn))));
			}

			row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(total))));
			table.RowGroups[0].Rows.Add(row);
		}

		/// <summary>
		/// Returns the distinct employee ids, including Guid.Empty when office amounts exist. An
		/// empty dictionary yields no ids and therefore no sections.
		/// </summary>
		protected Set<Guid> GetEmployeeIds()
		{
			Set<Guid> employeeIds = new Set<Guid>();

			foreach (Tuple<string, Guid, ReportTurnoverType> key in _amountsPerMonthAndType.Keys)
				employeeIds.Add(key.Item2);

			return employeeIds;
		}

		protected List<string> GetMonths()
		{
			List<string> months = new List<string>();
			// Both ends are moved to the first of their month, so the days are ignored and the end
			// month is included. A start in November and an end in February of the next year give
			// four keys.
			DateTime start = new DateTime(StartDate.TypedAnswer.Year, StartDate.TypedAnswer.Month, 1);
			DateTime end = new DateTime(EndDate.TypedAnswer.Year, EndDate.TypedAnswer.Month, 1);

			for (DateTime current = start; current <= end; current = current.AddMonths(1))
				months.Add(current.ToString(_monthFormat));

			return months;
		}

		private string GetLongFormattedMonth(string month)
		{
			// Month keys come from GetMonths, so they always match _monthFormat. Other strings
			// would make ParseExact throw.
			DateTime date = DateTime.ParseExact(month, _monthFormat, CultureInfo.InvariantCulture);
			return string.Format("{0} {1}", date.Year, DateTools.GetMonthName(date.Month));
		}

		private string GetShortFormattedMonth(string month)
		{
			DateTime date = DateTime.ParseExact(month, _monthFormat, CultureInfo.InvariantCulture);
			// The year is printed as year % 100 without padding, so years ending in 00 to 09 show
			// a single digit after the apostrophe.
			return string.Format("{1} '{0}", date.Year % 100, DateTools.GetShortDutchMonthName(date.Month));
		}

		/// <summary>
		/// Checks the summed value per tuple, so an invoice whose entries for this employee cancel
		/// out, for example +100 and −100, counts as having no data.
		/// </summary>
		protected bool ContainsDataForLawyer(string key, Guid employeeId)
		{
			return _amountsPerInvoiceAndType
				.Where(pair => pair.Key.Item1 == key && pair.Key.Item2 == employeeId)
				.Count(pair => pair.Value != 0) > 0;
		}

		protected void AddAmountToMonthDictionary(string month, Guid employeeId, ReportTurnoverType turnoverType, decimal amountBilled)
		{
			AddAmountToDictionary(_amountsPerMonthAndType, month, employeeId, turnoverType, amountBilled);
		}

		protected void AddAmountToInvoiceDictionary(Guid invoiceOrPaymentId, Guid employeeId, ReportTurnoverType turnoverType, decimal amountBilled)
		{
			AddAmountToDictionary(_amountsPerInvoiceAndType, invoiceOrPaymentId.ToString(), employeeId, turnoverType, amountBilled);
		}

		/// <summary>
		/// Retainer amounts are dropped entirely when retainers are not requested, so they create
		/// neither a column nor an entry. Any other type becomes visible even for a zero amount,
		/// and repeated keys accumulate.
		/// </summary>
		protected void AddAmountToDictionary(Dictionary<Tuple<string, Guid, ReportTurnoverType>, decimal> dictionary, string str, Guid employeeId, ReportTurnoverType turnoverType, decimal amountBilled)
		{
			if (!AddRetainers.TypedAnswer && turnoverType == ReportTurnoverType.Retainer)
				return;

			this._visibleColumns.Add(turnoverType);
			var tuple = new Tuple<string, Guid, ReportTurnoverType>(str, employeeId, turnoverType);

			if (dictionary.ContainsKey(tuple))
				dictionary[tuple] += amountBilled;
			else
				dictionary.Add(tuple, amountBilled);
		}

        /// <summary>
        /// Called only when the specification is requested, after the main tables have been added
        /// to the document.
        /// </summary>
        protected abstract void FillSpecification();
    }
}
