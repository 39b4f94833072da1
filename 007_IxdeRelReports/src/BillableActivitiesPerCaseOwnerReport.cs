/*
 * Builds a management report of hours not yet billed, grouped per case owner. ReadData runs one
 * grouped query over cases, activities, fee policies and client links for the selected owners and
 * turns each result row into an OpenActivitiesInformation entry. It prices hourly rows from a bill
 * calculation made up front, and fixed-price or subscription rows from a fee times the client
 * percentage. GenerateDocument reads that list, so ReadData must have run first. It writes, per
 * owner, up to three tables (hourly, fixed price, subscription) and then a column legend. The
 * case-number flag and the configured time unit are shared by the table, row, total and legend
 * builders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using UriosCommon;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using IxdeRel.WpfDocument;
using Norlania.Library;
using System.Windows.Documents;
using System.Windows;

namespace IxdeRel.Reports
{
    public class BillableActivitiesPerCaseOwnerReport : ManagementReportAbstract
    {
        /// <summary>
        /// Holds one aggregated result row of the query in ReadData: one case and client with the
        /// dates, minute sums and amount used by the table rows and totals.
        /// </summary>
        private class OpenActivitiesInformation
        {
            /// <summary>
            /// nummer dossier
            /// </summary>
            public string CaseNumber { get; set; }

            /// <summary>
            /// naam dossier
            /// </summary>
            public string CaseName { get; set; }

            /// <summary>
            /// cliëntnaam
            /// </summary>
            public string ClientName { get; set; }

            /// <summary>
            /// datum eerste te declareren activiteit
            /// </summary>
            public DateTime FirstActivity { get; set; }

            /// <summary>
            /// datum laates te declareren activiteit
            /// </summary>
            public DateTime LastActivity { get; set; }

            /// <summary>
            /// totaal aantal te declareren minuten
            /// </summary>
            public int TotalMinutes { get; set; }

            /// <summary>
            /// totaal aantal declarabele minuten (tijdsduur maal factor)
            /// </summary>
            public int BillableMinutes { get; set; }

            /// <summary>
            /// bedrag te declareren
            /// </summary>
            public decimal Amount { get; set; }

            /// <summary>
            /// indicatie dat de zaak een vastprijszaak is
            /// </summary>
            public bool IsFixedFeeCase { get; set; }

            /// <summary>
            /// indicatie dat de zaak of is een abonnement kent
            /// </summary>
            public bool IsSubscriptionCases { get; set; }

            /// <summary>
            /// guid van dossiereigenaar
            /// </summary>
            public Guid CaseOwnerId { get; set; }
        }

        /// <summary>
        /// Report questions shown in the order set in the constructor; an answer of 0 hours adds no
        /// minimum-duration filter in ReadData.
        /// </summary>
        public ReportQuestion<int> MinimumDuration = new ReportQuestion<int> { Question = "Minimum tijdsduur in uren", Answer = 0, QuestionType = QuestionTypeEnum.Integer };
        public ReportQuestion<bool> ShowFixedFeeCases = new ReportQuestion<bool> { Question = "Ook vaste-prijs-dossiers tonen", QuestionType = QuestionTypeEnum.YesNo };
        public ReportQuestion<bool> ShowSubscriptionCases = new ReportQuestion<bool> { Question = "Ook abonnementen tonen", QuestionType = QuestionTypeEnum.YesNo };
        public ReportQuestion<List<Employee>> Employees = new ReportQuestion<List<Employee>> { Question = "Dossiereigenaar", QuestionType = QuestionTypeEnum.SelectEmployees };

        /// <summary>
        /// Filled by ReadData and read by GenerateDocument and AddOpenActivitiesTable; it is null
        /// until ReadData has run.
        /// </summary>
        private List<OpenActivitiesInformation> _openActivitiesDictionary;
        /// <summary>
        /// Decides whether the case-number column exists; CreateNewTable, CreateNewRow and
        /// CreateTotalRow all branch on it so their cell counts stay equal.
        /// </summary>
        private bool _showColumnCaseNumber = true;
        /// <summary>
        /// Read from the setting "ActivityBillableTimeUnit" (default 1) when the report object is
        /// built; it selects whether raw duration or duration times factor is shown and which
        /// legend texts apply.
        /// </summary>
        private TimeBillableUnit _billableUnit = (TimeBillableUnit)Configuration.Instance.GetSettingAsInteger("ActivityBillableTimeUnit", 1);

        /// <summary>
        /// standaardconstructor
        /// </summary>
        public BillableActivitiesPerCaseOwnerReport()
        {
            // Title, description and question list are set here for the base report to use.
            _title = "Uren: Nog te declareren uren per dossiereigenaar";
            _description = "Dit rapport toont alle dossiers waarin op dit moment uren te declareren zijn, inclusief het te declareren honorarium. Dit rapport is exclusief voorschotten, verschotten, eigen bijdrages, kantoorkosten en btw.";
            _questions = new List<ReportQuestion>
            {
                MinimumDuration,
                ShowFixedFeeCases,
                ShowSubscriptionCases,
                Employees
            };
        }

        /// <summary>
        /// Runs the selection query and builds the in-memory list, then decides whether the
        /// case-number column is needed.
        /// </summary>
        protected override void ReadData()
        {
            var showFixedFeeCases = ShowFixedFeeCases.TypedAnswer;
            var showSubscriptionCases = ShowSubscriptionCases.TypedAnswer;

            _openActivitiesDictionary = new List<OpenActivitiesInformation>();

            // The hourly amounts are calculated once, for all cases of the selected owners, before
            // the query; each hourly row later looks up its share by case and client id instead of
            // recalculating.
            var multipleCasesOrClient = new WhereConditions();
            multipleCasesOrClient.AddWhere("CasesDefaultLawyerGUID", Employees.TypedAnswer.Select(employee => employee.Id));
            var totalBillForAnyCaseOrClient = InvoiceLogic.CalculateAmountsActivitiesToBill(multipleCasesOrClient.ToString(), false, true);

            using (var command = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                // The six tables are joined through the equality conditions below rather than by
                // explicit joins.
                command.TableName = "Cases, Activities, FeePolicies, ActivityForClient, CaseForClient, Clients";
                command.AddField("CasesGUID");
                command.AddField("ClientsGUID");
                command.AddField("CasesNumber");
                command.AddField("CasesName");
                command.AddField("CasesFixedfee");
                command.AddField("ClientsCompanyName");
                command.AddField("ClientsLastname");
                command.AddField("FeePoliciesType");
                command.AddField("FeePoliciesDefaultAmount");
                command.AddField("CaseForClientPercentage");
                command.AddField("CasesShowForPeriodBilling");
                command.AddField("CasesDefaultLawyerGUID");
                // The plain fields above are grouped on, and the aggregates below are read back as
                // MinOfActivitiesDate, MaxOfActivitiesDate, Duration and BillableMinutes.
                command.AddGroupByFields();
                command.AddMin("ActivitiesDate");
                command.AddMax("ActivitiesDate");
                command.AddSumAs("ActivitiesDuration", "Duration");
                // Weighted minutes: for example 90 minutes at rate factor 1.5 adds 135 to
                // BillableMinutes, while Duration adds 90.
                command.AddSumAs("ActivitiesDuration * ActivitiesRateFactor", "BillableMinutes");
                command.Where.AddWhere("CasesGUID=ActivitiesCaseGUID");
                command.Where.AddWhere("CasesFeePolicyGUID=FeePoliciesGUID");
                command.Where.AddWhere("ActivityForClientActivityGUID=ActivitiesGUID");
                command.Where.AddWhere("ActivityForClientClientGUID=CaseForClientClientGUID");
                command.Where.AddWhere("ActivityForClientClientGUID=ClientsGUID");
                command.Where.AddWhere("ActivitiesCaseGUID=CaseForClientCaseGUID");
                // Excludes deleted and archived cases, keeps only the ordinary case type, for the
                // selected owners, and drops cases marked pro deo.
                command.Where.AddWhere("CasesIsDeleted=0");
                command.Where.AddWhere("CasesPhase", CasePhase.Archief, DbFieldComparer.NotEqual);
                command.Where.AddWhere("CasesType", CaseType.Gewoon);
                command.Where.AddWhere("CasesDefaultLawyerGUID", Employees.TypedAnswer.Select(employee => employee.Id));
                command.Where.AddWhere("CasesIsProDeo", Trivalent.True, DbFieldComparer.NotEqual);

                // A client link only counts when it is not pro deo and carries a positive share;
                // links with a zero share would have nothing to bill.
                command.Where.AddWhere("CaseForClientProDeo", Trivalent.False);
                command.Where.AddWhere("CaseForClientPercentage", 0, DbFieldComparer.GreaterThan);
                command.Where.AddWhere("CaseForClientIsDeleted", false);
                // Hourly and complete-policy cases are always included; fixed-price and the three
                // subscription types are added only when the matching question is answered yes,
                // otherwise they are filtered out here.
                var feePolicyTypes = new List<FeePolicyType> { FeePolicyType.OneHourFee, FeePolicyType.CompletePolicy };
                if (showFixedFeeCases)
                {
                    feePolicyTypes.Add(FeePolicyType.FixedPrice);
                }
                if (showSubscriptionCases)
                {
                    feePolicyTypes.Add(FeePolicyType.MonthlySubscription);
                    feePolicyTypes.Add(FeePolicyType.QuarterlySubscription);
                    feePolicyTypes.Add(FeePolicyType.YearlySubscription);
                }
                command.Where.AddWhere("FeePoliciesType", feePolicyTypes);
                // Only activities that are neither deleted nor cancelled, and whose client link is
                // not deleted and not yet billed, are summed.
                command.Where.AddWhere("ActivitiesIsDeleted", false);
                command.Where.AddWhere("ActivitiesIsCanceled", false);
                command.Where.AddWhere("ActivityForClientIsDeleted", false);
                command.Where.AddWhere("ActivityForClientIsBilled", false);
                command.Where.AddWhere("ActivityForClientPercentage", 0m, DbFieldComparer.GreaterThan); // geen nulbijdragen

                // The filter applies to the summed duration of the group, not to single
                // activities: an answer of 2 hours keeps only groups with at least 120 summed
                // minutes.
                if (MinimumDuration.TypedAnswer > 0)
                {
                    command.Having.AddWhere($"Sum(ActivitiesDuration) >= {MinimumDuration.TypedAnswer * 60}"); //min.duur -> minuten
                }

                // Without this condition every fixed-price case would be listed; with it a
                // fixed-price group stays only when its case has CasesShowForPeriodBilling set,
                // while other fee types pass unchanged.
                if (showFixedFeeCases) // bij vaste prijs kijken naar instelling in dossier!!
                {
                    var fixedFee = FeePolicyType.FixedPrice.IntegerValue;
                    command.Having.AddWhere($"FeePoliciesType<>{fixedFee} OR (FeePoliciesType={fixedFee} AND CasesShowForPeriodBilling=1)");
                }

                command.Execute();
                while (command.Read())
                {
                    OpenActivitiesInformation openActivities;
                    // Company name wins; the last name is used only when the company name is null
                    // or empty.
                    var clientName = string.IsNullOrEmpty(command.GetString("ClientsCompanyName")) ? command.GetString("ClientsLastname") : command.GetString("ClientsCompanyName");
                    var feePolicyType = FeePolicyType.GetByDbValue(command.GetInteger("FeePoliciesType"));
                    var isFixedFeeCase = feePolicyType == FeePolicyType.FixedPrice;
                    // Monthly, quarterly and yearly subscriptions are treated alike; a row is
                    // never both fixed-price and subscription, so it lands in exactly one of the
                    // three tables.
                    var isSubscriptionCase = feePolicyType == FeePolicyType.MonthlySubscription || feePolicyType == FeePolicyType.QuarterlySubscription || feePolicyType == FeePolicyType.YearlySubscription;
                    decimal amount;

                    // Hourly and complete-policy rows take their amount from the precalculated
                    // bill totals for this case and client.
                    if (!isFixedFeeCase && !isSubscriptionCase)
                    {
                        var clientId = command.GetGuid("ClientsGUID");
                        var caseId = command.GetGuid("CasesGUID");
                        amount = totalBillForAnyCaseOrClient.GetSumByCaseAndClientId(caseId, clientId);
                    }
                    else    // vaste prijs of abonnement
                    {
                        // A positive case fee overrides the fee policy's default amount; with a
                        // case fee of 0 and a default of 500, 500 is used. The result is then
                        // scaled by the client's CaseForClientPercentage, so each client of a
                        // shared case gets its own share.
                        var defaultAmount = command.GetDecimal("FeePoliciesDefaultAmount");
                        var casefee = command.GetDecimal("CasesFixedfee");
                        amount = casefee > 0 ? casefee : defaultAmount;
                        amount = amount * command.GetDecimal("CaseForClientPercentage");
                    }

                    // FirstActivity and LastActivity are the earliest and latest unbilled activity
                    // dates of the group; both minute totals are kept so the display unit can be
                    // chosen later.
                    openActivities = new OpenActivitiesInformation
                    {
                        CaseNumber = command.GetString("CasesNumber"),
                        CaseName = command.GetString("CasesName"),
                        ClientName = clientName,
                        FirstActivity = command.GetDateTime("MinOfActivitiesDate"),
                        LastActivity = command.GetDateTime("MaxOfActivitiesDate"),
                        TotalMinutes = command.GetInteger("Duration"),
                        BillableMinutes = command.GetInteger("BillableMinutes"),
                        Amount = amount,
                        IsFixedFeeCase = isFixedFeeCase,
                        IsSubscriptionCases = isSubscriptionCase,
                        CaseOwnerId = command.GetGuid("CasesDefaultLawyerGUID")
                    };

                    _openActivitiesDictionary.Add(openActivities);
                }
            }

            // Computed over all owners together, so every table in the document has the same
            // layout; the column is dropped only when no row has a non-blank case number.
            _showColumnCaseNumber = _openActivitiesDictionary.Any(line => !string.IsNullOrWhiteSpace(line.CaseNumber));
        }

        /// <summary>
        /// genereren document
        /// </summary>
        protected override void GenerateDocument()
        {
            // Lays out the page in landscape, adds the title and today's date, then one section
            // per selected owner.
            SetA4Landscape(_document, 1d);

            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
            _document.Blocks.Add(ReportParagraphs.Standard(DateTools.ToLongDutchDate(DateTime.Today, false)));

            // Iterates over the selected employees rather than over the result rows, so an owner
            // without results still gets a heading, followed by the "no cases" line.
            foreach (var caseOwner in Employees.TypedAnswer.OrderBy(lawyer => lawyer.FullName))
            {
                _document.Blocks.Add(ReportParagraphs.H1($"Dossiereigenaar: {caseOwner.FullName}"));

                // Each call below writes nothing when the owner has no rows of that fee kind, so
                // only the non-empty tables appear.
                if (_openActivitiesDictionary.Any(record => record.CaseOwnerId == caseOwner.Id))
                {
                    //rapportagetabel op basis van uurtarief
                    AddOpenActivitiesTable(caseOwner.Id, false, false);

                    //rapportagetabel op basis van vaste prijs
                    AddOpenActivitiesTable(caseOwner.Id, true, false);

                    //rapportagetabel op basis van abonnement
                    AddOpenActivitiesTable(caseOwner.Id, false, true);
                }
                else
                {
                    _document.Blocks.Add(ReportParagraphs.Standard("Geen dossiers gevonden."));
                }
            }

            //rapport legenda kolommen
            AddLegenda();
        }

        /// <summary>
        /// Builds the table and its header row. Without the case-number column the name and client
        /// columns each widen from 250 to 300, keeping the total width at 975 in both layouts
        /// (100+250+250+100+100+75+100 or 300+300+100+100+75+100).
        /// </summary>
        private Table CreateNewTable()
        {
            int columnWidth = 100;
            int columnWidth2 = 250;
            var table = new Table();
            var tableRow = new TableRow();
            table.CellSpacing = 0;
            // The single row group is where AddOpenActivitiesTable later appends data and total
            // rows, so it must exist before the header row is added.
            table.RowGroups.Add(new TableRowGroup());
            if (_showColumnCaseNumber)
            {
                table.Columns.Add(new TableColumn { Width = new GridLength(columnWidth) });
                tableRow.Cells.Add(CreateHeaderCell("Dossiernr", false));
            }
            else
            {
                columnWidth2 = columnWidth2 + (columnWidth / 2);
                columnWidth = 0;
            }
            table.Columns.Add(new TableColumn { Width = new GridLength(columnWidth2) });
            tableRow.Cells.Add(CreateHeaderCell("Dossiernaam", false));
            table.Columns.Add(new TableColumn { Width = new GridLength(columnWidth2) });
            tableRow.Cells.Add(CreateHeaderCell("Cliënt / Debiteur", false));
            table.Columns.Add(new TableColumn { Width = new GridLength(100) });
            tableRow.Cells.Add(CreateHeaderCell("Eerste tijdr.", false));
            table.Columns.Add(new TableColumn { Width = new GridLength(100) });
            tableRow.Cells.Add(CreateHeaderCell("Laatste tijdr.", false));
            table.Columns.Add(new TableColumn { Width = new GridLength(75) });
            tableRow.Cells.Add(CreateHeaderCell("Tijdsduur", true));
            table.Columns.Add(new TableColumn { Width = new GridLength(100) });
            tableRow.Cells.Add(CreateHeaderCell("Bedrag", true));

            table.RowGroups[0].Rows.Add(tableRow);
            table.CellSpacing = 0d;
            return table;
        }

        /// <summary>
        /// creëert een nieuwe rij
        /// </summary>
        /// <param name="openActivitiesInformation"></param>
        /// <returns></returns>
        private TableRow CreateNewRow(OpenActivitiesInformation openActivitiesInformation)
        {
            var tableRow = new TableRow();

            // With unit Duration the raw minutes are shown; otherwise the factor-weighted minutes.
            // The amount column is the same either way.
            var minutes = _billableUnit == TimeBillableUnit.Duration ? openActivitiesInformation.TotalMinutes : openActivitiesInformation.BillableMinutes;

            // Cell order must match the header columns from CreateNewTable, including the optional
            // case-number cell.
            if (_showColumnCaseNumber)
            {
                tableRow.Cells.Add(new TableCell(ReportParagraphs.Standard(openActivitiesInformation.CaseNumber)));
            }
            tableRow.Cells.Add(new TableCell(ReportParagraphs.Standard(openActivitiesInformation.CaseName)));
            tableRow.Cells.Add(new TableCell(ReportParagraphs.Standard(openActivitiesInformation.ClientName)));
            tableRow.Cells.Add(new TableCell(ReportParagraphs.Standard(NorlaniaToStringConverter.DateToString(openActivitiesInformation.FirstActivity))));
            tableRow.Cells.Add(new TableCell(ReportParagraphs.Standard(NorlaniaToStringConverter.DateToString(openActivitiesInformation.LastActivity))));
            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(minutes))));
            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(openActivitiesInformation.Amount))));

            return tableRow;
        }

        /// <summary>
        /// creëert een table totaalregel
        /// </summary>
        /// <param name="openActivities"></param>
        /// <returns></returns>
        private TableRow CreateTotalRow(IEnumerable<OpenActivitiesInformation> openActivities)
        {
            var tableRow = new TableRow();
            // Sums the same minute field that CreateNewRow shows, so the total matches the rows
            // above it.
            var totalMinutes = _billableUnit == TimeBillableUnit.Duration ? openActivities.Sum(openActivity => openActivity.TotalMinutes) : openActivities.Sum(openActivity => openActivity.BillableMinutes);
            var totalAmount = openActivities.Sum(openActivity => openActivity.Amount);

            // "Totaal" fills the first column; the empty cells pad the row so duration and amount
            // fall under their headers: 7 cells with the case-number column, 6 without.
            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));
            if (_showColumnCaseNumber)
            {
                tableRow.Cells.Add(new TableCell());
            }
            tableRow.Cells.Add(new TableCell());
            tableRow.Cells.Add(new TableCell());
            tableRow.Cells.Add(new TableCell());
            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(GlobalMethods.FormatDuration(totalMinutes))));
            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(totalAmount))));

            // Draws a line above the total row to set it off from the data rows.
            Elements.SetTopLine(tableRow);
            return tableRow;
        }

        /// <summary>
        /// add table with wip by case
        /// </summary>
        /// <param name="fixedFee">indicatie vastprijsdossiers</param>
        protected void AddOpenActivitiesTable(Guid caseOwnerId, bool fixedFee, bool subscriptionCases)
        {
            var tableTitle = subscriptionCases ? "Op basis van abonnementen" : fixedFee ? "Op basis van vaste prijs" : "Op basis van uurtarief";
            // Rows are ordered by case name. The query is deferred and is evaluated again by Any,
            // the loop and each Sum in CreateTotalRow, each time over the same in-memory list.
            var openActivities = _openActivitiesDictionary.Where(record => record.IsFixedFeeCase == fixedFee && record.CaseOwnerId == caseOwnerId && record.IsSubscriptionCases == subscriptionCases).OrderBy(record => record.CaseName);

            // An empty selection adds neither heading nor table.
            if (openActivities.Any())
            {
                _document.Blocks.Add(ReportParagraphs.H2(tableTitle));
                var table = CreateNewTable();

                foreach (var openActivity in openActivities)
                {
                    var tableRow = CreateNewRow(openActivity);
                    table.RowGroups[0].Rows.Add(tableRow);
                }

                //totaalregel toevoegen
                table.RowGroups[0].Rows.Add(CreateTotalRow(openActivities));
                _document.Blocks.Add(table);
            }
        }

        /// <summary>
        /// Adds a legend table explaining five of the columns; the duration and amount texts depend
        /// on the configured time unit.
        /// </summary>
        private void AddLegenda()
        {
            _document.Blocks.Add(ReportParagraphs.H1("Legenda kolommen"));
            var table = CreateLegendaTable(200);

            var minutesTooltip = string.Empty;
            var amountTooltip = string.Empty;
            // For a unit other than Duration or Billable both texts stay empty and the two legend
            // rows show no explanation.
            if (_billableUnit == TimeBillableUnit.Duration)
            {
                minutesTooltip = "Totaal nog te declareren uren in dit dossier. Uitgezonderd zijn geannuleerde uren. Wel meegenomen zijn uren met factor 0.";
                amountTooltip = "Te declareren honorarium gebaseerd op tijdsduur, factor, en uurtarief van het tariefbeleid.";
            }
            else if (_billableUnit == TimeBillableUnit.Billable)
            {
                minutesTooltip = "Totaal nog te declareren uren in dit dossier. Onder declarabel wordt verstaan de tijd die is ingevoerd in het veld 'Declarabele tijd' bij niet geannuleerde tijdregels.";
                amountTooltip = "Te declareren honorarium gebaseerd op declarabele tijd en uurtarief van het tariefbeleid.";
            }

            // Each legend row pairs a header text from CreateNewTable with its explanation, so the
            // labels here must stay equal to those headers.
            table.RowGroups[0].Rows.Add(CreateLegendaRow("Cliënt / Debiteur", "Naam van de partij aan wie gedeclareerd kan worden."));
            table.RowGroups[0].Rows.Add(CreateLegendaRow("Eerste tijdr.", "Datum van eerste nog te declareren tijdregel van het dossier."));
            table.RowGroups[0].Rows.Add(CreateLegendaRow("Laatste tijdr.", "Datum van laatste nog te declareren tijdregel van het dossier."));
            table.RowGroups[0].Rows.Add(CreateLegendaRow("Tijdsduur", minutesTooltip));
            table.RowGroups[0].Rows.Add(CreateLegendaRow("Bedrag", amountTooltip));

            _document.Blocks.Add(table);
        }
    }
}
