/*
 * Builds a landscape WPF flow document for employees who have data blocks. For each hour type it
 * shows duration and value for the requested month, for the year up to that month and for the
 * whole previous year, followed by a pair of total columns. ReadData must run first: it loads
 * employees keyed by id, sets _period from 1 January of the previous year to the end of the
 * requested month, reads the blocks and drops employees who have none. GenerateDocument then
 * builds one wide table in which every row has the same layout: a caption cell, two cells per
 * employee and two total cells. When the table has more than eight data columns, it is split over
 * pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Norlania.Library.DataTypes;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
	public class TalretroSalesReport : SalaryValuationReport
	{
		/// <summary>
		/// Employees keyed by id. After ReadData only those with at least one block as worker
		/// remain, and their enumeration order sets the column order of every row.
		/// </summary>
		private Dictionary<Guid, Employee> _employees;
		/// <summary>
		/// Data columns per page section, not counting the caption column that each section
		/// repeats. Employee pairs start at odd indices, so an even count keeps each duration and
		/// value pair on one page.
		/// </summary>
		private const int _countColumns = 8;

		public override bool VisibleForThisCustomer(string licensedName)
		{
			// Shown when the license name contains "Talretro" or when any report given on the
			// command line contains it.
			return licensedName.Contains("Talretro") || GlobalVariables.Instance.CommandLineArguments.Reports.Any(report => report.Contains("Talretro"));
		}

		/// <summary>
		/// Defaults to the last day of the previous month; only its year and month are used.
		/// </summary>
		public ReportQuestion<DateTime> Month = new ReportQuestion<DateTime>
		{
			Answer = DateTools.GetLastDayOfPreviousMonth(),
			Question = "Maand",
			QuestionType = QuestionTypeEnum.Date
		};

		public ReportQuestion<List<Employee>> CaseOwners = new ReportQuestion<List<Employee>>
		{
			Question = "Dossiereigenaar",
			QuestionType = QuestionTypeEnum.SelectEmployees
		};

		private List<Guid> _caseOwnerIds = new List<Guid>();

		public TalretroSalesReport()
		{
			_title = "Talretro: Maand-Jaar rapportage per tijdschrijver";
			_description = 
				"Dit rapport is op basis van de datum van de tijdregels. " +
				"Het verbindt aan elke tijdregel (ongeacht of deze gedeclareerd is of niet) een waarde. " +
				"Vul bij Maand een willekeurige dag van de maand in. " +
				"De gekozen maand bepaald te getoonde periode. Deze omvat het voorgaande jaar, het huidige jaar tot en met de opgegeven maand, en de opgegeven maand.";
			_questions = new List<ReportQuestion>
			{
				Month,
				FixedFeeRate,
				ProDeoRate,
				CaseOwners
			};
		}

		protected override void ReadData()
		{
			var employeeList = new EmployeeList();
			employeeList.ReadAll();
			// ToDictionary throws if two employees share an id.
			_employees = employeeList.ToDictionary(employee => employee.Id);

			_caseOwnerIds = CaseOwners.TypedAnswer.Select(caseOwner => caseOwner.Id).ToList();

			var lastDayOfRequestedMonth = DateTools.GetLastDayOfMonth(Month.TypedAnswer);
			// A day in March of year Y gives a period from 1 January of Y-1 to 31 March of Y.
			var firstDayOfPreviousYear = new DateTime(lastDayOfRequestedMonth.Year - 1, 1, 1);
			_period = new Period(firstDayOfPreviousYear, lastDayOfRequestedMonth);

			ReadAllDataBlocks();
			// Must follow ReadAllDataBlocks, because EmployeesWithData reads AllDataBlocks.
			RemoveEmployeesWithOutData();
		}

		/// <summary>
		/// May hold worker ids that are not in _employees; Except in RemoveEmployeesWithOutData
		/// ignores them.
		/// </summary>
		private IEnumerable<Guid> EmployeesWithData => AllDataBlocks
			.Select(block => block.WorkerEmployeeId)
			.Distinct();

		private void RemoveEmployeesWithOutData()
		{
			// ToArray takes a snapshot first, because removing from the dictionary while its Keys
			// are being enumerated would throw.
			var employeesWithoutData = _employees.Keys.Except(EmployeesWithData).ToArray();
			foreach (var employeeId in employeesWithoutData)
			{
				_employees.Remove(employeeId);
			}
		}

		private void AddIntroduction()
		{
			_document.Blocks.Add(ReportParagraphs.Standard("Bevat alle uren, omzet en te verwachte omzet in dossiers van:"));
			foreach (var caseOwner in CaseOwners.TypedAnswer)
			{
				_document.Blocks.Add(ReportParagraphs.Standard("  •  " + caseOwner.FullName));
			}

			var notSelectedEmployees = "⚠ Bevat dus geen uren of omzet uit dossiers van ";
			// GetNotSelectedEmployees reads the full employee list again, so this names every
			// employee not chosen, including those dropped for having no data.
			notSelectedEmployees += StringTools.CreateEnumerationText(GetNotSelectedEmployees().Select(employee => employee.FullName), "en");
			notSelectedEmployees += ".";
			_document.Blocks.Add(ReportParagraphs.Standard(notSelectedEmployees));
		}

		private IEnumerable<Employee> GetNotSelectedEmployees()
		{
			var employeeList = new EmployeeList();
			employeeList.ReadAll();
			var selectedEmployeeIds = CaseOwners.TypedAnswer.Select(employee => employee.Id);
			var allEmployeeIds = employeeList.Select(employee => employee.Id);
			var notSelectedEmployeeIds = allEmployeeIds.Except(selectedEmployeeIds);

			// The deferred Except is re-evaluated for each employee tested; the result keeps the
			// list order.
			return employeeList.Where(employee => notSelectedEmployeeIds.Contains(employee.Id));
		}

		protected override void GenerateDocument()
		{
			SetA4Landscape(_document);

			_document.Blocks.Add(ReportParagraphs.DocumentTitle($"Maand-Jaar rapport voor {DateTools.GetMonthName(Month.TypedAnswer.Month)} {Month.TypedAnswer.Year}"));

			AddIntroduction();

			var table = CreateNewTable();

			var caption = CreateCaptionRow($"{StringTools.CapitalizeFirstLetter(DateTools.GetMonthName(_period.EndDate.Month, Language.Dutch))} {_period.EndDate.Year}");
			table.RowGroups[0].Rows.Add(caption);
			// _period.EndDate falls in the same month as the answer, so this caption and the
			// predicate describe the same month.
			CreateSubTableForPeriod(table, block => block.Year == Month.TypedAnswer.Year && block.Month == Month.TypedAnswer.Month);

			var captionYear = CreateCaptionRow($"Jaar {_period.EndDate.Year} (jan-{DateTools.GetShortDutchMonthName(_period.EndDate)})");
			table.RowGroups[0].Rows.Add(captionYear);
			// The predicate checks only the year; the caption's limit of January up to the
			// requested month relies on the blocks read for _period.
			CreateSubTableForPeriod(table, block => block.Year == Month.TypedAnswer.Year);

			var captionPreviousYear = CreateCaptionRow($"Jaar {_period.StartDate.Year}");
			table.RowGroups[0].Rows.Add(captionPreviousYear);
			// The previous year is taken from _period.StartDate, which ReadData sets to January of
			// that year.
			CreateSubTableForPeriod(table, block => block.Year == _period.StartDate.Year);

			AddTableToDocument(table);
		}

		private void AddTableToDocument(Table table)
		{
			// For example, four employees give 1 + 8 + 2 = 11 columns, and (11 - 1) / 8 rounds up
			// to 2 sections. Three employees give 9 columns, exactly 1 section, and the table is
			// added unchanged.
			var countSection = (int)Math.Ceiling((decimal)(table.Columns.Count() - 1) / _countColumns);
			if (countSection == 1)
			{
				_document.Blocks.Add(table);
				return;
			}

			for (var sectionIndex = 0; sectionIndex < countSection; sectionIndex++)
			{
				// Every section after the first starts on a new page.
				var section = new Section
				{
					BreakPageBefore = sectionIndex > 0
				};
				var tableSection = AddTableWithDefinedCountColumns(table, sectionIndex);
				section.Blocks.Add(tableSection);
				_document.Blocks.Add(section);
			}
		}

		private Table AddTableWithDefinedCountColumns(Table source, int numTable)
		{
			var result = new Table();
			result.RowGroups.Add(new TableRowGroup());
			// Caps the last section at the final column. With 11 columns and numTable 1 this is
			// min(16, 10) = 10, so the section gets columns 9 and 10 plus column 0.
			var maxColumnIndex = Math.Min((numTable + 1) * _countColumns, source.Columns.Count() - 1);

			for (var i = 0; i < source.Columns.Count(); i++)
			{
				// && binds tighter than ||, so column 0 is kept in every section, plus the columns
				// in this section's range.
				if (i == 0 || i > numTable * _countColumns && i <= maxColumnIndex)
				{
					result.Columns.Add(new TableColumn
					{
						Width = new GridLength(source.Columns[i].Width.Value)
					});
				}
			}

			foreach (var sourceRow in source.RowGroups[0].Rows)
			{
				var resultRow = new TableRow();
				// Cell index stands for column index. This holds only because every row, including
				// caption rows, carries exactly one cell per column.
				for (var i = 0; i < sourceRow.Cells.Count; i++)
				{
					 if (i == 0 || i > numTable * _countColumns && i <= maxColumnIndex)
					{
						TableCell resultCell;
						if (sourceRow.Cells[i].Blocks.Count() > 0)
						{
							// The first block is cast to Paragraph and its inline run texts are
							// joined into plain text, so any other inline formatting is lost in
							// the copy.
							var sourceParagraph = (Paragraph)sourceRow.Cells[i].Blocks.FirstBlock;
							var resultParagraph = ReportParagraphs.StandardBold(string.Join(string.Empty, sourceParagraph.Inlines.Select(line => line.ContentStart.GetTextInRun(LogicalDirection.Forward))));
							resultParagraph.TextAlignment = sourceParagraph.TextAlignment;
							// Overrides the bold weight from StandardBold, so only rows that were
							// bold in the source, such as totals, stay bold.
							resultParagraph.FontWeight = sourceParagraph.FontWeight;
							// Gray text for zero values is applied only to these split copies; a
							// single-section table keeps its original colours.
							SetFontColorForZeroOutputCells(resultParagraph);
							resultCell = new TableCell(resultParagraph);
						}
						else
						{
							resultCell = new TableCell();
						}

						resultCell.BorderBrush = sourceRow.Cells[i].BorderBrush;
						resultCell.BorderThickness = sourceRow.Cells[i].BorderThickness;
						resultRow.Cells.Add(resultCell);
					}
				}

				result.RowGroups[0].Rows.Add(resultRow);
			}

			return result;
		}

		/// <summary>
		/// Grays a paragraph whose single inline is all zeros once non-alphanumeric characters are
		/// stripped. For example, "0:00" becomes "000" and turns gray, "1:30" stays as it is, and
		/// empty text such as a blank value cell is left alone.
		/// </summary>
		private void SetFontColorForZeroOutputCells(Paragraph paragraph)
		{
			if (paragraph.Inlines.Count() != 1)
			{
				return;
			}

			var textOutput = paragraph.Inlines.First().ContentStart.GetTextInRun(LogicalDirection.Forward);
			textOutput = StringTools.StripAllNonAlphanumericChars(textOutput);
			if (textOutput != string.Empty)
			{
				if (textOutput.All(c => c == '0'))
				{
					paragraph.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
				}
			}
		}

		private Table CreateNewTable()
		{
			var table = new Table
			{
				CellSpacing = 0
			};

			// The header puts each employee's name above the duration column and leaves the value
			// column blank; the sub-header then labels both columns.
			var headerRow = new TableRow();
			table.RowGroups.Add(new TableRowGroup());

			table.Columns.Add(new TableColumn { Width = new GridLength(200) });
			headerRow.Cells.Add(CreateHeaderCell(""));
			foreach (var employee in _employees.Values)
			{
				table.Columns.Add(new TableColumn { Width = new GridLength(75) });
				headerRow.Cells.Add(CreateHeaderCell(employee.FullName));
				table.Columns.Add(new TableColumn { Width = new GridLength(100) });
				headerRow.Cells.Add(CreateHeaderCell(""));
			}
			table.Columns.Add(new TableColumn { Width = new GridLength(75) });
			headerRow.Cells.Add(CreateHeaderCell("Totaal"));
			table.Columns.Add(new TableColumn { Width = new GridLength(100) });
			headerRow.Cells.Add(CreateHeaderCell(""));
			table.RowGroups[0].Rows.Add(headerRow);

			var subHeaderRow = new TableRow();
			subHeaderRow.Cells.Add(CreateHeaderCell(""));
			foreach (var employee in _employees.Values)
			{
				subHeaderRow.Cells.Add(CreateHeaderCell("Tijdsduur"));
				subHeaderRow.Cells.Add(CreateHeaderCell("Waarde"));
			}
			subHeaderRow.Cells.Add(CreateHeaderCell("Tijdsduur"));
			subHeaderRow.Cells.Add(CreateHeaderCell("Waarde"));
			table.RowGroups[0].Rows.Add(subHeaderRow);

			table.CellSpacing = 0;

			return table;
		}

		/// <summary>
		/// The caption cell plus two blank cells per employee and two for the total match the
		/// column count, which the index-based split in AddTableWithDefinedCountColumns depends on.
		/// </summary>
		private TableRow CreateCaptionRow(string caption)
		{
			var row = new TableRow();
			
			// Add single initial cell containing the caption
			row.Cells.Add(new TableCell(ReportParagraphs.StandardBold(caption)));
			
			// Add two blank cells for each employee
			foreach (var employee in _employees.Values)
			{
				row.Cells.Add(new TableCell());
				row.Cells.Add(new TableCell());
			}

			// Add blank cells for the total columns
			row.Cells.Add(new TableCell());
			row.Cells.Add(new TableCell());

			return row;
		}

		/// <summary>
		/// Appends eight hour-type rows and a bold total row with a bottom line, all limited to the
		/// blocks that the predicate accepts.
		/// </summary>
		private void CreateSubTableForPeriod(Table table, Func<DataBlock, bool> predicate)
		{
			var rows = table.RowGroups[0].Rows;

			rows.Add(CreateTableRow("betalend gedeclareerd", DataBlock.HourType.PerHourBilled, predicate));
			rows.Add(CreateTableRow("betalend nog te declareren", DataBlock.HourType.PerHourBillable, predicate));
			rows.Add(CreateTableRow("insolventies vold. boedelactief", DataBlock.HourType.InsolvencyBillable, predicate));
			rows.Add(CreateTableRow("insolventies onvold. boedelactief", DataBlock.HourType.InsolvencyNotBillable, predicate));
			rows.Add(CreateTableRow("vaste prijs of abonnement", DataBlock.HourType.FixedFeeHours, predicate));
			rows.Add(CreateTableRow("toevoegingen", DataBlock.HourType.ProDeo, predicate));
			rows.Add(CreateTableRow("geannuleerde uren", DataBlock.HourType.CancelledHours, predicate));
			rows.Add(CreateTableRow("interne uren", DataBlock.HourType.InternalCases, predicate));


			// Total is a separate hour type passed to the base summing, not a sum of the rows
			// above.
			var total = CreateTableRow("totaal", DataBlock.HourType.Total, predicate);
			total.SetBottomLine();
			total.SetRowFontBold();

			rows.Add(total);
		}

		private TableRow CreateTableRow(string caption, DataBlock.HourType blockType, Func<DataBlock, bool> predicate)
		{
			var row = new TableRow();

			row.Cells.Add(new TableCell(ReportParagraphs.Standard(caption)));
			var sumOfEmployees = new DurationAndValue();

			foreach (var employee in _employees.Values)
			{
				var employeeSum = GetDurationAndValue(employee.Id, blockType, predicate);
				AddDurationAndValueCells(row, employeeSum);
				// Accumulates the per-employee sums for the total columns, so the last pair in the
				// row equals the sum of the employee pairs shown.
				sumOfEmployees.Add(employeeSum);
			}

			AddDurationAndValueCells(row, sumOfEmployees);

			return row;
		}

		private void AddDurationAndValueCells(TableRow row, DurationAndValue durationAndValue)
		{
			row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(durationAndValue.DurationInMinutes.FormatDuration())));
			// A zero value prints as an empty cell, while the duration is always formatted, even
			// when it is zero.
			row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(durationAndValue.ValueInEuros == decimal.Zero ? string.Empty : durationAndValue.ValueInEuros.MoneyToPrintableStringWithCurrencySymbol())));
		}

		private DurationAndValue GetDurationAndValue(Guid activityEmployeeId, DataBlock.HourType blockType, Func<DataBlock, bool> predicate)
		{
			// Scans all blocks on every call, so the work grows with employees times hour types
			// times the three sections.
			var blocks = AllDataBlocks.Where(predicate).Where(block => block.WorkerEmployeeId == activityEmployeeId);
			return GetDurationAndValueSumFromBlocks(blocks, blockType);
		}
	}
}
