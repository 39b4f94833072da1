/*
 * Builds a landscape report of fixed-price cases with the hours each time writer booked on them,
 * split per case owner. The base report calls ReadData before GenerateDocument, because the second
 * only reads the _employeeActivities list that the first fills. ReadData turns the answers to the
 * four questions into one grouped database query with one row per owner, case and time writer.
 * GenerateDocument then groups those rows by owner and writes one heading and one table for each
 * owner.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using Norlania.DataAccess.DataCommands;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;
using IxdeRel.WpfDocument;

#endregion

namespace IxdeRel.Reports
{
    public class FixedPriceCasesWithHoursPerEmployee : ManagementReportAbstract
    {
        /// <summary>
        /// Only cases whose phase number is among the selected phases are read.
        /// </summary>
        public ReportQuestion<List<Phase>> CasePhase = new ReportQuestion<List<Phase>>
        {
            Question = "Fase", QuestionType = QuestionTypeEnum.CasePhase
        };

        /// <summary>
        /// Holds the rows from the last ReadData call, each with the summed activity duration for
        /// one time writer on one case. GenerateDocument reads this list.
        /// </summary>
        private List<EmployeeActivitiesPerCaseWithPrices> _employeeActivities;
        
        /// <summary>
        /// The selected employees filter on the case's default lawyer, not on the time writer.
        /// GenerateDocument also looks up each owner's heading name in this same list.
        /// </summary>
        public ReportQuestion<List<Employee>> Employees = new ReportQuestion<List<Employee>>
        {
            Question = "Dossiereigenaar", QuestionType = QuestionTypeEnum.SelectEmployees
        };

        /// <summary>
        /// Defaults to 1 January of the current year. The query compares with
        /// greater-than-or-equal, so this day is included.
        /// </summary>
        public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime>
        {
            Question = "Vanaf",
            Answer = new DateTime(DateTime.Today.Year, 01, 01),
            QuestionType = QuestionTypeEnum.Date
        };

        /// <summary>
        /// Defaults to 31 December of the current year, and the query compares with
        /// less-than-or-equal.
        /// </summary>
        public ReportQuestion<DateTime> EndDate = new ReportQuestion<DateTime>
        {
            Question = "Tot en met",
            Answer = new DateTime(DateTime.Today.Year, 12, 31),
            QuestionType = QuestionTypeEnum.Date
        };

        public FixedPriceCasesWithHoursPerEmployee()
        {

            _title = "Dossier: Vaste-prijs-dossiers met uren per tijdschrijver";
            _description = "Toont alle vaste-prijs-dossiers met alle uren per dossier gespecificeerd naar tijdschrijver.";
            _questions = new List<ReportQuestion> {StartDate, EndDate, CasePhase, Employees};
        }

        protected override void ReadData()
        {
            // Starts from an empty list so that a second run does not add rows to the earlier
            // results.
            _employeeActivities = new List<EmployeeActivitiesPerCaseWithPrices>();

            using (IDbSelectCommand command = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                // The left join brings in the case's fee policy so that its default amount can
                // stand in when the case has no fixed fee of its own.
                command.TableName = "Activities,Lawyers,Cases LEFT JOIN FeePolicies ON FeePoliciesGUID=CasesFeePolicyGUID";
                command.AddField("LawyersName");
                command.AddField("LawyersGUID");
                command.AddField("CasesDefaultLawyerGUID");
                command.AddField("CasesGUID");
                command.AddField("CasesName");
                command.AddField("CasesFixedfee");
                command.AddField("FeePoliciesDefaultAmount");
                // Grouping by the fields added so far gives one row per owner, case and time
                // writer. The summed duration is read back below under the name
                // SumOfActivitiesDuration.
                command.AddGroupByFields();

                // sum of time
                command.AddSum("ActivitiesDuration");

                // ActivitiesCaseId = <dossier waarvan lopende gegevens worden berekend>
                command.Where.AddWhere("ActivitiesCaseGUID=CasesGUID");

                command.Where.AddWhere("ActivitiesLawyerGUID=LawyersGUID");

                // Door datum aan te vinken, kan de gebruiker kostenoverzicht oppakken per dag, per week, per...
                // per jaar!
                command.Where.AddWhere("ActivitiesDate", StartDate.TypedAnswer, DbFieldComparer.GreaterThanOrEqual);
                command.Where.AddWhere("ActivitiesDate", EndDate.TypedAnswer, DbFieldComparer.LessThanOrEqual);

                // Keeps only activities on cases whose default lawyer is one of the selected
                // employees.
                command.Where.AddWhere("CasesDefaultLawyerGUID", Employees.TypedAnswer.Select(employee => employee.Id));
                command.Where.AddWhere("CasesPhase", CasePhase.TypedAnswer.Select(phase => phase.Number));
                command.Where.AddWhere("CasesType", (int)UriosCommon.DatabaseLayer.Enumerations.CaseType.Standard);

                //uitsluiten verwijderd
                command.Where.AddWhere("ActivitiesIsDeleted", false);
                command.Where.AddWhere("CasesIsDeleted", false);
                command.Where.AddWhere("LawyersIsDeleted", false);
                command.Where.AddWhere("FeePoliciesIsDeleted", false);
                // Keeps only rows whose fee policy has the fixed-price type, together with the
                // undeleted checks above.
                command.Where.AddWhere("FeePoliciesType", UriosCommon.DatabaseLayer.Enumerations.FeePolicyType.FixedPrice.IntegerValue);

                command.Execute();

                // Each result row becomes one entry. FixedPrice takes the case's own fixed fee
                // when it is above zero and otherwise the policy's default amount: a fee of 0 with
                // a default of 500 gives 500.
                while (command.Read())
                {
                    _employeeActivities.Add(new EmployeeActivitiesPerCaseWithPrices
                    {
                        OwnerId = command.GetGuid("CasesDefaultLawyerGUID"),
                        EmployeeId = command.GetGuid("LawyersGUID"),
                        LawyerName = command.GetString("LawyersName"),
                        CaseId = command.GetGuid("CasesGUID"),
                        CaseName = command.GetString("CasesName"),
                        Duration = command.GetInteger("SumOfActivitiesDuration"),
                        FixedPrice = command.GetDecimal("CasesFixedfee") > 0
                            ? command.GetDecimal("CasesFixedfee")
                            : command.GetDecimal("FeePoliciesDefaultAmount")
                    });
                }
            }
        }

        private class EmployeeActivitiesPerCaseWithPrices
        {
            public Guid OwnerId { get; set; }

            public Guid EmployeeId { get; set; }

            public string LawyerName { get; set; }

            public Guid CaseId { get; set; }

            public string CaseName { get; set; }

            public decimal FixedPrice { get; set; }

            public int Duration { get; set; }
        }

        protected override void GenerateDocument()
        {
            BaseReport.SetA4Landscape(_document);
            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));

            // Rows are grouped by case owner, and each owner gets a heading and a table of their
            // own.
            foreach (var activitiesGroup in from empActivity in _employeeActivities
                group empActivity by empActivity.OwnerId
                into activityGroup
                select activityGroup)
            {
                // First finds the owner because the query only returned cases whose owner is in
                // this selected list.
                _document.Blocks.Add(ReportParagraphs.H1("Dossiereigenaar: " +
                                                         Employees.TypedAnswer.First(
                                                             emp => emp.Id == activitiesGroup.Key).FullName));

                Table table = CreateNewTable();
                TableRow tableRow = null;

                // The inner grouping gives one table row per case and time writer, sorted by case
                // name and then by time writer name.
                foreach (var employeeCaseGroup in from @group in activitiesGroup
                    group @group by new
                        {@group.CaseId, @group.CaseName, @group.EmployeeId, @group.LawyerName}
                    into grp
                    orderby grp.Key.CaseName, grp.Key.LawyerName
                    select grp)
                {
                    // Despite its name, this adds up the durations of every time writer on the
                    // case within this owner's rows, so it is the case total shown in the fourth
                    // column.
                    int timePerLawyer = activitiesGroup.Where(activityGroup =>
                        activityGroup.CaseId == employeeCaseGroup.Key.CaseId).Sum(caseGroup => caseGroup.Duration);

                    // The zero check keeps the division from failing. Durations are divided by 60,
                    // so 90 minutes becomes 1.5, and FixedPrice values adding up to 600 give 600 /
                    // 1.5 = 400.
                    decimal fixedPrice = timePerLawyer == 0
                        ? 0m
                        : activitiesGroup.Where(activityGroup =>
                              activityGroup.CaseId == employeeCaseGroup.Key.CaseId).Sum(caseGroup => caseGroup.FixedPrice) /
                          (timePerLawyer / 60m);

                    // The row gets this writer's own summed time and the case total, in that
                    // order.
                    tableRow = CreateNewRow(employeeCaseGroup.Key.LawyerName, employeeCaseGroup.Key.CaseName,
                        employeeCaseGroup.Sum(empCase => empCase.Duration), timePerLawyer,
                        employeeCaseGroup.Sum(empCase => empCase.FixedPrice), fixedPrice);

                    table.RowGroups[0].Rows.Add(tableRow);
                }

                // After the loop, tableRow points to the last data row, which gets a bottom line.
                // It stays null only if no data row was added.
                if (tableRow != null)
                {
                    tableRow.SetBottomLine();
                }

                _document.Blocks.Add(table);
            }
        }

        /// <summary>
        /// Builds a table with one row group whose first row is the header. Data rows are appended
        /// to that same row group after it.
        /// </summary>
        private Table CreateNewTable()
        {
            var table = new Table {CellSpacing = 0};
            TableRow tableRow = new TableRow();
            table.RowGroups.Add(new TableRowGroup());

            // Each column is added together with its header cell, so the column widths line up
            // with the header order used in CreateNewRow. The flag is true only for the two time
            // columns.
            table.Columns.Add(new TableColumn {Width = new GridLength(200)});
            tableRow.Cells.Add(CreateHeaderCell("Dossiernaam", false));
            table.Columns.Add(new TableColumn {Width = new GridLength(150)});
            tableRow.Cells.Add(CreateHeaderCell("Tijdschrijver", false));
            table.Columns.Add(new TableColumn {Width = new GridLength(100)});
            tableRow.Cells.Add(CreateHeaderCell("Tijd van tijdschrijver", true));
            table.Columns.Add(new TableColumn {Width = new GridLength(100)});
            tableRow.Cells.Add(CreateHeaderCell("Totaal tijd in dossier", true));


            table.RowGroups[0].Rows.Add(tableRow);
            table.CellSpacing = 0;

            return table;
        }

        /// <summary>
        /// Fills the four cells in header order: case, time writer, the writer's time and the
        /// case's total time. GlobalMethods.FormatDuration formats both time values.
        /// </summary>
        private TableRow CreateNewRow(string lawyerName, string caseName, int timePerLawyer, int totalTime,
            decimal fixedPrice, decimal averageHourFee)
        {
            return new TableRow
            {
                Cells =
                {
                    new TableCell(ReportParagraphs.Standard(caseName)),
                    new TableCell(ReportParagraphs.Standard(lawyerName)),
                    new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(timePerLawyer))),
                    new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(totalTime)))
                }
            };
        }
    }
}
