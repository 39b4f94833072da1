/*
 * Reports, per subscription case, the total activity time in the current and the previous
 * subscription period compared with the minutes in the fee policy's bundle. ReadData builds one
 * CaseWithHoursPerPeriod per non-deleted case with a subscription fee policy. It fills each record
 * in three passes: database fields first, then periods from SubscriptionsCalculator based on the
 * subscription start date, then two summed duration queries per case. GenerateDocument groups the
 * records into separate landscape tables for yearly, quarterly and monthly policies. Each row
 * shows both periods side by side with the bundle and any time over the bundle.
 */
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.Modules.Subscriptions;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    /// <summary>
    /// Takes no questions, so the report always covers all subscription cases found at read time.
    /// </summary>
    public class SubscriptionHours : ManagementReportAbstract
    {
        /// <summary>
        /// One report row; its fields are set step by step by ReadCaseData,
        /// EnrichCaseDataWithPeriods and ReadTotalHoursPerPeriod, so it is only complete after
        /// ReadData has finished.
        /// </summary>
        internal class CaseWithHoursPerPeriod
        {
            public Guid CaseId;
            public string CaseNumber;
            public string CaseName;
            public Guid FeePolicyId;
            public FeePolicyType FeePolicyType;
            public DateTime StartDateSubscription;

            public int MinutesPreviousPeriod;
            public int MinutesCurrentPeriod;

            public Period CurrentPeriod;
            public Period PreviousPeriod;

            /// <summary>
            /// Looked up in FeePolicyCache on every access, which happens four times per table row;
            /// a value of zero or less is shown as unlimited by FormatBundle.
            /// </summary>
            public int MinutesInBundle
            {
                get
                {
                    return FeePolicyCache.Instance.GetFeePolicyById(FeePolicyId).BundleMinutes;
                }
            }
        }


        /// <summary>
        /// Filled by ReadData and read by GenerateDocument, which filters it per policy type.
        /// </summary>
        private List<CaseWithHoursPerPeriod> _casesWithHoursPerPeriod;

        public SubscriptionHours()
        {
            _title = "Abonnement: Uren per dossier";
            _description = "Dit rapport toont totaal uren per dossier in de huidige en voorgaande periode.";
            _questions = new List<ReportQuestion>();
        }


        protected override void GenerateDocument()
        {
            // The eleven columns add up to 1020 units of width, and the page is set to landscape
            // before any content is added.
            BaseReport.SetA4Landscape(_document);

            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));

            // Tables follow in yearly, quarterly, monthly order; a type with no cases produces
            // neither heading nor table, and records of any other type are read but never shown.
            AddCasesWithHoursTableForPolicyType(FeePolicyType.YearlySubscription);
            AddCasesWithHoursTableForPolicyType(FeePolicyType.QuarterlySubscription);
            AddCasesWithHoursTableForPolicyType(FeePolicyType.MonthlySubscription);
        }

        private void AddCasesWithHoursTableForPolicyType(FeePolicyType policyType)
        {
            // Within a type, rows are ordered by the start of the current period and then by case
            // number.
            var casesForType = _casesWithHoursPerPeriod.Where(record => record.FeePolicyType == policyType)
                                                       .OrderBy(record => record.CurrentPeriod.StartDate)
                                                       .ThenBy(record => record.CaseNumber);
            if (!casesForType.Any())
            {
                return;
            }

            _document.Blocks.Add(ReportParagraphs.H1(GetTitle(policyType)));

            var table = CreateNewTable();

            foreach (var record in casesForType)
            {
                AddCaseToTable(table, record);
            }

            // Voor visuele netheid:
            var lastRow = table.RowGroups[0].Rows.Last();
            // casesForType is non-empty at this point, so the last row is a data row and receives
            // the closing line.
            Elements.SetBottomLine(lastRow);

            _document.Blocks.Add(table);
        }

        /// <summary>
        /// Cells must match the eleven columns of CreateNewTable in count and order: the case
        /// number and name, four previous-period cells, an empty spacer, then four current-period
        /// cells.
        /// </summary>
        private void AddCaseToTable(Table table, CaseWithHoursPerPeriod record)
        {
            var row = new TableRow();
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(record.CaseNumber)));
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(record.CaseName)));

            row.Cells.Add(new TableCell(ReportParagraphs.Standard(FormatPeriod(record.PreviousPeriod))));
            row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(FormatDuration(record.MinutesPreviousPeriod))));
            row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(FormatBundle(record.MinutesInBundle))));
            // For example, 600 minutes against a 480-minute bundle shows 120 minutes outside the
            // bundle, while 400 minutes leaves the cell empty.
            row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(FormatOutsideBundle(record.MinutesPreviousPeriod, record.MinutesInBundle))));  
            // Empty cell for the narrow 20-wide spacer column between the two periods.
            row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight("")));

            row.Cells.Add(new TableCell(ReportParagraphs.Standard(FormatPeriod(record.CurrentPeriod))));
            row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(FormatDuration(record.MinutesCurrentPeriod))));
            row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(FormatBundle(record.MinutesInBundle))));
            row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(FormatOutsideBundle(record.MinutesCurrentPeriod, record.MinutesInBundle))));

            table.RowGroups[0].Rows.Add(row);
        }      

        /// <summary>
        /// Creates the table with one row group, whose first row is the bold header; AddCaseToTable
        /// appends data rows to that same group.
        /// </summary>
        private Table CreateNewTable()
        {
            var table = new Table { CellSpacing = 0 };
            var headerRow = new TableRow();

            table.RowGroups.Add(new TableRowGroup());

            table.Columns.Add(new TableColumn { Width = new GridLength(100) });
            headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Dossiernr")));

            table.Columns.Add(new TableColumn { Width = new GridLength(240) });
            headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Dossiernaam")));

            table.Columns.Add(new TableColumn { Width = new GridLength(150) });
            headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Vorige periode")));
           
            table.Columns.Add(new TableColumn { Width = new GridLength(60) });
            headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Totaal")));

            table.Columns.Add(new TableColumn { Width = new GridLength(60) });
            headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Bundel")));

            table.Columns.Add(new TableColumn { Width = new GridLength(60) });
            headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Buiten bundel")));

            table.Columns.Add(new TableColumn { Width = new GridLength(20) });
            headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("")));

            table.Columns.Add(new TableColumn { Width = new GridLength(150) });
            headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Huidige periode")));

            table.Columns.Add(new TableColumn { Width = new GridLength(60) });
            headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Totaal")));

            table.Columns.Add(new TableColumn { Width = new GridLength(60) });
            headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Bundel")));

            table.Columns.Add(new TableColumn { Width = new GridLength(60) });
            headerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Buiten bundel")));

            // The header gets a bottom line to separate it from the data rows.
            Elements.SetBottomLine(headerRow);
            table.RowGroups[0].Rows.Add(headerRow);
            table.CellSpacing = 0;
            return table;
        }


        /// <summary>
        /// The order matters: periods need the start date and fee policy type read first, and the
        /// duration queries need the periods.
        /// </summary>
        protected override void ReadData()
        {
            _casesWithHoursPerPeriod = new List<CaseWithHoursPerPeriod>();

            ReadCaseData();
            EnrichCaseDataWithPeriods();
            ReadTotalHoursPerPeriod();
        }

        private void ReadCaseData()
        {
            // The command is disposed after all rows have been read into the list.
            using (var selectCmd = GetSelectSubscriptionCasesWithFeePolicy())
            {
                selectCmd.Execute();
                while (selectCmd.Read())
                {
                    var record = ReadRecordFromSelect(selectCmd);
                    _casesWithHoursPerPeriod.Add(record);
                }
            }
        }

        private IDbSelectCommand GetSelectSubscriptionCasesWithFeePolicy()
        {
            var selectCmd = DataCommandFactory.Instance.GetSelectDataCommand();
            selectCmd.TableName = "Cases";
            selectCmd.AddField("CasesGUID");
            selectCmd.AddField("CasesNumber");
            selectCmd.AddField("CasesName");
            selectCmd.AddField("CasesStartDateSubscription");
            selectCmd.AddField("CasesFeePolicyGUID");
            selectCmd.AddField("FeePoliciesType");                        
            // The inner join drops cases whose fee policy GUID has no matching fee policy.
            selectCmd.AddInnerJoin("FeePolicies", "FeePoliciesGUID",
                                   "CasesFeePolicyGUID");
            selectCmd.Where.AddWhere("CasesIsDeleted", false);
            selectCmd.Where.AddWhere("FeePoliciesType", FeePolicyType.Subscriptions); // Abonnementen: Jaar, kwartaal of maand

            return selectCmd;
        }

        private CaseWithHoursPerPeriod ReadRecordFromSelect(IDbSelectCommand selectCmd)
        {
            return new CaseWithHoursPerPeriod
            {
                CaseId = selectCmd.GetGuid("CasesGUID"),
                CaseName = selectCmd.GetString("CasesName"),
                CaseNumber = selectCmd.GetString("CasesNumber"),
                StartDateSubscription = selectCmd.GetDateTime("CasesStartDateSubscription"),
                FeePolicyId = selectCmd.GetGuid("CasesFeePolicyGUID"),
                FeePolicyType = FeePolicyType.GetByDbValue(selectCmd.GetInteger("FeePoliciesType")),
            };
        }

        private void EnrichCaseDataWithPeriods()
        {
            var calculator = new SubscriptionsCalculator();
            foreach (var record in _casesWithHoursPerPeriod)
            {
                // Both periods are derived only from the policy type and the subscription start
                // date.
                record.CurrentPeriod = calculator.GetCurrentPeriod(record.FeePolicyType, record.StartDateSubscription);
                record.PreviousPeriod = calculator.GetPreviousPeriod(record.FeePolicyType, record.StartDateSubscription);
            }
        }

        private void ReadTotalHoursPerPeriod()
        {
            foreach (var record in _casesWithHoursPerPeriod)
            {
                ReadTotalHoursPerPeriod(record);
            }
        }

        private void ReadTotalHoursPerPeriod(CaseWithHoursPerPeriod record)
        {
            // Each case costs two extra queries, one per period.
            record.MinutesCurrentPeriod = GetTotalDurationForPeriod(record.CaseId, record.CurrentPeriod);
            record.MinutesPreviousPeriod = GetTotalDurationForPeriod(record.CaseId, record.PreviousPeriod);
        }       

        private int GetTotalDurationForPeriod(Guid caseId, Period period)
        {
            using (var selectCmd = GetSelectTotalDurationForPeriod(caseId, period))
            {
                // The summed durations are returned as an integer and stored as minutes on the
                // record.
                return selectCmd.ReadScalarAsInteger();                
            }
        }

        private IDbSelectCommand GetSelectTotalDurationForPeriod(Guid caseId, Period period)
        {
            var selectCmd = DataCommandFactory.Instance.GetSelectDataCommand();
            selectCmd.TableName = "Activities";
            selectCmd.AddSum("ActivitiesDuration"); 
            selectCmd.Where.AddWhere("ActivitiesIsDeleted", false);
            selectCmd.Where.AddWhere("ActivitiesCaseGUID", caseId);
            // Only activities of this case dated within the period's start and end count toward
            // the sum.
            selectCmd.Where.AddWhereBetween("ActivitiesDate", period.StartDate, period.EndDate);
            return selectCmd;
        }

        private string GetTitle(FeePolicyType policyType)
        {
            if (policyType == FeePolicyType.YearlySubscription)
            {
                return "Jaarabonnementen";
            }
            if (policyType == FeePolicyType.QuarterlySubscription)
            {
                return "Kwartaalabonnementen";
            }
            if (policyType == FeePolicyType.MonthlySubscription)
            {
                return "Maandabonnementen";
            }
            // Only reached for a policy type other than the three that GenerateDocument passes.
            throw new ArgumentException("SubscriptionHours.GetTitle: Unexpected FeePolicyType.");
        }

        private string FormatPeriod(Period period)
        {
            // Both dates use a two-digit day, month and year, joined by t/m.
            return period.StartDate.ToString("dd-MM-yy") + " t/m " + period.EndDate.ToString("dd-MM-yy");
        }

        private string FormatDuration(int duration)
        {
            return GlobalMethods.FormatDuration(duration);
        }

        private string FormatBundle(int bundle)
        {
            // A bundle of zero or less prints the infinity sign instead of a duration.
            if (bundle <= 0)
            {
                return "∞";
            }

            return FormatDuration(bundle);
        }

        private string FormatOutsideBundle(int minutes, int bundle)
        {
            // Nothing is shown outside the bundle when the bundle is unlimited or the minutes stay
            // within it; an exact match, such as 480 minutes used against a 480-minute bundle,
            // also gives an empty cell.
            if ((bundle <= 0) || (minutes <= bundle))
            {
                return "";
            }

            return FormatDuration(minutes - bundle); // Buiten bundel
        }
    }
}
