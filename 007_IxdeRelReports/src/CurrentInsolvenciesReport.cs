/*
 * Builds a work-in-progress report of active bankruptcy cases for the chosen curators as of a
 * report date. For each case it shows how many hours were already requested and how much salary,
 * disbursements and VAT can still be requested. ReadData must run before GenerateDocument: it
 * loads the cases with correlated sums, then the latest request dates, then the activity hours
 * split against those dates, and finally the unbilled disbursements, leaving the results in _cases
 * and _listOfDisbursements. GenerateDocument turns each case into a section and folds its figures
 * into a TotalSummaryData, whose totals are placed near the top of the document. Experience
 * factors are cached in a static dictionary shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
	public class CurrentInsolvenciesReport : ManagementReportAbstract
	{
		/// <summary>
		/// The selected employees filter each case's default lawyer, so only cases led by these
		/// curators appear.
		/// </summary>
		public ReportQuestion<List<Employee>> Employees = new ReportQuestion<List<Employee>>
		                                                  {
				                                                  Question = "Curator",
				                                                  QuestionType = QuestionTypeEnum.SelectEmployees
		                                                  };

		/// <summary>
		/// Every cut-off in the queries and loops comes from this date, which defaults to today.
		/// </summary>
		public ReportQuestion<DateTime> ReportDate = new ReportQuestion<DateTime>
		                                             {
				                                             Question = "Datum",
				                                             QuestionType = QuestionTypeEnum.Date,
				                                             Answer = DateTime.Today
		                                             };

		/// <summary>
		/// Filled by ReadData and read by GenerateDocument; null until ReadData has run.
		/// </summary>
		private List<InsolvencyCaseData> _cases;
		/// <summary>
		/// Maps an employee id to the experience factor calculated on the day of its first lookup.
		/// Being static, entries outlive a single report run and are never removed here, so a
		/// factor stored on one day is reused on later runs.
		/// </summary>
		private static readonly Dictionary<Guid, decimal> _experienceFactorCache = new Dictionary<Guid, decimal>();
		/// <summary>
		/// Unbilled disbursements for all loaded cases; each case section picks out its own by
		/// CaseId.
		/// </summary>
		private DisbursementList _listOfDisbursements;
		/// <summary>
		/// Held as a fraction, since CreateCaseSection multiplies amounts by it directly.
		/// </summary>
		private decimal _vatPercentage;

		public CurrentInsolvenciesReport()
		{
			_title = "Faillissementen: Onderhanden werk";
			_description = "Dit rapport toont alle lopende insolventiezaken met samengevat hoeveel uur en salaris er al is verzocht en hoeveel uur en salaris er nog te verzoeken is.";

			NeedsModuleManagementReports = false;

			_questions = new List<ReportQuestion>
			             {
					             ReportDate,
					             Employees
			             };

			// Set from today's rate here; ReadData replaces it with the rate for the chosen report
			// date.
			_vatPercentage = Vat.GetDefaultRate(DateTime.Today);
		}

		protected override void ReadData()
		{
			// Uses the rate for the chosen report date, replacing the value set in the
			// constructor.
			_vatPercentage = Vat.GetDefaultRate(ReportDate.TypedAnswer);

			Dictionary<Guid, InsolvencyCaseData> result = new Dictionary<Guid, InsolvencyCaseData>();

			// Deleted employee records are read as well, so activities by former staff still find
			// their Employee in ReadActivities and are not skipped.
			EmployeeList allEmployees = new EmployeeList();
			allEmployees.ReadAllIncludingDeletedRecords();

			using (var statement = DataCommandFactory.Instance.GetSelectDataCommand())
			{
				statement.AddField("CasesGUID");
				statement.AddField("CasesName");
				statement.AddField("CasesNumber");
				statement.AddField("CasesDefaultLawyerGUID");
				statement.AddField("CasesInsolvencyNumber");
				statement.AddField("CasesVerdictDate");
				statement.AddField("CasesBeschikbaarBoedelactief");
				statement.AddField("CasesBoedelActief");

				// Correlated subquery on CasesGUID. It takes the latest RecofaReportsEndDate,
				// sorting descending with Top 1. Records whose end date is on or after the report
				// date are excluded.
				using (var dateSelect = DataCommandFactory.Instance.GetSelectDataCommand())
				{
					dateSelect.TableName = "RecofaReports";
					dateSelect.Top = 1;
					dateSelect.AddField("RecofaReportsEndDate");
					dateSelect.Where.AddWhere("RecofaReportsCaseGUID=CasesGUID");
					dateSelect.Where.AddWhere("RecofaReportsIsDeleted", false);
					dateSelect.Where.AddWhere("RecofaReportsEndDate", ReportDate.TypedAnswer, DbFieldComparer.Smaller);
					dateSelect.AddOrderByField("RecofaReportsEndDate", false);

					// The subquery's SQL text is embedded as a column aliased DateLastReport and
					// is evaluated per case row.
					statement.AddFieldAs(dateSelect.CommandText, "DateLastReport");
				}

				// Sums of paid invoices and of retainer requests are correlated per case. Only
				// records dated before the report date are summed.
				using (var calcSelect = DataCommandFactory.Instance.GetSelectDataCommand())
				{
					calcSelect.TableName = "Invoices";
					calcSelect.AddSum("InvoicesTotal");
					calcSelect.Where.AddWhere("InvoicesCaseGUID=CasesGUID");
					calcSelect.Where.AddWhere("InvoicesIsDeleted", false);
					calcSelect.Where.AddWhere("InvoicesIsConcept", false);
					calcSelect.Where.AddWhere("InvoicesDate", ReportDate.TypedAnswer, DbFieldComparer.Smaller);

					statement.AddFieldAs(calcSelect.CommandText, "SumOfInvoicesTotal");
				}

				using (var calcSelect = DataCommandFactory.Instance.GetSelectDataCommand())
				{
					calcSelect.TableName = "RecofaRetainerRequests";
					calcSelect.AddSum("RecofaRetainerRequestsTotalAmount");
					calcSelect.Where.AddWhere("RecofaRetainerRequestsCaseGUID=CasesGUID");
					calcSelect.Where.AddWhere("RecofaRetainerRequestsIsDeleted", false);
					calcSelect.Where.AddWhere("RecofaRetainerRequestsDate", ReportDate.TypedAnswer, DbFieldComparer.Smaller);

					statement.AddFieldAs(calcSelect.CommandText, "SumOfRequestsTotalAmount");
				}

				statement.TableName = "Cases";
				// Only non-deleted active cases of the bankruptcy type are selected, and of those
				// only the ones whose default lawyer is among the selected curators.
				statement.Where.AddWhere("CasesPhase", CasePhase.Active);
				statement.Where.AddWhere("CasesType", CaseType.Faillissement);
				statement.Where.AddWhere("CasesIsDeleted", false);
				statement.Where.AddWhere("CasesDefaultLawyerGUID", Employees.TypedAnswer.Select(employee => employee.Id));

				statement.AddOrderByField("CasesName");

				statement.Execute();

				while (statement.Read())
				{
					var caseId = statement.GetGuid("CasesGUID");

					// Dictionary.Add throws on a repeated key, so this relies on each case
					// appearing once in the result.
					result.Add(caseId, new InsolvencyCaseData
					                   {
							                   CaseId = caseId,
							                   CaseName = statement.GetString("CasesName"),
							                   CaseNumber = statement.GetString("CasesNumber"),
							                   CuratorId = statement.GetGuid("CasesDefaultLawyerGUID"),
							                   InsolvencyNumber = statement.GetString("CasesInsolvencyNumber"),
							                   DateLastReport = statement.GetDateTime("DateLastReport"),
							                   VerdictDate = statement.GetDateTime("CasesVerdictDate"),
							                   BeschikbaarBoedelactief = statement.GetDecimal("CasesBeschikbaarBoedelactief"),
							                   GerealiseerdBoedelactief = statement.GetDecimal("CasesBoedelActief"),
							                   InvoicesTotalAmount = statement.GetDecimal("SumOfInvoicesTotal"),
							                   TotalRequestedAmount = statement.GetDecimal("SumOfRequestsTotalAmount")
					                   });
				}
			}

			// Must run before ReadActivities, which splits hours using the
			// DateLastRequestedActivity set here.
			ReadLastRequest(result);

			ReadActivities(result, allEmployees);

			_cases = new List<InsolvencyCaseData>(result.Values);

			// Only disbursements of the cases just loaded are read.
			FillListOfDisbursements(result.Keys);
		}

		/// <summary>
		/// Adds each case's activity hours per employee, marking hours as requested when they are
		/// dated on or before the end of the case's latest requested period.
		/// </summary>
		private void ReadActivities(Dictionary<Guid, InsolvencyCaseData> result, EmployeeList employees)
		{
			using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
			{
				select.TableName = "Activities";
				select.AddField("ActivitiesCaseGUID");
				select.AddField("ActivitiesLawyerGUID");
				select.AddField("ActivitiesDate");
				// The fields added so far form the grouping, so each row carries the summed
				// duration of one lawyer on one case and day, read back under
				// SumOfActivitiesDuration.
				select.AddGroupByFields();
				select.AddSum("ActivitiesDuration");
				select.Where.AddWhere("ActivitiesIsDeleted", false);
				select.Where.AddWhere("ActivitiesIsCanceled", false);
				// Restricting to result.Keys means the lookup result[caseId] below finds every
				// row's case.
				select.Where.AddWhere("ActivitiesCaseGUID", result.Keys);
				// This filter compares with Unequal; the check in the loop below is what drops
				// dates after the report date.
				select.Where.AddWhere("ActivitiesDate", ReportDate.TypedAnswer, DbFieldComparer.Unequal);

				select.Execute();

				while (select.Read())
				{
					var caseId = select.GetGuid("ActivitiesCaseGUID");
					var employeeId = select.GetGuid("ActivitiesLawyerGUID");
					var date = select.GetDateTime("ActivitiesDate");
					var minutes = select.GetInteger("SumOfActivitiesDuration");

					InsolvencyCaseData caseData = result[caseId];

					var employee = employees.FirstOrDefault(empl => empl.Id == employeeId);

					// Activities of unknown employees are skipped, as are any dated on or after
					// the report date; comparing with .Date also catches an activity on the report
					// date that carries a time part.
					if (employee == null || date >= ReportDate.TypedAnswer.Date)
					{
						continue;
					}

					// Durations are in minutes; 90 minutes gives 1.5 hours.
					decimal hours = Decimal.Divide(minutes, 60);

					// A case without any request keeps DateLastRequestedActivity at
					// DateTime.MinValue, so all its hours count as not yet requested.
					bool requested = date <= caseData.DateLastRequestedActivity;

					caseData.AddEmployeeData(employee, hours, requested);
				}
			}
		}

		/// <summary>
		/// Retainer requests and salary requests both count as requests; each call only raises the
		/// dates, so the result is the latest across both tables.
		/// </summary>
		private void ReadLastRequest(Dictionary<Guid, InsolvencyCaseData> cases)
		{
			ReadLastRequest(cases, "RecofaRetainerRequests");
			ReadLastRequest(cases, "RecofaSalaryRequests");
		}

		/// <summary>
		/// For cases in the dictionary with a request dated before the report date, raises
		/// DateLastRequest to the latest request date and DateLastRequestedActivity to the latest
		/// period end date. Column names are built from the table name, so the table needs Date,
		/// EndDate, CaseGUID and IsDeleted columns prefixed with that name.
		/// </summary>
		private void ReadLastRequest(Dictionary<Guid, InsolvencyCaseData> cases, String tableName)
		{
			using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
			{
				select.TableName = tableName;
				select.AddField(tableName + "EndDate");
				select.AddField(tableName + "Date");
				select.AddField(tableName + "CaseGUID");
				select.Where.AddWhere(tableName + "IsDeleted", false);
				select.Where.AddWhere(tableName + "Date", ReportDate.TypedAnswer, DbFieldComparer.Unequal);

				select.Execute();

				while (select.Read())
				{
					DateTime endDate = select.GetDateTime(tableName + "EndDate");
					DateTime invoiceDate = select.GetDateTime(tableName + "Date");
					Guid caseId = select.GetGuid(tableName + "CaseGUID");

					// The query is not limited to the loaded cases, so rows of other cases are
					// dropped here.
					if (cases.ContainsKey(caseId) && invoiceDate < ReportDate.TypedAnswer.Date)
					{
						InsolvencyCaseData caseData = cases[caseId];
						if (caseData.DateLastRequest < invoiceDate)
						{
							caseData.DateLastRequest = invoiceDate;
						}

						if (caseData.DateLastRequestedActivity < endDate)
						{
							caseData.DateLastRequestedActivity = endDate;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the title and date, then one section per case, and inserts the report totals after
		/// the introduction, even though they are only known once every case section has been
		/// built.
		/// </summary>
		protected override void GenerateDocument()
		{
			var summary = new TotalSummaryData();

			_document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
			_document.Blocks.Add(ReportParagraphs.StandardBold(DateTools.ToLongDutchDate(ReportDate.TypedAnswer)));

			_document.Blocks.Add(
					ReportParagraphs.Standard(
							"Bevat tijdregels tot en met " + DateTools.ToLongDutchDate(ReportDate.TypedAnswer.AddDays(-1))
							+ ". " + String.Format("Berekeningen zijn op gebaseerd op het basisuurtarief € {0} van {1}.", NorlaniaToStringConverter.MoneyToPrintableString(BasicHourRate), ReportDate.TypedAnswer.Year)));

			// Remembered so the total heading and table can be placed before the case sections.
			Block previousBlock = _document.Blocks.LastBlock;

			foreach (InsolvencyCaseData cas in _cases)
			{
				_document.Blocks.AddRange(CreateCaseSection(cas, summary));
			}

			Table totalSummaryTable = CreateReportTotalSummaryTable(summary);
			Paragraph paragraph = ReportParagraphs.H1("Rapporttotaal");
			// Heading first, then the table after it, giving the order intro, totals, case
			// sections.
			_document.Blocks.InsertAfter(previousBlock, paragraph);
			_document.Blocks.InsertAfter(paragraph, totalSummaryTable);
		}

		/// <summary>
		/// Builds a heading, a summary table and a calculation table for one case, and adds the
		/// case's amounts to totalSummary. The estimate covers only hours not yet requested. When
		/// the total exceeds the available estate, salary, unspecified disbursements and VAT are
		/// scaled down so the case asks for no more than the available amount.
		/// </summary>
		private IEnumerable<Block> CreateCaseSection(InsolvencyCaseData caseData, TotalSummaryData totalSummary)
		{
			List<Block> parts = new List<Block>();

			parts.Add(ReportParagraphs.H1(caseData.CaseNameAndNumber));

			Table calculationsTable = CreateNewCalculationsTable();

			decimal caseSumExclVat = 0;

			decimal caseSalarySum = 0;
			decimal caseHoursSum = 0;
			decimal notRequestedHoursSum = 0;

			// The curator's factor is the ceiling for everyone working on the case.
			decimal maxFactor = caseData.GetMaxFactor();

			foreach (InsolvencyEmployeeData employeeData in caseData.EmployeeData)
			{
				// This changes the case's own InsolvencyEmployeeData object, so the capped factor
				// is what the row shows and what the estimate uses; for example, 1.2 under a
				// curator at 1.0 becomes 1.0.
				if (employeeData.ExperienceFactor > maxFactor)
				{
					employeeData.ExperienceFactor = maxFactor;
				}

				// Both start as the estimate for not-requested hours. CalculatedSalary stays as
				// is, while EstimatedSalary may be scaled later, and their difference becomes the
				// loss in the totals. For example, factor 1.0, rate 200 and 12.5 hours give
				// 2,500.00.
				employeeData.CalculatedSalary = employeeData.EstimatedSalary = GetValueEstimation(employeeData.ExperienceFactor, employeeData.NotRequestedHours);

				caseSalarySum += employeeData.EstimatedSalary;
				// The hours total sums requested hours for the "Al verzocht" column, while the
				// salary sum covers only not-requested hours.
				caseHoursSum += employeeData.RequestedHours;
				notRequestedHoursSum += employeeData.NotRequestedHours;

				var row = new TableRow();
				row.Cells.Add(new TableCell(ReportParagraphs.Standard(employeeData.Employee.FullName)));
				row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(employeeData.RequestedHours.ToString("N2") + " uur")));
				row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(employeeData.NotRequestedHours.ToString("N2") + " uur")));
				row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(employeeData.ExperienceFactor.ToString("N2"))));
				row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(employeeData.EstimatedSalary.MoneyToPrintableStringWithCurrencySymbol())));
				calculationsTable.RowGroups[0].Rows.Add(row);
			}

			var caseTotalRow = new TableRow();
			caseTotalRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Totaal")));
			caseTotalRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(caseHoursSum.ToString("N2") + " uur")));
			caseTotalRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(notRequestedHoursSum.ToString("N2") + " uur")));
			caseTotalRow.Cells.Add(new TableCell(ReportParagraphs.Standard("")));
			caseTotalRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(caseSalarySum.MoneyToPrintableStringWithCurrencySymbol())));
			caseTotalRow.SetTopLine();
			calculationsTable.RowGroups[0].Rows.Add(caseTotalRow);

			caseSumExclVat += caseSalarySum;

			// Either 4% of the salary sum or 4% of the basic hourly rate times the hours,
			// depending on configuration.
			decimal unspecifiedDisbursements = CalculateUnspecifiedDisbursements(notRequestedHoursSum, caseSalarySum);
			AddAmountRow(calculationsTable, "Verschotten " + NorlaniaToStringConverter.PercentageToPrintableString(.04M), unspecifiedDisbursements);
			caseSumExclVat += unspecifiedDisbursements;

			// VAT applies only to salary plus unspecified disbursements; for example, 2,600 at a
			// rate of 0.21 gives 546.
			decimal vatTotalAmount = caseSumExclVat * _vatPercentage;
			AddAmountRow(calculationsTable, "Btw " + NorlaniaToStringConverter.PercentageToPrintableString(_vatPercentage), vatTotalAmount);

			decimal caseSum = caseSumExclVat + vatTotalAmount;

			decimal specifiedDisbursements = 0;
			// Specified disbursements enter at their TotalAmount and are not taxed again; the
			// label notes when that amount already carries VAT.
			foreach (Disbursement disbursement in _listOfDisbursements.Where(disbursement => disbursement.CaseId == caseData.CaseId))
			{
				var description = StringTools.CapitalizeFirstLetter(disbursement.Description);
				if (disbursement.VatPercentage > 0)
				{
					description += " (incl. btw)";
				}

				AddAmountRow(calculationsTable, description, disbursement.TotalAmount);
				caseSum += disbursement.TotalAmount;
				specifiedDisbursements += disbursement.TotalAmount;
			}

			AddTotalAmountRow(calculationsTable, "Totaal", caseSum);

			decimal availableAmount = caseData.BeschikbaarBoedelactief;
			// Compares the full total, specified disbursements included, with the available
			// estate.
			bool insufficientBudget = caseSum > availableAmount;

			// What remains of the estate for salary, unspecified disbursements and VAT once
			// specified disbursements are paid; it may be zero or negative.
			decimal openToSpecifyAmount = availableAmount - specifiedDisbursements;
			if (insufficientBudget)
			{
				AddAmountRow(calculationsTable, "Af: wegens onvoldoende actief", caseSum - availableAmount);
				AddTotalAmountRow(calculationsTable, "Totaal nog te verzoeken", availableAmount);

				// Scales the VAT-bearing parts down proportionally. For example, with €10,000
				// available, €2,000 specified and a caseSum of €16,000, factor = 8,000 / 14,000.
				// When nothing is left, or caseSum holds only specified disbursements, the factor
				// is 0 and those parts drop to zero.
				decimal factor = openToSpecifyAmount > 0 && caseSum - specifiedDisbursements > 0
						                 ? openToSpecifyAmount / (caseSum - specifiedDisbursements)
						                 : 0;

				// Scaling EstimatedSalary leaves CalculatedSalary untouched, and the gap becomes
				// the employee's loss in the totals.
				foreach (InsolvencyEmployeeData employeeData in caseData.EmployeeData)
				{
					employeeData.EstimatedSalary *= factor;
				}

				unspecifiedDisbursements *= factor;
				vatTotalAmount *= factor;
				// With a positive factor, the scaled parts sum to openToSpecifyAmount, and adding
				// the specified disbursements gives the available amount. With factor 0, only the
				// specified disbursements remain, capped at the available amount.
				specifiedDisbursements = Math.Min(specifiedDisbursements, availableAmount);
			}

			// The reduced amounts are broken down only when the budget is short and something is
			// available; if nothing remains after specified disbursements, only their row appears.
			if (insufficientBudget && availableAmount > 0)
			{
				calculationsTable.AddEmptyRow();

				if (openToSpecifyAmount > 0)
				{
					foreach (InsolvencyEmployeeData employeeData in caseData.EmployeeData)
					{
						AddAmountRow(calculationsTable, employeeData.Employee.FullName, employeeData.EstimatedSalary);
					}

					AddAmountRow(calculationsTable, "Ongespecificeerde verschotten", unspecifiedDisbursements);
					AddAmountRow(calculationsTable, "Btw", vatTotalAmount);
				}

				if (specifiedDisbursements > 0)
				{
					AddAmountRow(calculationsTable, "Gespecificeerde verschotten (incl. btw)", specifiedDisbursements);
				}
			}

			totalSummary.HoursToRequest += notRequestedHoursSum;
			totalSummary.TotalUnspecifiedDisbursementsToRequest += unspecifiedDisbursements;
			totalSummary.TotalSpecifiedDisbursementsToRequest += specifiedDisbursements;
			totalSummary.TotalVatToRequest += vatTotalAmount;
			// In both branches this equals the sum of the parts added above, so the report total
			// agrees with its lines.
			totalSummary.TotalAmountToRequest += Math.Min(availableAmount, caseSum);

			foreach (InsolvencyEmployeeData employeeData in caseData.EmployeeData)
			{
				totalSummary.AddToSalarySum(employeeData.Employee, employeeData.CalculatedSalary, employeeData.EstimatedSalary);
			}

			// The summary shows the unscaled caseSum, flagged when the estate is insufficient.
			Table summaryTable = CreateCaseSummaryTable(caseData, caseSum, insufficientBudget);

			// The section's order is heading, then case summary, then calculations.
			parts.Add(summaryTable);
			parts.Add(calculationsTable);

			return parts;
		}

		/// <summary>
		/// Two-column label and value table of case facts, ending with the amount still to request.
		/// </summary>
		private static Table CreateCaseSummaryTable(InsolvencyCaseData caseData, decimal totalAmount, bool insufficientBudget)
		{
			var table = new Table
			            {
					            CellSpacing = 0,
					            RowGroups = { new TableRowGroup() }
			            };

			table.Columns.Add(new TableColumn { Width = new GridLength(300) });
			table.Columns.Add(new TableColumn { Width = new GridLength(300) });

			table.AddNewLabelValueRow("Datum uitspraak", caseData.VerdictDate.ToLongDutchDate());
			table.AddNewLabelValueRow("Nummer faillissement", caseData.InsolvencyNumber);
			table.AddNewLabelValueRow("Beschikbaar boedelactief", caseData.BeschikbaarBoedelactief.MoneyToPrintableStringWithCurrencySymbol());
			table.AddNewLabelValueRow("Gerealiseerd boedelactief", caseData.GerealiseerdBoedelactief.MoneyToPrintableStringWithCurrencySymbol());
			table.AddNewLabelValueRow("Laatste tijdverslag", caseData.DateLastReport.ToLongDutchDate());
			table.AddNewLabelValueRow("Laatste salarisverzoek", caseData.DateLastRequest.ToLongDutchDate());
			table.AddNewLabelValueRow("Verzocht (incl. verschotten en btw)", caseData.TotalRequestedAmount.MoneyToPrintableStringWithCurrencySymbol());
			table.AddNewLabelValueRow("Betaald (incl. verschotten en btw)", caseData.InvoicesTotalAmount.MoneyToPrintableStringWithCurrencySymbol());

			string addition = totalAmount.MoneyToPrintableStringWithCurrencySymbol();

			if (insufficientBudget)
			{
				addition += " (onvoldoende boedelactief)";
			}

			table.AddNewLabelValueRow("Nog te verzoeken", addition);

			return table;
		}

		/// <summary>
		/// Four columns: label, calculated salary, loss and real salary. Rows without per-employee
		/// figures leave the middle cells empty so that every amount lines up in the last column.
		/// </summary>
		private Table CreateReportTotalSummaryTable(TotalSummaryData totalSummary)
		{
			var table = new Table
			            {
					            CellSpacing = 0
			            };
			table.RowGroups.Add(new TableRowGroup());

			table.Columns.Add(new TableColumn { Width = new GridLength(300) });
			table.Columns.Add(new TableColumn { Width = new GridLength(100) });
			table.Columns.Add(new TableColumn { Width = new GridLength(100) });
			table.Columns.Add(new TableColumn { Width = new GridLength(100) });

			var hoursRow = new TableRow();
			hoursRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal te verzoeken uren")));
			hoursRow.Cells.Add(new TableCell());
			hoursRow.Cells.Add(new TableCell());
			hoursRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(totalSummary.HoursToRequest.ToString("N2") + " uur")));
			table.RowGroups[0].Rows.Add(hoursRow);

			var salaryHeaderRow = new TableRow();
			salaryHeaderRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Te verzoeken salaris:")));
			salaryHeaderRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight("berekend salaris")));
			salaryHeaderRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight("verlies")));
			salaryHeaderRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight("reëel salaris")));
			table.RowGroups[0].Rows.Add(salaryHeaderRow);

			decimal realSalarySum = 0;

			// The real salary is what each employee contributes after any budget scaling.
			foreach (TotalSummaryData.EmployeeSalary employeeSalary in totalSummary.GetSalaryPerEmployee())
			{
				var row = new TableRow();
				row.Cells.Add(new TableCell(ReportParagraphs.Standard("- " + employeeSalary.Employee.FullName)));
				row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(employeeSalary.CalculatedSalary.MoneyToPrintableStringWithCurrencySymbol())));
				row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(employeeSalary.LossAmount.MoneyToPrintableStringWithCurrencySymbol())));
				row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(employeeSalary.RealSalary.MoneyToPrintableStringWithCurrencySymbol())));
				table.RowGroups[0].Rows.Add(row);
				realSalarySum += employeeSalary.RealSalary;
			}

			var salaryTotalRow = new TableRow();
			salaryTotalRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal te verzoeken salaris:")));
			salaryTotalRow.Cells.Add(new TableCell());
			salaryTotalRow.Cells.Add(new TableCell());
			var c = new TableCell(ReportParagraphs.StandardAlignedRight(realSalarySum.MoneyToPrintableStringWithCurrencySymbol()));
			c.SetTopLine();
			salaryTotalRow.Cells.Add(c);
			table.RowGroups[0].Rows.Add(salaryTotalRow);

			var unspecifiedDisbursementsRow = new TableRow();
			unspecifiedDisbursementsRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Ongespecificeerde verschotten")));
			unspecifiedDisbursementsRow.Cells.Add(new TableCell());
			unspecifiedDisbursementsRow.Cells.Add(new TableCell());
			unspecifiedDisbursementsRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(totalSummary.TotalUnspecifiedDisbursementsToRequest.MoneyToPrintableStringWithCurrencySymbol())));
			table.RowGroups[0].Rows.Add(unspecifiedDisbursementsRow);

			var vatRow = new TableRow();
			vatRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Btw")));
			vatRow.Cells.Add(new TableCell());
			vatRow.Cells.Add(new TableCell());
			vatRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(totalSummary.TotalVatToRequest.MoneyToPrintableStringWithCurrencySymbol())));
			table.RowGroups[0].Rows.Add(vatRow);

			// This row appears only when some case had specified disbursements.
			if (totalSummary.TotalSpecifiedDisbursementsToRequest > 0)
			{
				var specifiedDisbursementsRow = new TableRow();
				specifiedDisbursementsRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Gespecificeerde verschotten (incl. btw)")));
				specifiedDisbursementsRow.Cells.Add(new TableCell());
				specifiedDisbursementsRow.Cells.Add(new TableCell());
				specifiedDisbursementsRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(totalSummary.TotalSpecifiedDisbursementsToRequest.MoneyToPrintableStringWithCurrencySymbol())));
				table.RowGroups[0].Rows.Add(specifiedDisbursementsRow);
			}

			var totalRow = new TableRow();
			totalRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal te verzoeken")));
			totalRow.Cells.Add(new TableCell());
			totalRow.Cells.Add(new TableCell());
			var g = new TableCell(ReportParagraphs.StandardAlignedRight(totalSummary.TotalAmountToRequest.MoneyToPrintableStringWithCurrencySymbol()));
			g.SetTopLine();
			totalRow.Cells.Add(g);
			table.RowGroups[0].Rows.Add(totalRow);

			return table;
		}

		/// <summary>
		/// The description spans the first four columns so the amount lands in the fifth column of
		/// the calculations table.
		/// </summary>
		private void AddAmountRow(Table table, String description, decimal amount)
		{
			var row = new TableRow();
			row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(description)) { ColumnSpan = 4 });
			row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(amount.MoneyToPrintableStringWithCurrencySymbol())));
			table.RowGroups[0].Rows.Add(row);
		}

		/// <summary>
		/// Same layout as AddAmountRow, in bold and with a line above the amount.
		/// </summary>
		private void AddTotalAmountRow(Table table, String description, decimal amount)
		{
			var row = new TableRow();
			row.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(description)) { ColumnSpan = 4 });
			var c = new TableCell(ReportParagraphs.StandardBoldAlignedRight(amount.MoneyToPrintableStringWithCurrencySymbol()));
			c.SetTopLine();
			row.Cells.Add(c);
			table.RowGroups[0].Rows.Add(row);
		}

		/// <summary>
		/// Five columns matching the employee rows: name, requested hours, hours to request, factor
		/// and estimated value.
		/// </summary>
		private Table CreateNewCalculationsTable()
		{
			var table = new Table
			            {
					            CellSpacing = 0,
					            RowGroups = { new TableRowGroup() }
			            };

			table.Columns.Add(new TableColumn { Width = new GridLength(130) });
			table.Columns.Add(new TableColumn { Width = new GridLength(100) });
			table.Columns.Add(new TableColumn { Width = new GridLength(140) });
			table.Columns.Add(new TableColumn { Width = new GridLength(110) });
			table.Columns.Add(new TableColumn { Width = new GridLength(140) });

			var headerRow = new TableRow();
			headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Medewerker")));
			headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Al verzocht")));
			headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Nog te verzoeken")));
			// The header year comes from the current clock, not from the report date.
			headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Factor " + DateTime.Now.Year)));
			headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Schatting waarde")));
			headerRow.SetBottomLine();
			table.RowGroups[0].Rows.Add(headerRow);

			return table;
		}

		/// <summary>
		/// Factor times basic rate times hours, rounded to cents with halves away from zero; for
		/// example, 1.5 × 100 × 0.0333 = 4.995 becomes 5.00.
		/// </summary>
		private decimal GetValueEstimation(decimal experienceFactor, decimal hoursNotRequested)
		{
			return Math.Round(experienceFactor * BasicHourRate * hoursNotRequested, 2, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// The rate for the report date's year, used in the estimate and in the introduction text.
		/// </summary>
		private decimal BasicHourRate => RecofaTools.GetBasicHourRate(ReportDate.TypedAnswer.Year);

		/// <summary>
		/// The per-hour method gives the basic rate for the current clock year times hours times
		/// 0.04. Otherwise the result is 4% of the salary amount, so 2,500 gives 100.
		/// </summary>
		private decimal CalculateUnspecifiedDisbursements(decimal hours, decimal amount)
		{
			if (Configuration.Instance.GetDisbursementsCompensationMethod == Configuration.DisbursementsCompensationMethod.PerHour)
			{
				return RecofaTools.GetBasicHourRate(DateTime.Now.Year) * hours * .04M;
			}
			else
			{
				return amount * .04M;
			}
		}

		private void FillListOfDisbursements(IEnumerable<Guid> caseIds)
		{
			var filter = new DisbursementFilter();
			filter.CaseIds = caseIds;
			// Only disbursements not yet billed are loaded.
			filter.IsBilled = NoPartialYes.No;
			// Cancelled disbursements are left out.
			filter.IsCanceled = Trivalent.False;

			_listOfDisbursements = new DisbursementList();
			_listOfDisbursements.ReadList(filter);
		}

		/// <summary>
		/// Computes an employee's factor for today on first request and reuses it from the static
		/// cache afterwards.
		/// </summary>
		public static decimal GetTodayExperienceFactor(Employee employee)
		{
			if (!_experienceFactorCache.ContainsKey(employee.Id))
			{
				_experienceFactorCache.Add(employee.Id, employee.CalculateExperienceFactor(DateTime.Today));
			}

			return _experienceFactorCache[employee.Id];
		}

		/// <summary>
		/// Accumulates report-wide amounts across cases. Salaries are kept per employee id, so an
		/// employee working on several cases gets one row.
		/// </summary>
		private class TotalSummaryData
		{
			private readonly Dictionary<Guid, Employee> _employees = new Dictionary<Guid, Employee>();
			public decimal HoursToRequest;
			public decimal TotalAmountToRequest;
			public decimal TotalSpecifiedDisbursementsToRequest;
			public decimal TotalUnspecifiedDisbursementsToRequest;
			public decimal TotalVatToRequest;
			private readonly Dictionary<Guid, decimal> _calculatedSalaryPerEmployee = new Dictionary<Guid, decimal>();
			private readonly Dictionary<Guid, decimal> _realSalaryPerEmployee = new Dictionary<Guid, decimal>();

			/// <summary>
			/// Records the employee once and adds both salaries to that employee's running sums.
			/// </summary>
			public void AddToSalarySum(Employee employee, decimal calculatedSalary, decimal realSalary)
			{
				if (!_employees.ContainsKey(employee.Id))
				{
					_employees.Add(employee.Id, employee);
				}

				DictionaryTools.AddToSum(_calculatedSalaryPerEmployee, employee.Id, calculatedSalary);
				DictionaryTools.AddToSum(_realSalaryPerEmployee, employee.Id, realSalary);
			}

			/// <summary>
			/// Lists employees with a positive calculated salary, bankruptcy staff first (false
			/// sorts before true), then by date of first oath, produced lazily. Both dictionaries
			/// are filled together in AddToSalarySum, so the lookups find each id.
			/// </summary>
			public IEnumerable<EmployeeSalary> GetSalaryPerEmployee()
			{
				IOrderedEnumerable<Employee> employees = _employees.Values.Where(empl => _calculatedSalaryPerEmployee[empl.Id] > 0)
				                                                   .OrderBy(empl => !empl.IsFaillissementsmedewerker)
				                                                   .ThenBy(empl => empl.DateFirstOath);

				foreach (Employee employee in employees)
				{
					yield return new EmployeeSalary(employee, _calculatedSalaryPerEmployee[employee.Id], _realSalaryPerEmployee[employee.Id]);
				}
			}

			public class EmployeeSalary
			{
				public readonly Employee Employee;
				public readonly decimal CalculatedSalary;
				public readonly decimal RealSalary;

				public EmployeeSalary(Employee employee, decimal calculatedSalary, decimal realSalary)
				{
					Employee = employee;
					CalculatedSalary = calculatedSalary;
					RealSalary = realSalary;
				}

				/// <summary>
				/// Zero when the case had enough estate; otherwise it is the part cut by scaling.
				/// </summary>
				public decimal LossAmount => CalculatedSalary - RealSalary;
			}
		}

		/// <summary>
		/// Holds per-case data from the queries plus the hours per employee gathered in
		/// ReadActivities.
		/// </summary>
		private class InsolvencyCaseData
		{
			public Guid CaseId;
			public string CaseName;
			public string CaseNumber;
			public Guid CuratorId;
			public string InsolvencyNumber;
			public DateTime VerdictDate;
			public decimal BeschikbaarBoedelactief;
			public decimal GerealiseerdBoedelactief;

			public DateTime DateLastReport;
			public DateTime DateLastRequest;
			/// <summary>
			/// End of the latest requested period; activities on or before this date count as
			/// requested.
			/// </summary>
			public DateTime DateLastRequestedActivity;

			public decimal TotalRequestedAmount;
			public decimal InvoicesTotalAmount;

			/// <summary>
			/// Gives "Name (Number)", or only the name when the number is empty.
			/// </summary>
			public string CaseNameAndNumber
			{
				get
				{
					String result = CaseName;
					if (!String.IsNullOrEmpty(CaseNumber))
					{
						result += " (" + CaseNumber + ")";
					}

					return result;
				}
			}

			/// <summary>
			/// Returns the curator's experience factor from the static cache if present, else from
			/// the case's employee data, else computed for today without caching.
			/// </summary>
			public decimal GetMaxFactor()
			{
				if (_experienceFactorCache.TryGetValue(CuratorId, out var result))
				{
					return result;
				}

				if (_employeeData.TryGetValue(CuratorId, out var found))
				{
					return found.ExperienceFactor;
				}

				return new Employee(CuratorId).CalculateExperienceFactor(DateTime.Today);
			}

			private readonly Dictionary<Guid, InsolvencyEmployeeData> _employeeData = new Dictionary<Guid, InsolvencyEmployeeData>();

			/// <summary>
			/// Creates the employee's entry on first use with today's cached factor, then adds the
			/// hours to the requested or not-requested total.
			/// </summary>
			public void AddEmployeeData(Employee employee, decimal hours, bool requested)
			{
				if (!_employeeData.ContainsKey(employee.Id))
				{
					_employeeData.Add(employee.Id, new InsolvencyEmployeeData { Employee = employee, ExperienceFactor = GetTodayExperienceFactor(employee) });
				}

				if (requested)
				{
					_employeeData[employee.Id].RequestedHours += hours;
				}
				else
				{
					_employeeData[employee.Id].NotRequestedHours += hours;
				}
			}

			/// <summary>
			/// Returns a new list on each call, but its elements are the same objects, so changes
			/// made through it persist in the case.
			/// </summary>
			public List<InsolvencyEmployeeData> EmployeeData => new List<InsolvencyEmployeeData>(_employeeData.Values);
		}

		/// <summary>
		/// CalculatedSalary keeps the unscaled estimate and EstimatedSalary the possibly reduced
		/// one.
		/// </summary>
		private class InsolvencyEmployeeData
		{
			public Employee Employee;
			public decimal ExperienceFactor;
			public decimal CalculatedSalary;
			public decimal EstimatedSalary;
			public decimal RequestedHours;
			public decimal NotRequestedHours;
		}
	}
}
