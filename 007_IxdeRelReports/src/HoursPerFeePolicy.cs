/*
 * Builds a yearly report of activity hours per fee policy, with a column for each month and a
 * total column. ReadData runs one joined query for the chosen year and groups the rows in memory
 * into per-policy, per-month sums. GenerateDocument then reads that grouped list to lay out an A4
 * landscape document. The document has a title, the period from January 1 to December 31, and one
 * table. The table has a header row, one row per fee policy and a bold total row. GenerateDocument
 * depends on ReadData having filled _activitiesPerFeePolicy first; a null field would throw in its
 * foreach.
 */
namespace IxdeRel.Reports
{
    using Norlania.BusinessLogic;
    using Norlania.DataAccess.DataCommands;
    using Norlania.Library.DataTypes;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Documents;
    using UriosCommon;
    using IxdeRel.Utilities;
    using IxdeRel.WpfDocument;

    public class HoursPerFeePolicy : ManagementReportAbstract
    {
        public ReportQuestion<int> YearNumber;

        private IEnumerable<ActivitiesPerFeePolicy> _activitiesPerFeePolicy;

        public HoursPerFeePolicy()
        {
            // The default year is the year of the previous month, so in January the report
            // proposes last year, which is already complete.
            YearNumber = new ReportQuestion<int>()
            {
                Question = "Jaar",
                QuestionType = QuestionTypeEnum.Integer,
                Answer = DateTime.Today.AddMonths(-1).Year,
                Validate = ReportValidation.ValidateYear
            };

            _title = "Uren: Per tariefbeleid";
            _description = "Dit rapport toont het totaal aantal uren per maand uitgesplitst naar tariefbeleid.";
            _questions = new List<ReportQuestion> { YearNumber };
        }

        /// <summary>
        /// Rows are added in the order the grouped list yields the policies, which follows the
        /// order the query returns them, because no sorting is applied. The total row is added
        /// last.
        /// </summary>
        protected override void GenerateDocument()
        {
            SetA4Landscape(_document);

            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
            _document.Blocks.Add(CreatePeriodParagraph(new DateTime(YearNumber.TypedAnswer, 1, 1), new DateTime(YearNumber.TypedAnswer, 12, 31)));

            var table = CreateNewTable();

            foreach (var activitiesPerFeePolicy in _activitiesPerFeePolicy)
            {
                var tableRow = CreateTableRow(activitiesPerFeePolicy);
                table.RowGroups[0].Rows.Add(tableRow);
            }

            var totalTableRow = CreateTotalRow();
            table.RowGroups[0].Rows.Add(totalTableRow);

            _document.Blocks.Add(table);
        }

        /// <summary>
        /// Produces 14 cells: the policy name, twelve month cells and a row total. Walking months 1
        /// to 12 instead of the grouped data keeps every cell under its header, even when a policy
        /// has no activity in some months.
        /// </summary>
        private TableRow CreateTableRow(ActivitiesPerFeePolicy activitiesPerFeePolicy)
        {
            var tableRow = new TableRow();
            tableRow.Cells.Add(new TableCell(ReportParagraphs.Standard(activitiesPerFeePolicy.FeePolicyName.CapitalizeFirstLetter())));

            for (var month = 1; month <= 12; month++)
            {
                var activitiesDuration = 0;
                // At most one entry per month exists, because the grouping keys on month. A
                // missing month leaves the duration at 0, which is still formatted and shown.
                var activitiesPerMonth = activitiesPerFeePolicy.ActivitiesPerMonths.FirstOrDefault(activityGroup => activityGroup.Month == month);
                if (activitiesPerMonth != null)
                {
                    activitiesDuration = activitiesPerMonth.Duration;
                }

                tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(activitiesDuration))));
            }

            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(GetFeePolicyTotal(activitiesPerFeePolicy)))));
            return tableRow;
        }

        /// <summary>
        /// Mirrors the cell layout of CreateTableRow. The top line visually separates these column
        /// sums from the policy rows above.
        /// </summary>
        private TableRow CreateTotalRow()
        {
            var tableRow = new TableRow();
            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));

            for (var month = 1; month <= 12; month++)
            {
                var total = GetFeePolicyTotalByMonth(month);
                tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(GlobalMethods.FormatDuration(total))));
            }

            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(GlobalMethods.FormatDuration(GetTotalOverall()))));
            Elements.SetTopLine(tableRow);
            return tableRow;
        }

        private int GetFeePolicyTotal(ActivitiesPerFeePolicy activitiesPerFeePolicy)
        {
            return activitiesPerFeePolicy.ActivitiesPerMonths.Sum(activityPerMonth => activityPerMonth.Duration);
        }

        /// <summary>
        /// Sums across all policies for one month. For example, policy A with 75 in March and
        /// policy B with 20 in March gives 95 for month 3.
        /// </summary>
        private int GetFeePolicyTotalByMonth(int month)
        {
            return _activitiesPerFeePolicy.SelectMany(x => x.ActivitiesPerMonths).Where(activityPerMonth => activityPerMonth.Month == month).Sum(activityPerMonth => activityPerMonth.Duration);
        }

        /// <summary>
        /// Equals the sum of the twelve monthly totals, because every activity falls in one month
        /// of the selected year.
        /// </summary>
        private int GetTotalOverall()
        {
            return _activitiesPerFeePolicy.SelectMany(x => x.ActivitiesPerMonths).Sum(activityPerMonth => activityPerMonth.Duration);
        }

        /// <summary>
        /// Column widths are 120 for the name, twelve times 50 for the months and 80 for the total.
        /// The header cells are added in the same order, so each column lines up with the cells
        /// that CreateTableRow and CreateTotalRow add.
        /// </summary>
        private Table CreateNewTable()
        {
            var table = new Table { CellSpacing = 0 };
            var tableRow = new TableRow();
            table.RowGroups.Add(new TableRowGroup());

            table.Columns.Add(new TableColumn { Width = new GridLength(120) });
            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Tariefbeleid")));

            for (var month = 1; month <= 12; month++)
            {
                table.Columns.Add(new TableColumn { Width = new GridLength(50) });
                tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(DateTools.GetShortDutchMonthName(month).CapitalizeFirstLetter())));
            }

            table.Columns.Add(new TableColumn { Width = new GridLength(80) });
            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Totaal")));

            Elements.SetBottomLine(tableRow);
            table.RowGroups[0].Rows.Add(tableRow);
            table.CellSpacing = 0;
            return table;
        }

        protected override void ReadData()
        {
            _activitiesPerFeePolicy = GetReportModel();
        }

        /// <summary>
        /// Loads the raw activities inside a transaction, then groups them by fee policy name and
        /// month. The commit sits in finally, so the transaction is closed even when the query or a
        /// read throws; the exception still propagates.
        /// </summary>
        private IEnumerable<ActivitiesPerFeePolicy> GetReportModel()
        {
            var activitiesWithFeePolicy = new List<ActivityWithFeePolicy>();

            DataCommandFactory.Instance.BeginTransaction();
            try
            {
                using (var selectCmd = DataCommandFactory.Instance.GetSelectDataCommand())
                {
                    // Listing three tables and joining them through the two GUID equality
                    // conditions below acts as an inner join. Activities without a case, or cases
                    // without a fee policy, therefore drop out of the report.
                    selectCmd.TableName = "Activities,Cases,FeePolicies";
                    selectCmd.AddField("ActivitiesDate");
                    selectCmd.AddField("ActivitiesDuration");
                    selectCmd.AddField("FeePoliciesName");

                    selectCmd.Where.AddWhere("YEAR(ActivitiesDate)", YearNumber.TypedAnswer);

                    // Activities are excluded when they, or the case they belong to, are flagged
                    // as deleted.
                    selectCmd.Where.AddWhere("ActivitiesIsDeleted", false);
                    selectCmd.Where.AddWhere("ActivitiesCaseGUID=CasesGUID");

                    selectCmd.Where.AddWhere("CasesIsDeleted", false);
                    selectCmd.Where.AddWhere("CasesFeePolicyGUID=FeePoliciesGUID");

                    selectCmd.Execute();
                    while (selectCmd.Read())
                    {
                        activitiesWithFeePolicy.Add(new ActivityWithFeePolicy
                        {
                            ActivityDate = selectCmd.GetDateTime("ActivitiesDate"),
                            ActivityDuration = selectCmd.GetInteger("ActivitiesDuration"),
                            FeePolicyName = selectCmd.GetString("FeePoliciesName")
                        });
                    }
                }
            }
            finally
            {
                DataCommandFactory.Instance.CommitTransaction();
            }

            // Policies are grouped by name, so two fee policies with the same name merge into one
            // row. Inside each policy, the durations are summed per calendar month. For example,
            // two March activities of 30 and 45 become one entry with Month 3 and Duration 75.
            var activitiesPerFeePolicies = activitiesWithFeePolicy
                .GroupBy(activityWithFee => activityWithFee.FeePolicyName)
                .Select(activityWithFeeGrouping => new ActivitiesPerFeePolicy
                {
                    FeePolicyName = activityWithFeeGrouping.Key,
                    ActivitiesPerMonths = activityWithFeeGrouping
                        .GroupBy(activityWithFeeGroup => activityWithFeeGroup.ActivityDate.Month)
                        .Select(activityPerMonth => new ActivitiesPerMonth
                        {
                            Month = activityPerMonth.Key,
                            Duration = activityPerMonth.Sum(x => x.ActivityDuration)
                        })
                });

            // ToList fixes the outer list, so GenerateDocument's repeated passes do not regroup
            // all rows each time. The inner month sequences stay deferred and are re-evaluated
            // from the in-memory list on each enumeration.
            return activitiesPerFeePolicies.ToList();
        }

        /// <summary>
        /// Holds one row read from the query, before any grouping.
        /// </summary>
        public class ActivityWithFeePolicy
        {
            public DateTime ActivityDate { get; set; }
            public int ActivityDuration { get; set; }
            public string FeePolicyName { get; set; }
        }

        /// <summary>
        /// Holds one fee policy with its month sums; ActivitiesPerMonths holds only the months that
        /// have activities.
        /// </summary>
        public class ActivitiesPerFeePolicy
        {
            public string FeePolicyName { get; set; }
            public IEnumerable<ActivitiesPerMonth> ActivitiesPerMonths { get; set; }
        }

        /// <summary>
        /// Month runs from 1 to 12; Duration is the summed activity duration for that month.
        /// </summary>
        public class ActivitiesPerMonth
        {
            public int Month { get; set; }
            public int Duration { get; set; }
        }
    }
}
