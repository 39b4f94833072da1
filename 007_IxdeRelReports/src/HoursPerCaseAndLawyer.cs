/*
 * Builds a report of hours worked per case, split by the employee who logged them, for cases owned
 * by the selected case owners within a date range. ReadData first loads summed activity durations
 * per case and lawyer, then loads names and codes for every lawyer id seen as worker or owner.
 * ReadLawyers throws if it runs before ReadActivities. GenerateDocument then writes a title and
 * the period, and for each case owner a heading and a table: one row per case, a column per
 * involved lawyer plus a total column, a row repeating the lawyer labels, and a totals row.
 */
using Norlania.DataAccess;
using Norlania.DataAccess.DataCommands;
using Internationalization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using UriosCommon.BusinessLayer.Entities;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
	public class HoursPerCaseAndLawyer : ManagementReportAbstract
	{
		/// <summary>
		/// Fixed width of every lawyer column and of the total column.
		/// </summary>
		const double _pxDurationColumnWidth = 50d;
		/// <summary>
		/// Lower bound for the case column, so it keeps this width even when many lawyer columns
		/// leave less room.
		/// </summary>
		const double _pxMinimumWidthFirstColumn = 150d;
		List<DurationByCaseAndLawyer> _durationsByCaseAndLawyer;
		List<LawyerIdAndName> _lawyers;

		/// <summary>
		/// Defaults to the first day of the current year; activities on this date are included
		/// (greater than or equal).
		/// </summary>
		public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime>()
		{
			Question = "Vanaf",
			Answer = new DateTime(DateTime.Today.Year, 1, 1),
			QuestionType = QuestionTypeEnum.Date
		};
		/// <summary>
		/// Defaults to the last day of the current year and is inclusive (smaller than or equal).
		/// </summary>
		public ReportQuestion<DateTime> EndDate = new ReportQuestion<DateTime>()
		{
			Question = "Tot en met",
			Answer = new DateTime(DateTime.Today.Year, 12, 31),
			QuestionType = QuestionTypeEnum.Date
		};
		/// <summary>
		/// No default answer is set; ReadActivities takes the ids of the chosen employees to filter
		/// on each case's default lawyer.
		/// </summary>
		public ReportQuestion<List<Employee>> CaseOwners = new ReportQuestion<List<Employee>>()
		{
			Question = "Dossiereigenaar",
			QuestionType = QuestionTypeEnum.SelectEmployees
		};


		public HoursPerCaseAndLawyer()
		{
			_title = "Uren: Per dossier en medewerker";
			_description = "Toont een lijst van alle dossiers waarin in de opgegeven periode in gewerkt is. En toont per dossier wie hoeveel uur in dit dossier heeft gewerkt.";
			_questions = new List<ReportQuestion>()
			{
				StartDate,
				EndDate,
				CaseOwners
			};
		}

		/// <summary>
		/// Order matters: ReadLawyers builds its id list from the rows loaded by ReadActivities.
		/// </summary>
		protected override void ReadData()
		{
			ReadActivities();
			ReadLawyers();
		}
		private void ReadActivities()
		{
			_durationsByCaseAndLawyer = new List<DurationByCaseAndLawyer>();
			using(var command = DataCommandFactory.Instance.GetSelectDataCommand())
			{
				// The two tables are joined by the first where clause below, which matches each
				// activity to its case.
				command.TableName = "Activities,Cases";
				command.AddField("CasesGUID");
				command.AddField("CasesNumber");
				command.AddField("CasesName");
				command.AddField("CasesDefaultLawyerGUID");
				command.AddField("ActivitiesLawyerGUID");
				command.AddGroupByFields();
				// The summed value is read back under the column name SumOfActivitiesDuration.
				command.AddSum("ActivitiesDuration");
				command.Where.AddWhere("ActivitiesCaseGUID=CasesGUID");
				command.Where.AddWhere("ActivitiesDate", StartDate.TypedAnswer, DbFieldComparer.GreatherThenOrEqual);
				command.Where.AddWhere("ActivitiesDate", EndDate.TypedAnswer, DbFieldComparer.SmallerThenOrEqual);
				command.Where.AddWhere("ActivitiesIsDeleted", false);
				// Keeps only cases whose default lawyer is one of the selected case owners.
				command.Where.AddWhere("CasesDefaultLawyerGUID", CaseOwners.TypedAnswer.Select(employee => employee.Id));
				command.Execute();
				while(command.Read())
				{
					var lawyer = command.GetGuid("ActivitiesLawyerGUID");
					var caseOwner = command.GetGuid("CasesDefaultLawyerGUID");
					var durationByCaseAndLawyer = new DurationByCaseAndLawyer()
					{
						LawyerId = lawyer,
						CaseOwnerId = caseOwner,
						CaseId = command.GetGuid("CasesGUID"),
						CaseName = command.GetString("CasesName"),
						CaseNumber = command.GetString("CasesNumber"),
						Duration = command.GetInteger("SumOfActivitiesDuration")
					};
					_durationsByCaseAndLawyer.Add(durationByCaseAndLawyer);
				}
			}
		}

		private void ReadLawyers()
		{
			if(_durationsByCaseAndLawyer == null)
			{
				throw new NullReferenceException("_durationsByCaseAndLawyer is null. Run ReadActivities() first.");
			}
			// Collects both the workers and the case owners, because owners need names for
			// headings even when they logged no time. For example, workers A and B with owner B
			// give the ids A and B.
			var lawyerIds =
				_durationsByCaseAndLawyer
				.Select(activity => activity.LawyerId)
				.Distinct()
				.Union(
					_durationsByCaseAndLawyer
					.Select(activity => activity.CaseOwnerId)
					.Distinct()
				);
			_lawyers = new List<LawyerIdAndName>();
			using(var command = DataCommandFactory.Instance.GetSelectDataCommand())
			{
				command.TableName = "Lawyers";
				command.AddField("LawyersGUID");
				command.AddField("LawyersName");
				command.AddField("LawyersCode");
				command.Where.AddWhere("LawyersGUID", lawyerIds);
				command.Execute();
				while(command.Read())
				{
					var lawyer = new LawyerIdAndName()
					{
						Id = command.GetGuid("LawyersGUID"),
						Name = command.GetString("LawyersName"),
						Code = command.GetString("LawyersCode")
					};
					_lawyers.Add(lawyer);
				}
			}
		}

		protected override void GenerateDocument()
		{

			// More lawyers? Go landscape!
			if (_lawyers.Count > 9)
			{
				// The threshold counts all lawyers in the report, not just those in one owner's
				// table.
				BaseReport.SetA4Landscape(_document, 1d);
			}

			_document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
			_document.Blocks.Add(CreatePeriodParagraph(StartDate.TypedAnswer, EndDate.TypedAnswer));

			// Sorting before grouping keeps cases alphabetical inside each owner group. Owners
			// appear in the order of their alphabetically first case.
			foreach(var caseOwnerGroup in _durationsByCaseAndLawyer
				.OrderBy(data => data.CaseName)
				.GroupBy(data => data.CaseOwnerId)
			)
			{
				_document.Blocks.Add(
					ReportParagraphs.H2(
						"Dossiereigenaar: " + _lawyers.FirstOrDefault(lawyer => lawyer.Id == caseOwnerGroup.Key)?.Name
					)
				);

				// Only display lawyers that are involved to cases of selected owner.
				IEnumerable<LawyerIdAndName> lawyersInvolvedToCases = SortedLawyers
					.Where(
						lawyer => caseOwnerGroup.Select(c => c.LawyerId).Contains(lawyer.Id)
					);
				var table = CreateNewTable(lawyersInvolvedToCases);
				// Rows are grouped by the displayed case text.
				foreach(var caseGroup in caseOwnerGroup.GroupBy(data => data.CaseNameWithNumber))
				{
					var row = new TableRow();
					row.Cells.Add(new TableCell(ReportParagraphs.Standard(caseGroup.Key)));

					int totalDuration = 0;
					// Foreach lawyer column, find total duration and print it.
					foreach(var lawyer in lawyersInvolvedToCases)
					{
						// One row per lawyer per case is expected; a lawyer with no row for this
						// case shows 0.
						int lawyerTotalDuration = caseGroup
							.SingleOrDefault(data => data.LawyerId == lawyer.Id)?
							.Duration ?? 0;
						totalDuration += lawyerTotalDuration;
						row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(FormatDuration(lawyerTotalDuration, useCommaSeparator : true))));
					}

					row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(FormatDuration(totalDuration, useCommaSeparator : true))));
					table.RowGroups[0].Rows.Add(row);
				}

				// Repeats the column labels beneath the case rows, above the totals.
				var footerRow = CreateFooterRow(lawyersInvolvedToCases);
				table.RowGroups[0].Rows.Add(footerRow);

				var totalRow = CreateTotalRow(lawyersInvolvedToCases, caseOwnerGroup);
				table.RowGroups[0].Rows.Add(totalRow);
				_document.Blocks.Add(table);
			}
		}

		/// <summary>
		/// Sums each lawyer's durations over all of this owner's cases, then adds a grand total
		/// cell. For example, 30 and 45 for one lawyer give 75.
		/// </summary>
		private TableRow CreateTotalRow(IEnumerable<LawyerIdAndName> lawyersInvolvedToCases, IGrouping<Guid, DurationByCaseAndLawyer> caseOwnerGroup)
		{
			var totalRow = new TableRow();
			totalRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));

			int totalDuration = 0;
			// Foreach lawyer column, find total duration and print it.
			foreach(var lawyer in lawyersInvolvedToCases)
			{
				int lawyerTotalDuration = caseOwnerGroup
					.Where(data => data.LawyerId == lawyer.Id)
					.Sum(data => data.Duration);

				totalDuration += lawyerTotalDuration;
				totalRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(FormatDuration(lawyerTotalDuration, useCommaSeparator : true))));
			}

			totalRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(FormatDuration(totalDuration, useCommaSeparator : true))));
			return totalRow;
		}

		private TableRow CreateFooterRow(IEnumerable<LawyerIdAndName> lawyersInvolvedToCases)
		{
			var row = new TableRow();
			row.Cells.Add(new TableCell(ReportParagraphs.Standard(string.Empty)));
			foreach(var lawyer in lawyersInvolvedToCases)
			{
				row.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(lawyer.CodeOrName)));
			}
			row.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Totaal")));
			// Draws a line above the row to separate it from the case rows.
			Elements.SetTopLine(row);
			return row;
		}

		private Table CreateNewTable(IEnumerable<LawyerIdAndName> lawyers)
		{
			GridLength lawyerWidth = new GridLength(_pxDurationColumnWidth);
			// Substract 200 margin of the page. Substract known width of columns that their width don't depend on content.
			var caseColumnWidth = _document.PageWidth - 200d - ((_lawyers.Count + 1) * _pxDurationColumnWidth);
			if(caseColumnWidth < _pxMinimumWidthFirstColumn)
			{
				caseColumnWidth = _pxMinimumWidthFirstColumn;
			}
			GridLength caseWidth = new GridLength(caseColumnWidth);

			var table = new Table()
			{
				CellSpacing = 0
			};
			var headerRow = new TableRow();
			// This single row group is the one GenerateDocument appends case, footer and total
			// rows to.
			table.RowGroups.Add(new TableRowGroup());
			table.Columns.Add(new TableColumn() { Width = caseWidth });
			headerRow.Cells.Add(CreateHeaderCell("Dossier", false));
			foreach(var lawyer in lawyers)
			{
				table.Columns.Add(new TableColumn() { Width = lawyerWidth });
				headerRow.Cells.Add(CreateHeaderCell(lawyer.CodeOrName, true));
			}
			table.Columns.Add(new TableColumn() { Width = lawyerWidth });
			headerRow.Cells.Add(CreateHeaderCell("Totaal", true));
			table.RowGroups[0].Rows.Add(headerRow);
			table.CellSpacing = 0;
			return table;
		}

		/// <summary>
		/// Re-sorted on each access rather than cached.
		/// </summary>
		private IEnumerable<LawyerIdAndName> SortedLawyers => _lawyers.OrderBy(lawyer => lawyer.CodeOrName);

		private class DurationByCaseAndLawyer
		{
			public Guid LawyerId { get; set; }
			public Guid CaseOwnerId { get; set; }
			public Guid CaseId { get; set; }
			public string CaseName { get; set; }
			public string CaseNumber {get; set; }
			public int Duration { get; set; }

			/// <summary>
			/// For example, case name "Lease" with number "12" gives "Lease (12)". A null or empty
			/// number gives the name alone.
			/// </summary>
			public string CaseNameWithNumber =>
				string.IsNullOrEmpty(CaseNumber) ? CaseName : CaseName + " (" + CaseNumber + ")";
		}

		private class LawyerIdAndName
		{
			public Guid Id;
			public string Name;
			public string Code;

			/// <summary>
			/// A code that is null, empty or only whitespace falls back to the name.
			/// </summary>
			public string CodeOrName => !string.IsNullOrWhiteSpace(Code) ? Code : Name;
		}
	}
}
