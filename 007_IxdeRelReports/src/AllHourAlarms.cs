/*
 * Builds a landscape report with one table row for each non-deleted time reminder on a non-deleted
 * case whose phase is not 2. ReadData loads these rows, ordered by case name, into
 * _caseWithHourAlarms. GenerateDocument then renders that list as a title and one table, so
 * ReadData must run first. The nested data object works out each row's limit and current value
 * when they are read. Hours take precedence over salary, and the current value is recalculated
 * through a separate call every time it is read.
 */
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.DatabaseLayer.DataQueryReaders;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports {

    public class AllHourAlarms : ManagementReportAbstract {
        /// <summary>
        /// Shared with the nested data class. It always gives two decimals, so 7.5 prints as 7.50,
        /// using the current culture's decimal separator.
        /// </summary>
        private const string _hoursFormat = "0.00";

        public AllHourAlarms() {
            _title = "Dossier: Uren- en bedragmelders";
            _description = "Dit rapport toont alle uren- en bedragmelders in alle niet-gearchiveerde dossiers.";
            // The report has no questions, so its content depends only on the database and,
            // through the salary calculation, on today's date.
            _questions = new List<ReportQuestion>();
        }

        protected override void GenerateDocument() {
            Reports.BaseReport.SetA4Landscape(_document, 1);

            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
            _document.Blocks.Add(CreateCasesWithHourAlarmsTable());
        }

        private Table CreateCasesWithHourAlarmsTable() {
            Table table = CreateNewTable();

            // This throws if ReadData has not filled the list. After the loop the group always
            // holds at least the header row, so with no reminders the thick line below lands on
            // the header row itself.
            foreach (CaseWithHourAlarms caseWithHourAlarms in _caseWithHourAlarms)
                AddCaseToTable(table, caseWithHourAlarms);

            // Make the lowest horizontal line in the table thick.
            if (table.RowGroups[0].Rows.Count > 0)
                Elements.SetBottomLine(table.RowGroups[0].Rows.Last());

            return table;
        }

        /// <summary>
        /// Writes seven cells in the header's column order. AlarmValue and CurrentValue are read
        /// here, so CurrentValue's calculation runs once per row while the document is built.
        /// </summary>
        private void AddCaseToTable(Table table, CaseWithHourAlarms caseWithHourAlarms) {
            TableRow row = new TableRow();
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(caseWithHourAlarms.CaseNumber)));
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(caseWithHourAlarms.CaseName)));
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(caseWithHourAlarms.Message)));
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(caseWithHourAlarms.AlarmValue)));
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(caseWithHourAlarms.CurrentValue)));
            string startDate = string.Empty;
            // A start date equal to DateTime.MinValue prints as the word begin; any other value
            // prints as a short Dutch date.
            if (caseWithHourAlarms.StartDate.Equals(DateTime.MinValue))
                startDate = "begin";
            else
                startDate = caseWithHourAlarms.StartDate.ToShortDutchDate();
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(startDate)));
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(caseWithHourAlarms.IsShown ? "nee" : "ja")));

            // Header and data rows all share the single row group created in CreateNewTable.
            table.RowGroups[0].Rows.Add(row);
        }

        /// <summary>
        /// Creates the table with its header row.
        /// </summary>
        /// <returns></returns>
        private Table CreateNewTable() {
            Table result = new Table();
            result.CellSpacing = 0;

            // Add one row group
            TableRowGroup groupHeader = new TableRowGroup();
            TableRow rowHeader = new TableRow();
            // The group is added before any row exists, so RowGroups[0] below refers to it; the
            // header row joins it only after all its cells are in place.
            result.RowGroups.Add(groupHeader);

            /* Table header */
            // Case barcode/number
            result.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(100) });
            rowHeader.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Dossiernr")));

            // Case name
            result.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(240) });
            rowHeader.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Dossiernaam")));

            // Alarm message
            result.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(240) });
            rowHeader.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Melding")));

            // Alarm condition
            result.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(120) });
            rowHeader.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Grens")));

            // Current value
            result.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(120) });
            rowHeader.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Waarde")));

            // Start date
            result.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(100) });
            rowHeader.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Vanaf")));

            // Width for the Tonen column. This gives seven columns in total, matching the seven
            // cells of every data row.
            result.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(50) });

            // IsShown
            rowHeader.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Tonen")));
            Elements.SetBottomLine(rowHeader);

            result.RowGroups[0].Rows.Add(rowHeader);
            result.CellSpacing = 0;
            return result;
        }

        #region Read data

        /// <summary>
        /// The list is replaced on each call, so earlier rows are not kept. Because of the inner
        /// join, a case with several reminders yields several rows and a case with none yields no
        /// row.
        /// </summary>
        protected override void ReadData() {
            _caseWithHourAlarms = new List<CaseWithHourAlarms>();
            using (IDbSelectCommand selectCommand = DataCommandFactory.Instance.GetSelectDataCommand()) {
                selectCommand.TableName = "Cases";

                selectCommand.AddInnerJoin("TimeReminders", "TimeRemindersCaseGUID", "CasesGUID", false);

                selectCommand.AddField("CasesGUID");
                selectCommand.AddField("CasesNumber");
                selectCommand.AddField("CasesName");
                selectCommand.AddField("TimeRemindersMessage");
                selectCommand.AddField("TimeRemindersBeepHours");
                selectCommand.AddField("TimeRemindersBeepSalary");
                selectCommand.AddField("TimeRemindersStartDate");
                selectCommand.AddField("TimeRemindersIsShown");

                selectCommand.Where.AddWhere("CasesPhase", 2, DbFieldComparer.NotEqual);
                selectCommand.Where.AddWhere("CasesIsDeleted", false);
                selectCommand.Where.AddWhere("TimeRemindersIsDeleted", false);

                selectCommand.AddOrderByField("CasesName");

                selectCommand.Execute();
                while (selectCommand.Read()) {
                    // Both Hours and Salary are stored; AlarmValue and CurrentValue decide later
                    // which one a row shows.
                    CaseWithHourAlarms caseWithHourAlarms = new CaseWithHourAlarms() {
                        CaseId = selectCommand.GetGuid("CasesGUID"),
                        CaseName = selectCommand.GetString("CasesName"),
                        CaseNumber = selectCommand.GetString("CasesNumber"),
                        Message = selectCommand.GetString("TimeRemindersMessage"),
                        Hours = selectCommand.GetDecimal("TimeRemindersBeepHours"),
                        Salary = selectCommand.GetDecimal("TimeRemindersBeepSalary"),
                        IsShown = selectCommand.GetBoolean("TimeRemindersIsShown"),
                        StartDate = selectCommand.GetDateTime("TimeRemindersStartDate")
                    };
                    _caseWithHourAlarms.Add(caseWithHourAlarms);
                }
            }
        }

        #endregion Read data

        #region Data objects

        /// <summary>
        /// Null until ReadData runs; CreateCasesWithHourAlarmsTable only reads it.
        /// </summary>
        private List<CaseWithHourAlarms> _caseWithHourAlarms;

        internal class CaseWithHourAlarms {
            public Guid CaseId { get; set; }
            public string CaseNumber { get; set; }
            public string CaseName { get; set; }
            public string Message { get; set; }
            public decimal Hours { get; set; }
            public decimal Salary { get; set; }
            public bool IsShown { get; set; }
            public DateTime StartDate { get; set; }


            /// <summary>
            /// Hours wins whenever it is positive: Hours 12.5 with Salary 1000 gives 12.50 uur.
            /// Salary is shown only when Hours is not positive, and when neither is positive the
            /// cell is empty.
            /// </summary>
            public string AlarmValue {
                get {
                    if (Hours > 0)
                        return Hours.ToString(_hoursFormat) + " uur";

                    if (Salary > 0)
                        return GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(Salary);

                    return string.Empty;
                }
            }

            /// <summary>
            /// Makes the same choice as AlarmValue so both columns use one unit. The hours branch
            /// divides SumQueries' total by 60, so 150 becomes 2.50 uur, and passes null for both
            /// extra arguments. The salary branch uses the net salary from StartDate up to today.
            /// Nothing is cached, so every read repeats the calculation.
            /// </summary>
            public string CurrentValue {
                get {
                    if (Hours > 0)
                        return (SumQueries.CalculateTotalTimeOfCase(CaseId, null, null) / 60D).ToString(_hoursFormat) + " uur";

                    if (Salary > 0)
                        return GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(InvoiceLogic.CalculateNetSalaryForCase(StartDate, DateTime.Today, CaseId));

                    return string.Empty;
                }
            }
        }
        #endregion Data objects
    }
}
