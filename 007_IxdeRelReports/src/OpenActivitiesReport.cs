/*
 * Builds a landscape report of cases that still have unbilled hours, with one section per selected
 * case owner, each split into an hourly-rate table and a fixed-price table. ReadData must run
 * first. It gets billable amounts per client and case from InvoiceLogic, then runs one grouped
 * query over cases, activities, fee policies and client links, and turns each result row into an
 * OpenActivitiesInformation. GenerateDocument reads that list and the case-number flag that
 * ReadData sets at its end. CreateNewTable, CreateNewRow and CreateTotalRow all check the same
 * flag, so header, data and total rows always have the same number of cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.Library;
using Norlania.Library.Converters;
using Norlania.Library.DataStructure;
using Norlania.Library.DataTypes;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    public class OpenActivitiesReport : ManagementReportAbstract
    {
        /// <summary>
        /// Entered in hours and compared against the summed activity durations multiplied by 60, so
        /// 2 becomes the condition Sum(ActivitiesDuration) &gt;= 120; the default 0 adds no
        /// condition at all.
        /// </summary>
        public ReportQuestion<int> MinimumDuration = new ReportQuestion<int>
        {
            Question = "Minimum tijdsduur in uren",
            Answer = 0, QuestionType = QuestionTypeEnum.Integer
        };

        /// <summary>
        /// The selected owners drive both the database filters in ReadData and the sections in
        /// GenerateDocument; an owner with no matching rows still gets a heading, followed by a
        /// line saying nothing was found.
        /// </summary>
        public ReportQuestion<List<Employee>> Employees = new ReportQuestion<List<Employee>>
        {
            Question = "Dossiereigenaar",
            QuestionType = QuestionTypeEnum.SelectEmployees
        };

        /// <summary>
        /// When answered yes, fixed-price fee policies are added to the query, but only for cases
        /// flagged with CasesShowForPeriodBilling, through an extra HAVING condition.
        /// </summary>
        public ReportQuestion<bool> ShowFixedFeeCases = new ReportQuestion<bool>
        {
            Question = "Ook vaste-prijs-dossiers tonen", QuestionType = QuestionTypeEnum.YesNo
        };

        /// <summary>
        /// Holds one grouped result row: Duration is the summed activity duration, while
        /// FirstActivity and LastActivity are the earliest and latest activity dates of the group.
        /// </summary>
        private class OpenActivitiesInformation
        {
            public string CaseNumber { get; set; }
            public string CaseName { get; set; }
            public string ClientName { get; set; }
            public DateTime FirstActivity { get; set; }
            public DateTime LastActivity { get; set; }
            public int Duration { get; set; }
            public decimal Amount { get; set; }

            public bool IsFixedFeeCase { get; set; }
            public Guid CaseOwnerId { get; set; }
        }

        /// <summary>
        /// Despite its name this is a list, and because ClientsGUID is a grouping field, one case
        /// can appear once per linked client; ReadData fills it and GenerateDocument only reads it.
        /// </summary>
        private List<OpenActivitiesInformation> _openActivitiesDictionary;
        /// <summary>
        /// Starts true and is recomputed by ReadData, so the case-number column disappears from
        /// every table when no row has a non-blank case number.
        /// </summary>
        private bool _showColumnCaseNumber = true;

        public OpenActivitiesReport()
        {
            _title = "Uren: Nog te declareren uren";
            _description =
                "Dit rapport toont alle dossiers waarin op dit moment uren te declareren zijn, inclusief het te declareren honorarium. Dit rapport is exclusief voorschotten, verschotten, eigen bijdrages, kantoorkosten en btw.";

            _questions = new List<ReportQuestion>
            {
                MinimumDuration,
                ShowFixedFeeCases,
                Employees
            };
        }

        protected override void ReadData()
        {
            var getFixedPriceCases = ShowFixedFeeCases.TypedAnswer;

            _openActivitiesDictionary = new List<OpenActivitiesInformation>();


            IMatrixDictionary<KeyValuePair<Guid, Guid>, Guid, decimal> amountsActivitiesToBill = new
                MatrixDictionary<KeyValuePair<Guid, Guid>, Guid, decimal>();

            // Restricts the amount calculation to cases owned by the selected employees, the same
            // owner filter the main query applies, so both sides cover the same cases.
            var whereClause = new WhereConditions();
            whereClause.AddWhere("CasesDefaultLawyerGUID", Employees.TypedAnswer.Select(employee => employee.Id));
            amountsActivitiesToBill = InvoiceLogic.CalculateAmountsActivitiesToBill(whereClause.ToString(), false, true);

            using (var command = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                // The tables are listed with commas and joined by the equality conditions added to
                // Where below, so a row exists only for an activity that links to a client of its
                // own case.
                command.TableName =
                    "Cases, Activities, FeePolicies, ActivityForClient, CaseForClient, Clients";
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
                // The MIN, MAX and SUM aggregates that follow are computed per group and read back
                // later as MinOfActivitiesDate, MaxOfActivitiesDate and Duration.
                command.AddGroupByFields();
                command.AddMin("ActivitiesDate");
                command.AddMax("ActivitiesDate");
                command.AddSumAs("ActivitiesDuration", "Duration");
                command.Where.AddWhere("CasesGUID=ActivitiesCaseGUID");
                command.Where.AddWhere("CasesFeePolicyGUID=FeePoliciesGUID");
                command.Where.AddWhere("ActivityForClientActivityGUID=ActivitiesGUID");
                command.Where.AddWhere("ActivityForClientClientGUID=CaseForClientClientGUID");
                command.Where.AddWhere("ActivityForClientClientGUID=ClientsGUID");
                command.Where.AddWhere("ActivitiesCaseGUID=CaseForClientCaseGUID");
                command.Where.AddWhere("CasesIsDeleted=0");
                // Excludes closed (archived) cases, as the other billable-hours reports do; active,
                // on-hold and the office's own phases can all still have hours to bill.
                command.Where.AddWhere("CasesPhase", CasePhase.Closed, DbFieldComparer.NotEquals);
                command.Where.AddWhere("CasesType", CaseType.Advice);
                command.Where.AddWhere("CasesDefaultLawyerGUID", Employees.TypedAnswer.Select(employee=>employee.Id));
                // A case is excluded when marked as pro deo, and the client link must be
                // explicitly No, not merely anything other than Yes.
                command.Where.AddWhere("CasesIsProDeo", Trivalent.Yes, DbFieldComparer.NotEquals);
                command.Where.AddWhere("CaseForClientProDeo", Trivalent.No);
                // Only client links with a positive share are kept; for fixed-price cases this
                // percentage later multiplies the fee.
                command.Where.AddWhere("CaseForClientPercentage", 0, DbFieldComparer.GreaterThan);
                command.Where.AddWhere("CaseForClientIsDeleted", false);


                // Hourly-fee and complete policies are always included; the fixed-price policy is
                // added only on request.
                var feePolicies = new List<FeePolicyType>
                {
                    FeePolicyType.OneHourFee,
                    FeePolicyType.CompletePolicy
                };
                if (getFixedPriceCases)
                {
                    feePolicies.Add(FeePolicyType.FixedPrice);
                }
                command.Where.AddWhere("FeePoliciesType", feePolicies);


                command.Where.AddWhere("ActivitiesIsDeleted", false);
                command.Where.AddWhere("ActivitiesIsCanceled", false);
                command.Where.AddWhere("ActivityForClientIsDeleted", false);
                command.Where.AddWhere("ActivityForClientIsBilled", false);
                // Activities whose share for this client is zero are dropped before grouping, so
                // they count towards neither the duration nor the dates.
                command.Where.AddWhere("ActivityForClientPercentage", 0m, DbFieldComparer.GreaterThan);
                if (MinimumDuration.TypedAnswer > 0)
                {
                    // This goes in HAVING rather than WHERE because it tests the summed duration
                    // of the whole group, not a single activity.
                    command.Having.AddWhere(string.Format("Sum(ActivitiesDuration) >= {0}", MinimumDuration.TypedAnswer * 60));
                }

                if (getFixedPriceCases)
                {
                    var fixedFee = FeePolicyType.FixedPrice.IntegerValue;
                    // Keeps every non-fixed-price group as it is and keeps fixed-price groups only
                    // when CasesShowForPeriodBilling is 1; both fields are grouping fields, so
                    // they can be tested in HAVING.
                    command.Having.AddWhere(string.Format("FeePoliciesType<>{0} OR (FeePoliciesType={1} AND CasesShowForPeriodBilling=1)",
                                                          fixedFee, fixedFee));
                }

                command.Execute();



                while (command.Read())
                {
                    // Uses the company name, and falls back to the last name when the company name
                    // is null or empty.
                    var clientName = string.IsNullOrEmpty(command.GetString("ClientsCompanyName"))
                                ? command.GetString("ClientsLastname")
                                : command.GetString("ClientsCompanyName");
                    var isFixedFeeCase = FeePolicyType.GetByDbValue(command.GetInteger("FeePoliciesType")) ==
                                         FeePolicyType.FixedPrice;

                    decimal amount;
                    // For hourly cases the amount is the sum of all precomputed values stored
                    // under the (client, case) key pair from InvoiceLogic.
                    if (!isFixedFeeCase)
                    {
                        var clientId = command.GetGuid("ClientsGUID");
                        var caseId = command.GetGuid("CasesGUID");
                        amount = amountsActivitiesToBill.ValuesByKey1(new KeyValuePair<Guid, Guid>(clientId, caseId)).Sum();
                    }
                    else
                    {
                        var defaultFixedFee = command.GetDecimal("FeePoliciesDefaultAmount");
                        var fixedFee = command.GetDecimal("CasesFixedfee");
                        // For fixed-price cases the case's own fee wins when it is positive,
                        // otherwise the policy default is used; for example, a fee of 0 with a
                        // default of 1500 gives 1500, which is then multiplied by
                        // CaseForClientPercentage as stored.
                        amount = fixedFee > 0 ? fixedFee : defaultFixedFee;
                        amount *= command.GetDecimal("CaseForClientPercentage");
                    }

                    var result = new OpenActivitiesInformation
                    {
                        CaseNumber = command.GetString("CasesNumber"),
                        CaseName = command.GetString("CasesName"),
                        ClientName = clientName,
                        FirstActivity = command.GetDateTime("MinOfActivitiesDate"),
                        LastActivity = command.GetDateTime("MaxOfActivitiesDate"),
                        Duration = command.GetInteger("Duration"),
                        Amount = amount,
                        IsFixedFeeCase = isFixedFeeCase,
                        CaseOwnerId = command.GetGuid("CasesDefaultLawyerGUID"),
                    };

                    _openActivitiesDictionary.Add(result);
                }
            }

            // If every row has a null, empty or whitespace case number, the column is hidden and
            // its width goes to the name and client columns.
            _showColumnCaseNumber = _openActivitiesDictionary.Any(line => !string.IsNullOrWhiteSpace(line.CaseNumber));
        }

        protected override void GenerateDocument()
        {
            SetA4Landscape(_document);

            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
            _document.Blocks.Add(ReportParagraphs.Standard(DateTools.ToLongDutchDate(DateTime.Today, false)));

            // Sections are ordered by the owner's full name and are built from the chosen
            // employees, not from the query results.
            foreach (Employee caseOwner in Employees.TypedAnswer.OrderBy(lawyer => lawyer.FullName))
            {
                _document.Blocks.Add(ReportParagraphs.H1("Dossiereigenaar: " + caseOwner.FullName));
                if (_openActivitiesDictionary.Any(record => record.CaseOwnerId == caseOwner.Id))
                {
                    // The hourly table comes before the fixed-price table; each one is added only
                    // when it has rows, so an owner can end up with just one of the two.
                    AddOpenActivitiesTable(caseOwner.Id, false);
                    AddOpenActivitiesTable(caseOwner.Id, true);
                }
                else
                {
                    _document.Blocks.Add(ReportParagraphs.Standard("Geen dossiers gevonden."));
                }
            }
        }

        private Table CreateNewTable()
        {
            var caseNumberColumnWidth = 100;
            var columnWidth = 250;
            var table = new Table {CellSpacing = 0};
            var row = new TableRow();
            table.RowGroups.Add(new TableRowGroup());

            if (_showColumnCaseNumber)
            {
                table.Columns.Add(new TableColumn {Width = new GridLength(caseNumberColumnWidth)});
                row.Cells.Add(CreateHeaderCell("Dossiernr"));
            }
            else
            {
                // Without the case-number column, half of its 100 goes to each of the two wide
                // columns, so each becomes 250 + 50 = 300.
                columnWidth += caseNumberColumnWidth / 2;
                caseNumberColumnWidth = 0;
            }

            table.Columns.Add(new TableColumn {Width = new GridLength(columnWidth)});
            row.Cells.Add(CreateHeaderCell("Dossiernaam"));

            table.Columns.Add(new TableColumn {Width = new GridLength(columnWidth)});
            row.Cells.Add(CreateHeaderCell("Cliënt / Debiteur"));

            table.Columns.Add(new TableColumn {Width = new GridLength(100)});
            row.Cells.Add(CreateHeaderCell("Eerste tijdr."));

            table.Columns.Add(new TableColumn {Width = new GridLength(100)});
            row.Cells.Add(CreateHeaderCell("Laatste tijdr."));

            table.Columns.Add(new TableColumn {Width = new GridLength(75)});
            row.Cells.Add(CreateHeaderCell("Tijdsduur", true));

            table.Columns.Add(new TableColumn {Width = new GridLength(100)});
            row.Cells.Add(CreateHeaderCell("Bedrag", true));


            table.RowGroups[0].Rows.Add(row);

            table.CellSpacing = 0;
            return table;
        }

        /// <summary>
        /// Header cells get a bottom line; right alignment is used for the duration and amount
        /// headers, matching the right-aligned values below them.
        /// </summary>
        private TableCell CreateHeaderCell(string title, bool alignedRight = false)
        {
            TableCell result;
            if (alignedRight)
            {
                result = new TableCell(ReportParagraphs.StandardBoldAlignedRight(title));
            }
            else
            {
                result = new TableCell(ReportParagraphs.StandardBold(title));
            }

            Elements.SetBottomLine(result);
            return result;
        }

        /// <summary>
        /// The cell order here must match the header order in CreateNewTable, including the
        /// optional case-number cell.
        /// </summary>
        private TableRow CreateNewRow(OpenActivitiesInformation openActivitiesInformation)
        {
            var result = new TableRow();

            if (_showColumnCaseNumber)
            {
                result.Cells.Add(new TableCell(ReportParagraphs.Standard(openActivitiesInformation.CaseNumber)));
            }

            result.Cells.Add(new TableCell(ReportParagraphs.Standard(openActivitiesInformation.CaseName)));
            result.Cells.Add(new TableCell(ReportParagraphs.Standard(openActivitiesInformation.ClientName)));
            result.Cells.Add(
                new TableCell(ReportParagraphs.Standard(NorlaniaToStringConverter.DateToString(openActivitiesInformation.FirstActivity))));
            result.Cells.Add(
                new TableCell(ReportParagraphs.Standard(NorlaniaToStringConverter.DateToString(openActivitiesInformation.LastActivity))));
            result.Cells.Add(
                new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(openActivitiesInformation.Duration))));
            result.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(
                GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(openActivitiesInformation.Amount))));


            return result;
        }

        /// <summary>
        /// "Totaal" takes the first cell and empty cells pad the row, so the totals land under the
        /// duration and amount headers whether or not the case-number column is shown.
        /// </summary>
        private TableRow CreateTotalRow(IEnumerable<OpenActivitiesInformation> openActivities)
        {
            var result = new TableRow();

            // The argument is the lazy query built in AddOpenActivitiesTable, so each Sum
            // enumerates it again.
            var totalDuration = openActivities.Sum(openActivity => openActivity.Duration);
            var totalAmount = openActivities.Sum(openActivity => openActivity.Amount);

            result.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));
            if (_showColumnCaseNumber)
            {
                result.Cells.Add(new TableCell());
            }

            result.Cells.Add(new TableCell());
            result.Cells.Add(new TableCell());
            result.Cells.Add(new TableCell());
            result.Cells.Add(
                new TableCell(ReportParagraphs.StandardBoldAlignedRight(GlobalMethods.FormatDuration(totalDuration))));
            result.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(
                GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(totalAmount))));

            Elements.SetTopLine(result);
            return result;
        }


        /// <summary>
        /// Adds a subheading and a table only when the owner has rows of the requested fee type, so
        /// no empty table or stray heading is added.
        /// </summary>
        protected void AddOpenActivitiesTable(Guid caseOwnerId, bool fixedFee)
        {
            var subtitle = fixedFee ? "Op basis van vaste prijs" : "Op basis van uurtarief";

            // This filtered, ordered query is deferred and runs again for Any, for the row loop
            // and for both sums in the total row.
            var openActivities = _openActivitiesDictionary.Where(
                record => record.IsFixedFeeCase == fixedFee && record.CaseOwnerId == caseOwnerId)
                .OrderBy(record => record.CaseName);

            if (openActivities.Any())
            {
                _document.Blocks.Add(ReportParagraphs.H2(subtitle));

                Table result = CreateNewTable();

                foreach (var openActivity in openActivities)
                {
                    var rows = CreateNewRow(openActivity);
                    result.RowGroups[0].Rows.Add(rows);
                }


                result.RowGroups[0].Rows.Add(CreateTotalRow(openActivities));

                _document.Blocks.Add(result);
            }
        }
    }
}
