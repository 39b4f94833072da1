/*
 * Builds a report of the hours booked on bankruptcy cases in a chosen date range, per selected
 * case owner, split by activity insolvency status. ReadData runs one grouped query that sums
 * durations and stores the rows in a private list. GenerateDocument writes a title, the period and
 * a description, then builds tables from that list, so ReadData must have run first or the tables
 * get no rows. Each curator gets a heading and a table with one row per case, a cell per status, a
 * row total and a final totals row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Norlania.DataAccess.DataCommands;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;

namespace IxdeRel.Reports
{
    public class InsolvenciesHourReport : ManagementReportAbstract
    {
        /// <summary>
        /// One query result row: the summed duration for one combination of curator, case, canceled
        /// flag and status, so a single case can yield several of these.
        /// </summary>
        private class ActivitiesPerCaseForLawyer
        {
            public Guid CuratorId { get; set; }
            public string CaseName { get; set; }
            public string CaseNumber { get; set; }
            public ActivityInsolvencyStatus InsolvencyStatus { get; set; }
            public int Duration { get; set; }
        }

        /// <summary>
        /// Filled only by ReadData and read when the tables are built.
        /// </summary>
        private readonly List<ActivitiesPerCaseForLawyer> _activitiesList;

        /// <summary>
        /// Defaults to 1 January of the current year; together with EndDate's 31 December default
        /// the report covers the current calendar year.
        /// </summary>
        public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime> {
            Question = "Vanaf",
            Answer = new DateTime(DateTime.Today.Year, 1, 1),
            QuestionType = QuestionTypeEnum.Date
        };

        public ReportQuestion<DateTime> EndDate = new ReportQuestion<DateTime> {
            Question = "Tot en met",
            Answer = new DateTime(DateTime.Today.Year, 12, 31),
            QuestionType = QuestionTypeEnum.Date
        };

        /// <summary>
        /// The selected employees both filter the query and supply the curator names for the
        /// headings.
        /// </summary>
        public ReportQuestion<List<Employee>> Employees = new ReportQuestion<List<Employee>> {
            Question = "Curator",
            QuestionType = QuestionTypeEnum.SelectEmployees
        };

        public InsolvenciesHourReport()
        {
            _title = "Faillissementen: Uren";
            _description = "Toont alle uren voor lopende faillissementen per curator (dossiereigenaar) uitgesplitst naar status gedeclareerd, verzocht, op verslag en open.";
            _questions = new List<ReportQuestion> { StartDate, EndDate, Employees };
            _activitiesList = new List<ActivitiesPerCaseForLawyer>();
        }

        protected override void ReadData()
        {
            using (var cmd = DataCommandFactory.Instance.GetSelectDataCommand()) {
                cmd.TableName = "Activities";
                cmd.AddInnerJoin("Cases", "CasesGUID", "ActivitiesCaseGUID");
                cmd.AddField("CasesDefaultLawyerGUID");
                cmd.AddField("CasesNumber");
                cmd.AddField("CasesName");
                cmd.AddField("ActivitiesIsCanceled");
                cmd.AddField("ActivitiesInsolvencyStatus");
                // One row comes back per distinct combination of the fields added above, with the
                // summed duration read below as SumOfActivitiesDuration.
                cmd.AddGroupByFields();
                cmd.AddSum("ActivitiesDuration");
                // Only cases whose default lawyer is one of the selected employees are included.
                cmd.Where.AddWhere("CasesDefaultLawyerGUID", Employees.TypedAnswer.Select(employee => employee.Id));
                cmd.Where.AddWhere("CasesType", CaseType.Bankruptcy);
                cmd.Where.AddWhere("CasesIsDeleted", false);
                cmd.Where.AddWhere("ActivitiesIsDeleted", false);
                // Both date bounds are inclusive.
                cmd.Where.AddWhere("ActivitiesDate", StartDate.TypedAnswer, DbFieldComparer.GreaterOrEqual);
                cmd.Where.AddWhere("ActivitiesDate", EndDate.TypedAnswer, DbFieldComparer.LessOrEqual);
                // GroupBy keeps first-appearance order, so this ordering decides the order of
                // curator sections and of case rows within them.
                cmd.AddOrderByField("CasesDefaultLawyerGUID");
                cmd.AddOrderByField("CasesName");
                cmd.Execute();
                while (cmd.Read()) {
                    // The canceled flag overrides the stored status: a canceled activity whose
                    // status is Declared is counted in the canceled column, not the declared one.
                    var activity = new ActivitiesPerCaseForLawyer {
                        CuratorId = cmd.GetGuid("CasesDefaultLawyerGUID"),
                        CaseName = cmd.GetString("CasesName"),
                        CaseNumber = cmd.GetString("CasesNumber"),
                        InsolvencyStatus = cmd.GetBoolean("ActivitiesIsCanceled") ? ActivityInsolvencyStatus.Canceled : (ActivityInsolvencyStatus) cmd.GetInteger("ActivitiesInsolvencyStatus"),
                        Duration = cmd.GetInteger("SumOfActivitiesDuration"),
                    };
                    _activitiesList.Add(activity);
                }
            }
        }

        protected override void GenerateDocument()
        {
            _document.Blocks.Add(IxdeRel.WpfDocument.ReportParagraphs.DocumentTitle(_title));
            _document.Blocks.Add(CreatePeriodParagraph(StartDate.TypedAnswer, EndDate.TypedAnswer));
            var description = "Dit rapport toont het totaal aantal uren gewerkt in een dossier in de opgegeven periode. De dossiers staan gegroepeerd per curator / dossiereigenaar.";
            _document.Blocks.Add(IxdeRel.WpfDocument.ReportParagraphs.Standard(description));
            AddInsolvenciesActivitiesTable();
        }

        /// <summary>
        /// This order must match the header columns made in CreateNewTable (Gedecl., Verzocht, Op
        /// verslag, Open, Geannul.). Changing one without the other puts hours under the wrong
        /// heading.
        /// </summary>
        private IEnumerable<ActivityInsolvencyStatus> OrderedListOfStatusColumns()
        {
            yield return ActivityInsolvencyStatus.Declared;
            yield return ActivityInsolvencyStatus.Requested;
            yield return ActivityInsolvencyStatus.ReflectionDrafted;
            yield return ActivityInsolvencyStatus.None;
            yield return ActivityInsolvencyStatus.Canceled;
        }

        private void AddInsolvenciesActivitiesTable()
        {
            var groupsByEmployee = _activitiesList.GroupBy(activity => activity.CuratorId);
            foreach (var employeeGroup in groupsByEmployee) {
                // Single throws if the curator id does not match exactly one selected employee.
                var curator = Employees.TypedAnswer.Single(employee => employee.Id == employeeGroup.Key);
                _document.Blocks.Add(IxdeRel.WpfDocument.ReportParagraphs.H2(curator.FullName));
                var table = CreateNewTable();
                // Rows for the same case are merged here. For example, a case returned as one
                // Declared row of 120 and one None row of 30 becomes one table row showing 120
                // under Gedecl., 30 under Open and 150 as its total.
                var groupsByCase = employeeGroup.GroupBy(activity => new {activity.CaseName, activity.CaseNumber});
                foreach (var caseGroup in groupsByCase) {
                    var row = new TableRow();
                    row.Cells.Add(new TableCell(IxdeRel.WpfDocument.ReportParagraphs.Standard(caseGroup.Key.CaseNumber + " " + caseGroup.Key.CaseName)));
                    foreach (var status in OrderedListOfStatusColumns()) {
                        // A status with no rows sums to 0 and still gets a cell, so every row has
                        // the same number of columns.
                        var total = caseGroup.Where(group => group.InsolvencyStatus == status).Sum(group => group.Duration);
                        row.Cells.Add(new TableCell(IxdeRel.WpfDocument.ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(total))));
                    }
                    // The row total adds every row of the case, canceled hours included.
                    row.Cells.Add(new TableCell(IxdeRel.WpfDocument.ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(caseGroup.Sum(group => group.Duration)))));
                    table.RowGroups[0].Rows.Add(row);
                }
                // The totals row repeats the per-status sums over all of the curator's rows, not
                // over the case rows shown above it.
                var totalRow = new TableRow();
                totalRow.Cells.Add(new TableCell(IxdeRel.WpfDocument.ReportParagraphs.Standard("Totaal")));
                foreach (var status in OrderedListOfStatusColumns()) {
                    var total = employeeGroup.Where(group => group.InsolvencyStatus == status).Sum(group => group.Duration);
                    totalRow.Cells.Add(new TableCell(IxdeRel.WpfDocument.ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(total))));
                }
                totalRow.Cells.Add(new TableCell(IxdeRel.WpfDocument.ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(employeeGroup.Sum(group => group.Duration)))));
                // Draws a line above the totals row to set it apart from the case rows.
                IxdeRel.WpfDocument.Elements.SetTopLine(totalRow);
                table.RowGroups[0].Rows.Add(totalRow);
                _document.Blocks.Add(table);
            }
        }

        /// <summary>
        /// Returns a table with seven columns: a 200-wide case column and six 75-wide hour columns.
        /// Its single row group holds the header row, and callers append their rows to
        /// RowGroups[0].
        /// </summary>
        private Table CreateNewTable()
        {
            int descriptionWidth = 200;
            int hourWidth = 75;
            var table = new Table { CellSpacing = 0 };
            var headerRow = new TableRow();
            table.RowGroups.Add(new TableRowGroup());
            table.Columns.Add(new TableColumn { Width = new GridLength(descriptionWidth) });
            headerRow.Cells.Add(CreateHeaderCell("Dossier", false));
            table.Columns.Add(new TableColumn { Width = new GridLength(hourWidth) });
            headerRow.Cells.Add(CreateHeaderCell("Gedecl.", true));
            table.Columns.Add(new TableColumn { Width = new GridLength(hourWidth) });
            headerRow.Cells.Add(CreateHeaderCell("Verzocht", true));
            table.Columns.Add(new TableColumn { Width = new GridLength(hourWidth) });
            headerRow.Cells.Add(CreateHeaderCell("Op verslag", true));
            table.Columns.Add(new TableColumn { Width = new GridLength(hourWidth) });
            headerRow.Cells.Add(CreateHeaderCell("Open", true));
            table.Columns.Add(new TableColumn { Width = new GridLength(hourWidth) });
            headerRow.Cells.Add(CreateHeaderCell("Geannul.", true));
            table.Columns.Add(new TableColumn { Width = new GridLength(hourWidth) });
            headerRow.Cells.Add(CreateHeaderCell("Total", true));
            table.RowGroups[0].Rows.Add(headerRow);
            table.CellSpacing = 0;
            return table;
        }
    }
}
