/*
 * Builds a landscape report of the minutes written per lawyer. The minutes are split into already
 * billed, still to bill, billable, non-billable and, as an option, internal (intake) minutes.
 * ReadData first loads the configured billable unit into a static field. It then fetches activity
 * durations for the chosen period and employees, summed per lawyer, case, rate factor, cancel flag
 * and billed value. GenerateDocument turns those rows into a totals table, one section per lawyer
 * and a legend, using RowData to derive every minute column and adding RowData values to form
 * totals. The static unit setting is read by RowData and by the legend, so ReadData must run
 * before GenerateDocument.
 */
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using UriosCommon;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    /// <summary>
    /// The four public questions drive both the query and the layout: the dates bound the
    /// activities, Employees limits the lawyers, and ShowInternalCases adds intake columns and
    /// tables.
    /// </summary>
    public class LawyersProductivity : ManagementReportAbstract
    {
        #region Fields

        /// <summary>
        /// Defaults to the first and last day of the current year; ReadData treats both bounds as
        /// inclusive.
        /// </summary>
        public ReportQuestion<System.DateTime> StartDate = new ReportQuestion<System.DateTime>() { Question = "Vanaf", Answer = new System.DateTime(System.DateTime.Today.Year, 1, 1), QuestionType = QuestionTypeEnum.Date };
        public ReportQuestion<System.DateTime> EndDate = new ReportQuestion<System.DateTime>() { Question = "Tot en met", Answer = new System.DateTime(System.DateTime.Today.Year, 12, 31), QuestionType = QuestionTypeEnum.Date };
        /// <summary>
        /// Only activities of these employees are read, and a selected employee with no activity in
        /// the period gets no section at all.
        /// </summary>
        public ReportQuestion<List<Employee>> Employees = new ReportQuestion<List<Employee>>() { Question = "Tijdschrijver(s)", QuestionType = QuestionTypeEnum.SelectEmployees };
        /// <summary>
        /// When true, intake minutes appear in the totals table in an extra 'Interne uren' column,
        /// and each lawyer also gets an intake table. When false, intake rows are dropped from the
        /// totals table altogether.
        /// </summary>
        public ReportQuestion<bool> ShowInternalCases = new ReportQuestion<bool>() { Question = "Toon ook interne dossiers", QuestionType = QuestionTypeEnum.YesNo };

        /// <summary>
        /// One query row holds the summed minutes of a lawyer's activities on one case that share
        /// the same rate factor, cancel flag and billed value. One lawyer and case can therefore
        /// yield several items.
        /// </summary>
        private class DurationByCaseAndLawyer
        {
            public System.Guid LawyerId;
            public System.Guid CaseId;
            public string CaseName;
            public string CaseNumber;
            public CaseType CaseType;
            public bool IsCancelled;
            /// <summary>
            /// Read from ActivitiesIsBilled as a decimal and used as a multiplier on Duration when
            /// computing already billed minutes.
            /// </summary>
            public decimal PercentageBilled;
            public decimal Factor;
            /// <summary>
            /// Minutes, taken from the SUM over the grouped activities.
            /// </summary>
            public int Duration;

            /// <summary>
            /// Example: CaseName "Huur" with CaseNumber "0042" gives "Huur (0042)", while a null or
            /// empty number gives just the name.
            /// </summary>
            public string CaseNameWithNumber
            {
                get
                {
                    if (string.IsNullOrEmpty(CaseNumber))
                    {
                        return CaseName;
                    }
                    return CaseName + " (" + CaseNumber + ")";
                }
            }


            /// <summary>
            /// Intake cases, cancelled activities and rows with a factor of zero or less are never
            /// billable.
            /// </summary>
            public bool Billable
            {
                get
                {
                    return Factor > 0 && CaseType != CaseType.IntakeCase && !IsCancelled;
                }
            }
        }

        /// <summary>
        /// Holds one entry per lawyer GUID, filled from the first query row seen for that lawyer.
        /// </summary>
        private class LawyerIdAndName
        {
            public System.Guid Id;
            public string Name;
            public string Code;

            /// <summary>
            /// Returns the Code if it has been filled, else the Name
            /// </summary>
            public string CodeOrName
            {
                // A code of only whitespace counts as not filled, so the name is returned in that
                // case.
                get
                {
                    if (!string.IsNullOrWhiteSpace(Code))
                    {
                        return Code;
                    }
                    return Name;
                }
            }
        }

        /// <summary>
        /// Holds the minute totals for one table row. The + operator sums only the five stored
        /// counts, and StillToBillMinutes and PercentageBillable are recomputed from the result. A
        /// total row's percentage is therefore total billable over total time, not an average of
        /// the row percentages.
        /// </summary>
        private class RowData
        {
            public int TotalMinutes { get; set; }
            public int BillableMinutes { get; set; }
            public int AlreadyBilledMinutes { get; set; }
            public int NonBillableMinutes { get; set; }
            public int InternalMinutes { get; set; }
            /// <summary>
            /// Example: 180 billable and 90 already billed leaves 90 still to bill.
            /// </summary>
            public int StillToBillMinutes => BillableMinutes - AlreadyBilledMinutes;
            /// <summary>
            /// A fraction, not a percent: 90 billable of 120 total gives 0.75, and a zero total
            /// yields 0 instead of dividing by zero.
            /// </summary>
            public decimal PercentageBillable => TotalMinutes > 0 ? (decimal)BillableMinutes / (decimal)TotalMinutes : 0;

            public static RowData operator +(RowData a, RowData b)
            {
                return new RowData
                {
                    AlreadyBilledMinutes = a.AlreadyBilledMinutes + b.AlreadyBilledMinutes,
                    BillableMinutes = a.BillableMinutes + b.BillableMinutes,
                    NonBillableMinutes = a.NonBillableMinutes + b.NonBillableMinutes,
                    InternalMinutes = a.InternalMinutes + b.InternalMinutes,
                    TotalMinutes = a.TotalMinutes + b.TotalMinutes
                };
            }

            /// <summary>
            /// Empty starting value for accumulating totals with +.
            /// </summary>
            public RowData()
            {
            }

            /// <summary>
            /// Each helper enumerates activities again, so a deferred LINQ query passed in is
            /// evaluated once per helper call.
            /// </summary>
            public RowData(IEnumerable<DurationByCaseAndLawyer> activities)
            {
                AlreadyBilledMinutes = CalculateAlreadyBilledMinutes(activities);
                BillableMinutes = CalculateBillableMinutes(activities);
                NonBillableMinutes = CalculateNonBillableMinutes(activities);
                InternalMinutes = CalculateInternalMinutes(activities);
                TotalMinutes = CalculateTotalMinutes(activities);
            }

            /// <summary>
            /// Keeps only the rows for which Billable holds.
            /// </summary>
            private static IEnumerable<DurationByCaseAndLawyer> GetBillableActivities(IEnumerable<DurationByCaseAndLawyer> activities)
            {
                return activities.Where(data => data.CaseType != CaseType.IntakeCase && data.Billable);
            }

            /// <summary>
            /// Each row contributes Duration times PercentageBilled, also multiplied by Factor in
            /// BillableTime mode, and the sum is truncated to int once at the end. Example: 120
            /// minutes with PercentageBilled 0.5 and Factor 1.5 gives 90 in BillableTime mode and
            /// 60 in Duration mode.
            /// </summary>
            private static int CalculateAlreadyBilledMinutes(IEnumerable<DurationByCaseAndLawyer> activities)
            {
                return (int)GetBillableActivities(activities).Sum(data => ((decimal)data.Duration * data.PercentageBilled * (_timeBillableUnit == TimeBillableUnit.BillableTime ? data.Factor : 1m)));
            }

            /// <summary>
            /// In BillableTime mode a row counts Duration times Factor, truncated after summing;
            /// otherwise it counts its plain Duration. Example: 100 minutes at factor 0.8 gives 80
            /// or 100 respectively.
            /// </summary>
            private static int CalculateBillableMinutes(IEnumerable<DurationByCaseAndLawyer> activities)
            {
                if (_timeBillableUnit == TimeBillableUnit.BillableTime)
                {
                    return (int)GetBillableActivities(activities).Sum(data => (decimal)data.Duration * data.Factor);
                }

                return GetBillableActivities(activities).Sum(data => data.Duration);
            }

            /// <summary>
            /// Derived as the remainder that is neither internal nor billable: cancelled rows,
            /// factor-zero rows and, in BillableTime mode, the part removed by the factor. Example:
            /// total 100, internal 0 and billable 80 gives 20.
            /// </summary>
            private static int CalculateNonBillableMinutes(IEnumerable<DurationByCaseAndLawyer> activities)
            {
                return CalculateTotalMinutes(activities) - CalculateInternalMinutes(activities) - CalculateBillableMinutes(activities);
            }

            /// <summary>
            /// Internal means intake cases here, and these minutes are kept out of both billable
            /// and non-billable.
            /// </summary>
            private static int CalculateInternalMinutes(IEnumerable<DurationByCaseAndLawyer> activities)
            {
                return activities.Where(data => data.CaseType == CaseType.IntakeCase).Sum(data => data.Duration);
            }

            private static int CalculateTotalMinutes(IEnumerable<DurationByCaseAndLawyer> activities)
            {
                return activities.Sum(data => data.Duration);
            }
        }

        /// <summary>
        /// Static, so the value read by the latest ReadData is shared by every instance and by the
        /// static RowData helpers. It stays Duration until ReadData runs.
        /// </summary>
        private static TimeBillableUnit _timeBillableUnit = TimeBillableUnit.Duration;
        /// <summary>
        /// Both lists are rebuilt by ReadData, and the document builders only read them.
        /// </summary>
        private List<DurationByCaseAndLawyer> _durationsByCaseAndLawyer;
        private List<LawyerIdAndName> _lawyers;
        /// <summary>
        /// Width of every number column; it is also subtracted per column when sizing the first
        /// column.
        /// </summary>
        private const double _pxDurationColumnWidth = 100; // in pixels
        /// <summary>
        /// Floor for the first column's width, and also the fixed amount subtracted from the page
        /// width before the number columns.
        /// </summary>
        private const double _pxMinimumWidthFirstColumn = 200;

        #endregion Fields

        /// <summary>
        /// Sets the title and the order in which the questions are handed to the base report.
        /// </summary>
        public LawyersProductivity()
        {
            _title = "Uren: Declarabel / niet-declarabel per tijdschrijver per dossier";
            _questions = new List<ReportQuestion> { StartDate, EndDate, ShowInternalCases, Employees };
        }

        /// <summary>
        /// Resets both lists and the static unit setting that all later calculations use.
        /// </summary>
        protected override void ReadData()
        {
            // Lees declarabele eenheid uit de configuratie
            _timeBillableUnit = (TimeBillableUnit)Configuration.Instance.GetSettingAsInteger("ActivityBillableTimeUnit", (int)TimeBillableUnit.Duration);

            // Ids of the selected employees, used to restrict the query to their activities.
            var selectedEmployeeGuids = Employees.TypedAnswer.Select(employee => employee.Id);

            _durationsByCaseAndLawyer = new List<DurationByCaseAndLawyer>();
            _lawyers = new List<LawyerIdAndName>();

            using (IDbSelectCommand command = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                // The three tables are joined through the two column-equality conditions added
                // below.
                command.TableName = "Activities,Cases,Lawyers";
                command.AddField("LawyersCode");
                command.AddField("LawyersName");
                command.AddField("LawyersGUID");
                command.AddField("CasesGUID");
                command.AddField("CasesNumber");
                command.AddField("CasesName");
                command.AddField("CasesType");
                command.AddField("ActivitiesRateFactor");
                command.AddField("ActivitiesIsCanceled");
                command.AddField("ActivitiesIsBilled");
                // Groups by every field added so far. Because factor, cancel flag and billed value
                // are part of the key, the billable and billed parts stay separable after summing.
                command.AddGroupByFields();
                command.AddSum("ActivitiesDuration");
                command.Where.AddWhere("ActivitiesCaseGUID=CasesGUID");
                command.Where.AddWhere("ActivitiesLawyerGUID=LawyersGUID");
                // Both date bounds are inclusive.
                command.Where.AddWhere("ActivitiesDate", StartDate.TypedAnswer, DbFieldComparer.GreaterOrEqual);
                command.Where.AddWhere("ActivitiesDate", EndDate.TypedAnswer, DbFieldComparer.SmallerOrEqual);
                // Deleted activities are left out.
                command.Where.AddWhere("ActivitiesIsDeleted", false);
                command.Where.AddWhere("ActivitiesLawyerGUID", selectedEmployeeGuids);
                command.Execute();

                while (command.Read())
                {
                    var lawyerId = command.GetGuid("LawyersGUID");

                    // The case type arrives as an integer and is cast to CaseType; the summed
                    // duration is read under the SumOf-prefixed name.
                    var item = new DurationByCaseAndLawyer
                    {
                        LawyerId = lawyerId,
                        CaseId = command.GetGuid("CasesGUID"),
                        CaseName = command.GetString("CasesName"),
                        CaseNumber = command.GetString("CasesNumber"),
                        CaseType = (CaseType)command.GetInteger("CasesType"),
                        Factor = command.GetDecimal("ActivitiesRateFactor"),
                        IsCancelled = command.GetBoolean("ActivitiesIsCanceled"),
                        PercentageBilled = command.GetDecimal("ActivitiesIsBilled"),
                        Duration = command.GetInteger("SumOfActivitiesDuration")
                    };

                    _durationsByCaseAndLawyer.Add(item);

                    // Adds each lawyer only once, so the name and code come from that lawyer's
                    // first row.
                    if (!_lawyers.Any(lawyer => lawyer.Id == lawyerId))
                    {
                        _lawyers.Add(new LawyerIdAndName { Id = lawyerId, Name = command.GetString("LawyersName"), Code = command.GetString("LawyersCode") });
                    }
                }
            }
        }

        /// <summary>
        /// Adds blocks in this order: title, period, overall totals, one section per lawyer sorted
        /// by name, then the legend.
        /// </summary>
        protected override void GenerateDocument()
        {
            // The page width set here feeds the first-column calculation in CreateNewTable, so it
            // must be set before any table is built.
            SetA4Landscape(_document);
            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
            _document.Blocks.Add(CreatePeriodParagraph(StartDate.TypedAnswer, EndDate.TypedAnswer));

            // Totalen over alle tijdschrijvers
            AddTotalsTable();

            // Een tabel met totalen per dossier en tijdschrijver
            foreach (var lawyer in _lawyers.OrderBy(lawyer => lawyer.Name))
            {
                AddLawyerTable(lawyer);
            }

            AddLegenda();
        }

        /// <summary>
        /// Adds one row per lawyer, in the order lawyers first appear in the query results,
        /// followed by a caption footer and the grand total.
        /// </summary>
        private void AddTotalsTable()
        {
            AddH1("Totaal");

            bool addColumnInternalCases = ShowInternalCases.TypedAnswer;
            var table = CreateNewTable("Tijdschrijver", addColumnInternalCases);
            var totalRowData = new RowData();

            foreach (var lawyerId in _durationsByCaseAndLawyer.Select(data => data.LawyerId).Distinct())
            {
                // Without the internal column, intake rows are filtered out here, so they count in
                // neither Internal nor Total.
                var durationsForLawyer = _durationsByCaseAndLawyer.Where(data => data.LawyerId == lawyerId && (addColumnInternalCases || data.CaseType != CaseType.IntakeCase));
                var rowData = GetRowData(durationsForLawyer);
                // Accumulates with the + operator, so the grand total sums the stored counts.
                totalRowData += rowData;
                // ReadData keeps one entry per id, so Single finds exactly one match; the row
                // shows the name, not the code.
                AddDataRow(table, _lawyers.Single(lawyer => lawyer.Id == lawyerId).Name, rowData, addColumnInternalCases);
            }

            AddTotalRow(table, totalRowData, addColumnInternalCases);

            _document.Blocks.Add(table);
        }

        /// <summary>
        /// Builds a lawyer's section. The table of non-intake cases always gets a total row, even
        /// when it has no cases. When internal cases are shown, an intake table is added only if it
        /// holds at least one case.
        /// </summary>
        private void AddLawyerTable(LawyerIdAndName lawyer)
        {
            AddH1("Tijdschrijver: " + lawyer.Name);
            var tableFormales = CreateNewTable("Dossier"); // Tabel voor de andere verschillende dossiers, niet intake
            var totalFormalesRowData = new RowData();
            // Data voor formale dossiers
            foreach (var caseId in _durationsByCaseAndLawyer.Where(data => data.LawyerId == lawyer.Id).Where(data => data.CaseType != CaseType.IntakeCase).OrderBy(data => data.CaseName).Select(data => data.CaseId).Distinct())
            {
                // All rows for this lawyer and case, including those that differ in factor, cancel
                // flag or billed value, are combined into one table row.
                var durationsForLawyerAndCase = _durationsByCaseAndLawyer.Where(data => data.CaseId == caseId && data.LawyerId == lawyer.Id);
                var rowData = GetRowData(durationsForLawyerAndCase);
                totalFormalesRowData += rowData;
                // The label is taken from the first matching row.
                AddDataRow(tableFormales, durationsForLawyerAndCase.First().CaseNameWithNumber, rowData);
            }
            AddTotalRow(tableFormales, totalFormalesRowData);
            _document.Blocks.Add(tableFormales);

            // Intake dossiers wordt hieronder apart...
            if (ShowInternalCases.TypedAnswer)
            {
                var tableIntakes = CreateNewInternalTable("Dossier");
                // Intake minutes are summed as plain durations, with no factor or cancel handling.
                var totalMinutes = 0;
                // Data voor intake dossiers
                foreach (var caseId in _durationsByCaseAndLawyer.Where(data => data.LawyerId == lawyer.Id).Where(data => data.CaseType == CaseType.IntakeCase).OrderBy(data => data.CaseName).Select(data => data.CaseId).Distinct())
                {
                    var dataRow = new TableRow();
                    var durationsForLawyerAndCase = _durationsByCaseAndLawyer.Where(data => data.CaseId == caseId && data.LawyerId == lawyer.Id);
                    var internalMinutes = durationsForLawyerAndCase.Sum(data => data.Duration);
                    totalMinutes += internalMinutes;

                    dataRow.Cells.Add(new TableCell(ReportParagraphs.Standard(durationsForLawyerAndCase.First().CaseNameWithNumber)));
                    dataRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(internalMinutes))));
                    tableIntakes.RowGroups[0].Rows.Add(dataRow);
                }

                // Row 0 is the header, so more than one row means at least one intake case;
                // otherwise the intake table is left out of the document.
                if (tableIntakes.RowGroups[0].Rows.Count > 1)
                {
                    tableIntakes.RowGroups[0].Rows.Add(CreateInternalFooterRow());
                    var dataRow = new TableRow();
                    dataRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));
                    dataRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(totalMinutes))));
                    tableIntakes.RowGroups[0].Rows.Add(dataRow);
                    _document.Blocks.Add(tableIntakes);
                }
            }
        }

        /// <summary>
        /// All calculation happens in the RowData constructor.
        /// </summary>
        private RowData GetRowData(IEnumerable<DurationByCaseAndLawyer> activities)
        {
            return new RowData(activities);
        }

        /// <summary>
        /// Repeats the column captions in a footer row, then adds the 'Totaal' data row.
        /// addColumnInternalCases must match the table's own setting so the cell counts line up.
        /// </summary>
        private void AddTotalRow(Table table, RowData rowData, bool addColumnInternalCases = false)
        {

            table.RowGroups[0].Rows.Add(CreateFooterRow(addColumnInternalCases));
            AddDataRow(table, "Totaal", rowData, addColumnInternalCases);
        }

        /// <summary>
        /// Cell order must match the columns of CreateNewTable and CreateFooterRow: description,
        /// billed, still to bill, billable, non-billable, optional internal, total, then
        /// percentage.
        /// </summary>
        private static void AddDataRow(Table table, string description, RowData rowData, bool addColumnInternalCases = false)
        {
            // Data
            var dataRow = new TableRow();
            dataRow.Cells.Add(new TableCell(ReportParagraphs.Standard(description)));
            dataRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(rowData.AlreadyBilledMinutes))));
            dataRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(rowData.StillToBillMinutes))));
            dataRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(rowData.BillableMinutes))));
            dataRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(rowData.NonBillableMinutes))));
            if (addColumnInternalCases)
            {
                dataRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(rowData.InternalMinutes))));
            }
            dataRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(rowData.TotalMinutes))));
            dataRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.PercentageWithoutDecimalsToPrintableString(rowData.PercentageBillable))));

            table.RowGroups[0].Rows.Add(dataRow);
        }

        /// <summary>
        /// Explains each column. The billable definitions depend on the unit read in ReadData, and
        /// stay empty strings for any other unit value.
        /// </summary>
        private void AddLegenda()
        {
            _document.Blocks.Add(ReportParagraphs.H1("Legenda kolommen"));

            var table = CreateLegendaTable(100);

            var durationDefinitionMinusCancelled = string.Empty;
            var durationDefinitionCancelled = string.Empty;
            if (_timeBillableUnit == TimeBillableUnit.Duration)
            {
                durationDefinitionMinusCancelled = "Onder declarabel wordt verstaan alle tijdregels met een factor groter dan nul die niet geannuleerd zijn.";
                durationDefinitionCancelled = "Onder niet-declarabel wordt verstaan alle tijdregels met factor nul of die geannuleerd zijn.";
            }
            else if (_timeBillableUnit == TimeBillableUnit.BillableTime)
            {
                durationDefinitionMinusCancelled = "Onder declarabel wordt verstaan de tijd die is ingevoerd in het veld 'Declarabele tijd' bij niet geannuleerde tijdregels.";
                durationDefinitionCancelled = "Onder niet-declarabel wordt verstaan de tijd die geannuleerd is of het verschil tussen 'Tijdsduur' en 'Declarabele tijd'.";
            }

            // ToLongDateString formats the period dates in the current culture's long date
            // pattern.
            table.RowGroups[0].Rows.Add(CreateLegendaRow("Periode", "Alle uren in dit rapport zijn gebaseerd op tijdregels in de periode " + StartDate.TypedAnswer.ToLongDateString() + " tot en met " + EndDate.TypedAnswer.ToLongDateString() + "."));
            table.RowGroups[0].Rows.Add(CreateLegendaRow("Gedeclareerd", "Totaal declarabele uren in dit dossier dat inmiddels gedeclareerd is."));
            table.RowGroups[0].Rows.Add(CreateLegendaRow("Nog te declareren", "Totaal declarabele uren in dit dossier dat nog niet gedeclareerd is."));
            table.RowGroups[0].Rows.Add(CreateLegendaRow("Totaal declarabel", "Totaal declarabele uren in dit dossier. " + durationDefinitionMinusCancelled));
            table.RowGroups[0].Rows.Add(CreateLegendaRow("Niet-declarabel", "Totaal niet-declarabele uren in dit dossier. " + durationDefinitionCancelled));
            table.RowGroups[0].Rows.Add(CreateLegendaRow("Totaal", "Totaal tijd in dit dossier."));
            table.RowGroups[0].Rows.Add(CreateLegendaRow("Declarabel", "Percentage declarabel in dit dossier. Dit is 'Totaal declarabel' gedeeld door 'Totaal'."));

            _document.Blocks.Add(table);
        }

        /// <summary>
        /// The header row goes into row group 0, and every later row is added to that same group.
        /// Example for a page width of 1100: six number columns leave 1100 - 200 - 600 = 300 for
        /// the first column, seven leave 200, and any lower result is raised to the 200 floor.
        /// </summary>
        private Table CreateNewTable(string descriptionCaption, bool addColumnInternalCases = false)
        {
            var durationColumnWidth = new System.Windows.GridLength(_pxDurationColumnWidth);
            var numberColumnCount = addColumnInternalCases ? 7 : 6;
            var calculatedWidth = _document.PageWidth - _pxMinimumWidthFirstColumn - numberColumnCount * _pxDurationColumnWidth;
            if (calculatedWidth < _pxMinimumWidthFirstColumn)
            {
                calculatedWidth = _pxMinimumWidthFirstColumn;
            }
            var firstColumnWidth = new System.Windows.GridLength(calculatedWidth);

            var table = new Table { CellSpacing = 0 };
            var headerRow = new TableRow();
            // The row group must exist before callers add rows through RowGroups[0].
            table.RowGroups.Add(new TableRowGroup());

            table.Columns.Add(new TableColumn { Width = firstColumnWidth });
            headerRow.Cells.Add(CreateHeaderCell(descriptionCaption));
            table.Columns.Add(new TableColumn { Width = durationColumnWidth });
            headerRow.Cells.Add(CreateHeaderCell("Gedeclareerd", true));
            table.Columns.Add(new TableColumn { Width = durationColumnWidth });
            headerRow.Cells.Add(CreateHeaderCell("Nog te declareren", true));
            table.Columns.Add(new TableColumn { Width = durationColumnWidth });
            headerRow.Cells.Add(CreateHeaderCell("Totaal declarabel", true));
            table.Columns.Add(new TableColumn { Width = durationColumnWidth });
            headerRow.Cells.Add(CreateHeaderCell("Niet-declarabel", true));
            if (addColumnInternalCases)
            {
                table.Columns.Add(new TableColumn { Width = durationColumnWidth });
                headerRow.Cells.Add(CreateHeaderCell("Interne uren", true));
            }
            table.Columns.Add(new TableColumn { Width = durationColumnWidth });
            headerRow.Cells.Add(CreateHeaderCell("Totaal", true));
            table.Columns.Add(new TableColumn { Width = durationColumnWidth });
            headerRow.Cells.Add(CreateHeaderCell("Declarabel", true));

            table.RowGroups[0].Rows.Add(headerRow);

            table.CellSpacing = 0;

            return table;
        }

        /// <summary>
        /// Two-column variant for intake cases. With one number column, a page width of 1100 gives
        /// the first column 1100 - 200 - 100 = 800.
        /// </summary>
        private Table CreateNewInternalTable(string descriptionCaption)
        {
            var durationColumnWidth = new System.Windows.GridLength(_pxDurationColumnWidth);
            var numberColumnCount = 1;
            var calculatedWidth = _document.PageWidth - _pxMinimumWidthFirstColumn - numberColumnCount * _pxDurationColumnWidth;
            if (calculatedWidth < _pxMinimumWidthFirstColumn)
            {
                calculatedWidth = _pxMinimumWidthFirstColumn;
            }
            var firstColumnWidth = new System.Windows.GridLength(calculatedWidth);

            var table = new Table { CellSpacing = 0 };
            var headerRow = new TableRow();
            table.RowGroups.Add(new TableRowGroup());

            table.Columns.Add(new TableColumn { Width = firstColumnWidth });
            headerRow.Cells.Add(CreateHeaderCell(descriptionCaption));
            table.Columns.Add(new TableColumn { Width = durationColumnWidth });
            headerRow.Cells.Add(CreateHeaderCell("Interne uren", true));

            table.RowGroups[0].Rows.Add(headerRow);

            table.CellSpacing = 0;

            return table;
        }

        /// <summary>
        /// The first cell is left empty so the captions sit above the number cells of the total row
        /// that follows.
        /// </summary>
        private TableRow CreateFooterRow(bool addColumnInternalCases = false)
        {
            var footerRow = new TableRow();
            footerRow.Cells.Add(new TableCell());
            footerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Gedeclareerd")));
            footerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Nog te declareren")));
            footerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Totaal declarabel")));
            footerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Niet-declarabel")));
            if (addColumnInternalCases)
            {
                footerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Interne uren")));
            }
            footerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Totaal")));
            footerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Declarabel")));

            IxdeRel.WpfDocument.Elements.SetTopLine(footerRow);

            return footerRow;
        }

        /// <summary>
        /// Same footer layout for the two-column intake table.
        /// </summary>
        private TableRow CreateInternalFooterRow()
        {
            var footerRow = new TableRow
            {
                Cells =
                {
                    new TableCell(),
                    new TableCell(ReportParagraphs.StandardBoldAlignedRight("Interne uren"))
                }
            };

            IxdeRel.WpfDocument.Elements.SetTopLine(footerRow);

            return footerRow;
        }

        /// <summary>
        /// Lawyers ordered by code, or by name where the code is blank.
        /// </summary>
        private IEnumerable<LawyerIdAndName> SortedLawyers
        {
            get
            {
                return _lawyers.OrderBy(lawyer => lawyer.CodeOrName);
            }
        }
    }
}
