/*
 * Builds a management report of hourly-rate time that is not yet billed, grouped per selected
 * employee. ReadData runs one joined query over open, non-deleted normal cases with one of two fee
 * policy types and over unbilled, uncanceled client allocations of activities. It prices each row
 * through the fee policy cache and sums the rows per employee, case and client into a shared
 * dictionary. GenerateDocument then writes one section per selected employee with a table and a
 * totals row, and ends with a legend. ReadData must run first, because the dictionary and the case
 * number column flag it sets are read by all table-building methods.
 */
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using UriosCommon;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
	public class BillableActivitiesPerEmployeeReport: ManagementReportAbstract
	{
		/// <summary>
		/// Totals keyed by employee, case and client. It is null until ReadData creates it, and
		/// every rendering method reads it.
		/// </summary>
		private Dictionary<(Guid EmployeeId, Guid CaseId, Guid ClientId), OpenActivitiesInformation> _openActivitiesDictionary;

		/// <summary>
		/// The selected employees filter the query on activity lawyer and also set which sections
		/// appear. An employee with no matching rows still gets a heading.
		/// </summary>
		public ReportQuestion<List<Employee>> Employees = new ReportQuestion<List<Employee>> { Question = "Medewerker", QuestionType = QuestionTypeEnum.SelectEmployees };

		/// <summary>
		/// Set at the end of ReadData. It decides whether the case number cell is added in the
		/// header, data and total rows, which must agree on their cell count.
		/// </summary>
		private bool _showColumnCaseNumber = true;
		/// <summary>
		/// Read once from configuration when the report is constructed, with Duration as the
		/// default. DurationFactor makes ReadData scale durations by the rate factor. Any other
		/// value leaves both legend descriptions empty.
		/// </summary>
		private TimeBillableUnit _billableUnit = (TimeBillableUnit)Configuration.Instance.GetSettingAsInteger("ActivityBillableTimeUnit", (int)TimeBillableUnit.Duration);

		public BillableActivitiesPerEmployeeReport()
		{
			_title = "Uren: Nog te declareren uren per tijdschrijver";
			_description = "Dit rapport toont op dit moment te declareren uren, inclusief " +
				"het te declareren honorarium. Bevat enkel uren voor betalende zaken op " +
				"basis van een uurtarief. Niet opgenomen in dit rapport zijn insolventiedossiers, " +
				"toevoegingen, vaste-prijs-dossiers en abonnementen. Dit rapport is exclusief " +
				"voorschotten, verschotten, eigen bijdrages, kantoorkosten en btw.";
			_questions = new List<ReportQuestion>
			{
				Employees
			};
		}

		/// <summary>
		/// Totals of duration and amount over all activity lines of one employee on one case for
		/// one client, with the earliest and latest activity dates.
		/// </summary>
		private class OpenActivitiesInformation
		{
			/// <summary>
			/// Same tuple shape as the dictionary key, so ReadData can insert a new record under
			/// its own properties.
			/// </summary>
			public (Guid EmployeeId, Guid CaseId, Guid ClientId) Key => (EmployeeId, CaseId, ClientId);

			public Guid CaseId { get; set; }
			public Guid ClientId { get; set; }
			public string CaseNumber { get; set; }
			public string CaseName { get; set; }
			public string ClientName { get; set; }

			public DateTime FirstActivity { get; set; }
			public DateTime LastActivity { get; set; }

			public int Duration { get; set; }
			public decimal Amount { get; set; }
			public Guid EmployeeId { get; set; }

			/// <summary>
			/// Merges one more activity line into the totals and widens the date range. It relies
			/// on FirstActivity and LastActivity already holding a real date, as ReadData sets them
			/// from the first row. Example: a record created with duration 60, then Add with an
			/// earlier date and duration 30, gives Duration 90 and moves FirstActivity back to that
			/// date.
			/// </summary>
			public void Add(DateTime date, int duration, decimal amount)
			{
				if (date < FirstActivity)
				{
					FirstActivity = date;
				}
				if (date > LastActivity)
				{
					LastActivity = date;
				}

				Duration += duration;
				Amount += amount;
			}
		}

		protected override void ReadData()
		{
			// Recreated on every call, so a second run does not add to earlier totals.
			_openActivitiesDictionary = new Dictionary<(Guid, Guid, Guid), OpenActivitiesInformation>();
			var feePolicyCache = FeePolicyCache.Instance;
			// Each result row is one activity as allocated to one client of its case.
			using (IDbSelectCommand command = DataCommandFactory.Instance.GetSelectDataCommand())
			{
				command.TableName = "Cases, Activities, FeePolicies, " +
					"ActivityForClient, CaseForClient, Clients";
				command.AddField("CasesGUID");
				command.AddField("ClientsGUID");
				command.AddField("CasesNumber");
				command.AddField("CasesName");
				command.AddField("CasesFixedfee");
				command.AddField("ClientsCompanyName");
				command.AddField("ClientsLastname");
				command.AddField("FeePoliciesGUID");
				command.AddField("FeePoliciesType");
				command.AddField("CaseForClientPercentage");
				command.AddField("ActivitiesLawyerGUID");
				command.AddField("ActivitiesDate");
				command.AddField("ActivitiesDuration");
				command.AddField("ActivitiesRateFactor");
				command.AddField("ActivityForClientPercentage");

				// These equalities join the listed tables. The allocation's client must be both a
				// client of the case and the Clients row whose name is read.
				command.Where.AddWhere("CasesGUID=ActivitiesCaseGUID");
				command.Where.AddWhere("CasesFeePolicyGUID=FeePoliciesGUID");
				command.Where.AddWhere("ActivityForClientActivityGUID=ActivitiesGUID");
				command.Where.AddWhere("ActivityForClientClientGUID=CaseForClientClientGUID");
				command.Where.AddWhere("ActivityForClientClientGUID=ClientsGUID");
				command.Where.AddWhere("ActivitiesCaseGUID=CaseForClientCaseGUID");

				// Filter on cases
				command.Where.AddWhere("CasesIsDeleted", false);
				command.Where.AddWhere("CasesPhase", CasePhase.Closed, DbFieldComparer.NotEqual);
				command.Where.AddWhere("CasesType", CaseType.Normal);
				// The case-level pro deo flag only has to differ from True. The client link must
				// be exactly False.
				command.Where.AddWhere("CasesIsProDeo", Trivalent.True, DbFieldComparer.NotEqual);
				command.Where.AddWhere("CaseForClientProDeo", Trivalent.False);
				// Clients with a zero share of the case are dropped here, and allocations with a
				// zero share are dropped further down.
				command.Where.AddWhere("CaseForClientPercentage", 0, DbFieldComparer.GreaterThan);
				command.Where.AddWhere("CaseForClientIsDeleted", false);
				List<FeePolicyType> feePolicyTypes = new List<FeePolicyType>() {
					FeePolicyType.OneHourFee,
					FeePolicyType.CompletePolicy
				};
				// Restricts the query to the two fee policy types in the list.
				command.Where.AddWhere("FeePoliciesType", feePolicyTypes);

				// Filter on employees
				command.Where.AddWhere("ActivitiesLawyerGUID", Employees.TypedAnswer.Select(employee => employee.Id));

				// Filter on activities
				command.Where.AddWhere("ActivitiesIsDeleted", false);
				command.Where.AddWhere("ActivitiesIsCanceled", false);
				command.Where.AddWhere("ActivityForClientIsDeleted", false);
				// Only allocations that are not yet billed remain, and this is what makes the
				// hours still to bill.
				command.Where.AddWhere("ActivityForClientIsBilled", false);
				command.Where.AddWhere("ActivityForClientPercentage", (decimal)0, DbFieldComparer.GreaterThan);

				command.Execute();

				while (command.Read())
				{
					// The company name wins, and the last name is used when the company name is
					// null or empty.
					string clientName = string.IsNullOrEmpty(command.GetString("ClientsCompanyName")) ? command.GetString("ClientsLastname") : command.GetString("ClientsCompanyName");
					Guid clientId = command.GetGuid("ClientsGUID");
					Guid caseId = command.GetGuid("CasesGUID");
					Guid feePolicyId = command.GetGuid("FeePoliciesGUID");
					Guid lawyerId = command.GetGuid("ActivitiesLawyerGUID");
					DateTime date = command.GetDateTime("ActivitiesDate");
					decimal rateFactor = command.GetDecimal("ActivitiesRateFactor");
					int duration = command.GetInteger("ActivitiesDuration");

					decimal activityPercentage = command.GetDecimal("ActivityForClientPercentage");
					// Prices the whole activity from its fee policy, lawyer, date, raw duration
					// and rate factor. This runs before the duration scaling below, so the scaling
					// never changes the amount.
					decimal totalActivityAmount = feePolicyCache.CalculateBillableAmount(feePolicyId, lawyerId, date, duration, rateFactor, true);
					// The client's share is the stored percentage multiplied in directly, with no
					// division.
					decimal amount = totalActivityAmount * activityPercentage;

					if (_billableUnit == TimeBillableUnit.DurationFactor)
					{
						// This only changes the displayed time. The cast truncates: factor 1.5 and
						// duration 45 give 67.5, stored as 67.
						duration = (int)(rateFactor * duration);
					}

					// Rows with the same employee, case and client add to one record. The case
					// number and name come from the first such row read.
					if (_openActivitiesDictionary.TryGetValue((lawyerId, caseId, clientId), out OpenActivitiesInformation openActivity))
					{
						openActivity.Add(date, duration, amount);
					}
					else
					{
						var newOpenActivites = new OpenActivitiesInformation
						{
							CaseId = caseId,
							CaseNumber = command.GetString("CasesNumber"),
							CaseName = command.GetString("CasesName"),
							ClientId = clientId,
							ClientName = clientName,
							FirstActivity = date,
							LastActivity = date,
							Duration = duration,
							Amount = amount,
							EmployeeId = lawyerId,
						};
						_openActivitiesDictionary.Add(newOpenActivites.Key, newOpenActivites);
					}
				}
			}
			// Checked across all employees, so if any case has a number, the column shows in every
			// employee's table.
			_showColumnCaseNumber = _openActivitiesDictionary.Values.Any(line => !string.IsNullOrWhiteSpace(line.CaseNumber));
		}

		protected override void GenerateDocument()
		{
			// Standard A4-formaat
			SetA4Landscape(_document, 1);

			_document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
			_document.Blocks.Add(ReportParagraphs.Standard(DateTools.ToLongDutchDate(DateTime.Today, false)));

			// One section per selected employee in full-name order, whether or not the query
			// returned rows for them.
			foreach (Employee lawyer in Employees.TypedAnswer.OrderBy(lawyer => lawyer.FullName))
			{
				_document.Blocks.Add(ReportParagraphs.H1("Tijdschrijver: " + lawyer.FullName));

				// Scans the whole dictionary for each employee.
				if (_openActivitiesDictionary.Any(record => record.Value.EmployeeId == lawyer.Id))
				{
					AddOpenActivitiesTable(lawyer.Id);
				}
				else
				{
					_document.Blocks.Add(ReportParagraphs.Standard("Geen dossiers gevonden."));
				}
			}

			AddLegenda();
		}

		/// <summary>
		/// When the case number column is hidden, the name width grows by 50. The client column
		/// reuses that width, so both become 300 instead of 250.
		/// </summary>
		private Table CreateNewTable()
		{
			int caseNumberColumnWidth = 100;
			int caseNumberColumnHalfWith = 50;
			int caseNameColumnWidth = 250;
			Table table = new Table { CellSpacing = 0 };
			TableRow headerRow = new TableRow();
			table.RowGroups.Add(new TableRowGroup());
			if (_showColumnCaseNumber)
			{
				table.Columns.Add(new TableColumn() { Width = new GridLength(caseNumberColumnWidth) });
				headerRow.Cells.Add(CreateHeaderCell("Dossiernr", false));
			}
			else
			{
				caseNameColumnWidth += caseNumberColumnHalfWith;
				caseNumberColumnWidth = 0;
			}
			table.Columns.Add(new TableColumn() { Width = new GridLength(caseNameColumnWidth) });
			headerRow.Cells.Add(CreateHeaderCell("Dossiernaam", false));

			table.Columns.Add(new TableColumn() { Width = new GridLength(caseNameColumnWidth) });
			headerRow.Cells.Add(CreateHeaderCell("Cliënt / Debiteur", false));

			table.Columns.Add(new TableColumn() { Width = new GridLength(100) });
			headerRow.Cells.Add(CreateHeaderCell("Eerste tijdr.", false));

			table.Columns.Add(new TableColumn() { Width = new GridLength(100) });
			headerRow.Cells.Add(CreateHeaderCell("Laatste tijdr.", false));

			table.Columns.Add(new TableColumn() { Width = new GridLength(75) });
			headerRow.Cells.Add(CreateHeaderCell("Tijdsduur", true));

			table.Columns.Add(new TableColumn() { Width = new GridLength(100) });
			headerRow.Cells.Add(CreateHeaderCell("Bedrag", true));

			table.RowGroups[0].Rows.Add(headerRow);
			table.CellSpacing = 0;
			return table;
		}

		/// <summary>
		/// Cells are added in the same order and with the same conditional case number cell as the
		/// header built by CreateNewTable.
		/// </summary>
		private TableRow CreateNewRow(OpenActivitiesInformation openActivitiesInformation)
		{
			TableRow tableRow = new TableRow();
			if (_showColumnCaseNumber)
			{
				tableRow.Cells.Add(new TableCell(ReportParagraphs.Standard(openActivitiesInformation.CaseNumber)));
			}
			tableRow.Cells.Add(new TableCell(ReportParagraphs.Standard(openActivitiesInformation.CaseName)));
			tableRow.Cells.Add(new TableCell(ReportParagraphs.Standard(openActivitiesInformation.ClientName)));
			tableRow.Cells.Add(new TableCell(ReportParagraphs.Standard(NorlaniaToStringConverter.DateToString(openActivitiesInformation.FirstActivity))));
			tableRow.Cells.Add(new TableCell(ReportParagraphs.Standard(NorlaniaToStringConverter.DateToString(openActivitiesInformation.LastActivity))));
			tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(openActivitiesInformation.Duration))));
			tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(openActivitiesInformation.Amount))));
			return tableRow;
		}

		/// <summary>
		/// "Totaal" takes the first cell, and blank cells follow so the two sums fall under the
		/// duration and amount columns. That gives 6 cells, or 7 with the case number column,
		/// matching the column count.
		/// </summary>
		private TableRow CreateTotalRow(IEnumerable<OpenActivitiesInformation> openActivities)
		{
			TableRow row = new TableRow();
			// openActivities is the deferred query from AddOpenActivitiesTable, so each Sum
			// re-runs the filter and sort over the dictionary.
			int totalDuration = openActivities.Sum(openActivity => openActivity.Duration);
			decimal totalAmount = openActivities.Sum(openActivity => openActivity.Amount);
			row.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));
			if (_showColumnCaseNumber)
			{
				row.Cells.Add(new TableCell());
			}
			row.Cells.Add(new TableCell());
			row.Cells.Add(new TableCell());
			row.Cells.Add(new TableCell());
			row.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(GlobalMethods.FormatDuration(totalDuration))));
			row.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(totalAmount))));
			row.SetTopLine();
			return row;
		}

		protected void AddOpenActivitiesTable(Guid employeeId)
		{
			string tableTitle = "Op basis van uurtarief";
			// Deferred query, sorted by case name. It is evaluated again by Any, by the foreach
			// and by both sums in the total row.
			IEnumerable<OpenActivitiesInformation> openActivities= _openActivitiesDictionary.Values.Where(record => record.EmployeeId == employeeId).OrderBy(record => record.CaseName);

			// A second guard after the one in GenerateDocument. No heading or table is written for
			// an employee without records.
			if (openActivities.Any())
			{
				_document.Blocks.Add(ReportParagraphs.H2(tableTitle));
				Table table = CreateNewTable();
				foreach (OpenActivitiesInformation record in openActivities)
				{
					TableRow tableRow = CreateNewRow(record);
					table.RowGroups[0].Rows.Add(tableRow);
				}
				table.RowGroups[0].Rows.Add(CreateTotalRow(openActivities));
				_document.Blocks.Add(table);
			}
		}

		/// <summary>
		/// Describes the client, date, duration and amount columns. The duration and amount texts
		/// follow the billable unit read at construction.
		/// </summary>
		private void AddLegenda()
		{
			_document.Blocks.Add(ReportParagraphs.H1("Legenda kolommen"));
			Table table = CreateLegendaTable(200);

			string usedValueForDurationDescription = string.Empty;
			string usedValueForAmountDescription = string.Empty;
			// Duration mode counts raw time, including lines with factor 0. DurationFactor mode
			// describes the scaled billable time computed in ReadData.
			if (_billableUnit == TimeBillableUnit.Duration)
			{
				usedValueForDurationDescription = "Totaal nog te declareren uren in dit dossier. " +
					"Uitgezonderd zijn geannuleerde uren. Wel meegenomen zijn uren met factor 0.";
				usedValueForAmountDescription = "Te declareren honorarium gebaseerd op tijdsduur, factor, en uurtarief " +
					"van het tariefbeleid.";
			}
			else if (_billableUnit == TimeBillableUnit.DurationFactor)
			{
				usedValueForDurationDescription = "Totaal nog te declareren uren in dit dossier. Onder declarabel wordt verstaan " +
					"de tijd die is ingevoerd in het veld 'Declarabele tijd' bij niet geannuleerde tijdregels.";
				usedValueForAmountDescription = "Te declareren honorarium gebaseerd op declarabele tijd en uurtarief " +
					"van het tariefbeleid.";
			}
			
			table.RowGroups[0].Rows.Add(CreateLegendaRow("Cliënt / Debiteur", "Naam van de partij aan wie gedeclareerd kan worden."));
			table.RowGroups[0].Rows.Add(CreateLegendaRow("Eerste tijdr.", "Datum van eerste nog te declareren tijdregel van het dossier."));
			table.RowGroups[0].Rows.Add(CreateLegendaRow("Laatste tijdr.", "Datum van laatste nog te declareren tijdregel van het dossier."));
			table.RowGroups[0].Rows.Add(CreateLegendaRow("Tijdsduur", usedValueForDurationDescription));
			table.RowGroups[0].Rows.Add(CreateLegendaRow("Bedrag", usedValueForAmountDescription));
			_document.Blocks.Add(table);
		}
	}
}
