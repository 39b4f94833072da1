/*
 * Builds a landscape weekly timesheet report: for each week in the chosen range and each chosen
 * employee, it renders a table of cases by weekday, with a week total per row and a closing row of
 * day totals. ReadData loads every activity between the first day of the start week and the last
 * day of the end week into the nested ReportData store, which sums durations per employee, case,
 * week and weekday. GenerateDocument then calls MakeWeekReport once per week number. For each
 * employee, MakeWeekReport asks the store for case ids, reads those cases and fills the cells from
 * stored durations. ReadData must run before GenerateDocument, because the store is only created
 * there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using IxdeRel.Utilities;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    public class WeekReportPerCase : ManagementReportAbstract
    {
        /// <summary>
        /// Created anew on each ReadData call and read by every table built afterwards.
        /// </summary>
        private ReportData _reportData;
        /// <summary>
        /// Chosen once in the constructor, so every cell in one report uses the same duration
        /// notation.
        /// </summary>
        private TimeNotation _timeNotation;

        /// <summary>
        /// Both week questions default to the current week, so an unchanged report covers exactly
        /// one week.
        /// </summary>
        public ReportQuestion<int> FromWeekNumber = new ReportQuestion<int>
        {
            Question = "Week (vanaf)",
            QuestionType = QuestionTypeEnum.Integer,
            Answer = DateTools.GetWeek(DateTime.Now).WeekNumber,
            Validate = ReportValidation.ValidateWeek
        };

        public ReportQuestion<int> TillWeekNumber = new ReportQuestion<int>
        {
            Question = "Week (t/m)",
            QuestionType = QuestionTypeEnum.Integer,
            Answer = DateTools.GetWeek(DateTime.Now).WeekNumber,
            Validate = ReportValidation.ValidateWeek
        };

        /// <summary>
        /// The only year used, so the from and till weeks are both taken within this year.
        /// </summary>
        public ReportQuestion<int> YearNumber = new ReportQuestion<int>
        {
            Question = "Jaar",
            QuestionType = QuestionTypeEnum.Integer,
            Answer = DateTools.GetWeek(DateTime.Now).Year,
            Validate = ReportValidation.ValidateYear
        };

        public ReportQuestion<List<Employee>> Employees = new ReportQuestion<List<Employee>>
        {
            Question = "Tijdschrijver(s)",
            QuestionType = QuestionTypeEnum.SelectEmployees
        };

        /// <summary>
        /// The questions are listed as year, from week, till week, employees, and that list order
        /// is the order in which they are asked.
        /// </summary>
        public WeekReportPerCase()
        {
            _title = "Uren: Weekrapport, uren per dag en dossier";
            _description = "Toont voor elke tijdschrijver een weektabel met de uren per dag en dossier.";
            _questions = new List<ReportQuestion>
            {
                YearNumber,
                FromWeekNumber,
                TillWeekNumber,
                Employees
            };
            // The setting is read as an integer and cast directly to TimeNotation, with 1 as the
            // fallback value.
            _timeNotation = (TimeNotation) Configuration.Instance.GetSettingAsInteger("ActivityTimeNotation", 1);
        }

        protected override void ReadData()
        {
            // The transaction is committed in the finally block, so it is closed even when reading
            // activities throws.
            DataCommandFactory.Instance.BeginTransaction();
            try
            {
                _reportData = new ReportData();
                FillDictionary();
            }
            finally
            {
                DataCommandFactory.Instance.CommitTransaction();
            }
        }

        protected override void GenerateDocument()
        {
            SetA4Landscape(_document, 1);
            // Weeks run inclusively; if the from week is greater than the till week, the loop body
            // never runs and the document gets only its page setup.
            for (int weekNr = FromWeekNumber.TypedAnswer; weekNr <= TillWeekNumber.TypedAnswer; weekNr++)
            {
                MakeWeekReport(weekNr);
            }
        }

        private void FillDictionary()
        {
            // The period spans from the first day of the from week to the last day of the till
            // week, so intermediate weeks are loaded in the same single read.
            DateTime from = DateTools.GetFirstDayOfWeek(YearNumber.TypedAnswer, FromWeekNumber.TypedAnswer);
            DateTime till = DateTools.GetLastDayOfWeek(YearNumber.TypedAnswer, TillWeekNumber.TypedAnswer);

            List<Guid> employeeIds = Employees.TypedAnswer.Select(e => e.Id).ToList();

            // The filter carries only the two dates, so activities of all employees in the period
            // are stored; the tables later pick out the selected employees by id.
            ActivityFilter filter = new ActivityFilter
            {
                FromDate = from,
                ToDate = till
            };
            ActivityList list = new ActivityList();
            list.ReadList(filter);
            // Every activity goes into the store, where activities with the same employee, case,
            // week and weekday are merged into one summed entry.
            foreach (Activity activity in list)
            {
                _reportData.AddData(activity);
            }
        }

        /// <summary>
        /// Adds a title and date subtitle for the week, then one heading and one table per selected
        /// employee, in the order the employees were selected.
        /// </summary>
        private void MakeWeekReport(int weekNr)
        {
            DateTime fromWeek = DateTools.GetFirstDayOfWeek(YearNumber.TypedAnswer, weekNr);
            DateTime tillWeek = DateTools.GetLastDayOfWeek(YearNumber.TypedAnswer, weekNr);
            // The week number is padded to two digits, so week 5 of 2024 yields "2024 week 05".
            string title = $"{YearNumber.TypedAnswer} week {weekNr:00}";
            string subtitle = $"van {fromWeek.ToLongDutchDate(false)} t/m {tillWeek.ToLongDutchDate(false)}";
            _document.Blocks.Add(ReportParagraphs.DocumentTitle(title));
            _document.Blocks.Add(ReportParagraphs.Standard(subtitle));

            foreach (Employee employee in Employees.TypedAnswer)
            {
                _document.Blocks.Add(ReportParagraphs.H1(employee.ToString()));

                // Only cases with stored time for this employee in this week are read, so each
                // table has one row per case that has hours.
                CaseFilter caseFilter = new CaseFilter
                {
                    CaseIds = _reportData.GetCaseIds(employee.Id, new Week(YearNumber.TypedAnswer, weekNr))
                };

                CaseList cases = new CaseList();
                cases.ReadList(caseFilter);

                List<DayOfWeek> days = ListOfWeekDaysStartingMonday();

                // This checks every stored entry for every employee and week, so if any loaded
                // activity falls on a weekend, all tables get Saturday and Sunday columns.
                bool includeWeekend = _reportData.HasWeekendData();

                Table table = CreateNewTable(includeWeekend);

                // Accumulates minutes per weekday across all case rows, feeding the closing totals
                // row.
                Dictionary<DayOfWeek, int> dictionaryDayTotals = new Dictionary<DayOfWeek, int>();

                // Rows are sorted by case name, not by number.
                foreach (Case myCase in cases.OrderBy(c => c.Name))
                {
                    int totalWeek = 0;
                    TableRow row = new TableRow();
                    row.Cells.Add(new TableCell(ReportParagraphs.Standard(myCase.NameAndNumber)));
                    foreach (DayOfWeek day in days)
                    {
                        // The same skip rule is applied when building the header, the case rows
                        // and the totals row, which keeps the cell count equal to the column
                        // count.
                        if (!includeWeekend && day.IsWeekend())
                        {
                            continue;
                        }
                        int duration = _reportData.GetDuration(employee.Id, myCase.Id, new Week(YearNumber.TypedAnswer, weekNr), day);
                        dictionaryDayTotals.AddToSum(day, duration);
                        totalWeek += duration;
                        TableCell cell = new TableCell();
                        // Days with zero minutes get an empty cell rather than a formatted zero,
                        // while the week total cell is always filled.
                        if (duration > 0)
                        {
                            cell.Blocks.Add(ReportParagraphs.StandardAlignedRight(FormatDuration(duration)));
                        }
                        row.Cells.Add(cell);
                    }
                    row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(FormatDuration(totalWeek))));
                    table.RowGroups[0].Rows.Add(row);
                }

                TableRow rowDayTotals = new TableRow();
                rowDayTotals.Cells.Add(CreateTotalRow("Dagtotalen"));
                foreach (DayOfWeek day in days)
                {
                    if (!includeWeekend && day.IsWeekend())
                    {
                        continue;
                    }
                    // Adding zero makes sure each shown day has a key before the indexer reads it,
                    // for example when the employee has no cases this week.
                    dictionaryDayTotals.AddToSum(day, 0);
                    rowDayTotals.Cells.Add(CreateTotalRow(FormatDuration(dictionaryDayTotals[day])));
                }

                // Sums over the dictionary, which only holds the days shown, so hidden weekend
                // days add nothing.
                rowDayTotals.Cells.Add(CreateTotalRow(FormatDuration(dictionaryDayTotals.Sum(t => t.Value))));

                table.RowGroups[0].Rows.Add(rowDayTotals);
                _document.Blocks.Add(table);
            }
        }

        private List<DayOfWeek> ListOfWeekDaysStartingMonday()
        {
            // Enum.GetValues returns DayOfWeek in value order, Sunday (0) through Saturday (6);
            // skipping the first and appending Sunday gives Monday through Sunday.
            List<DayOfWeek> days = Enum.GetValues(typeof(DayOfWeek)).OfType<DayOfWeek>().Skip(1).ToList();
            days.Add(DayOfWeek.Sunday);
            return days;
        }

        /// <summary>
        /// Builds a bold, right-aligned cell with a gray top border, used for every cell of the day
        /// totals row, including its label.
        /// </summary>
        private TableCell CreateTotalRow(string value)
        {
            TableCell cell = new TableCell(ReportParagraphs.StandardBoldAlignedRight(value))
            {
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(0, 1, 0, 0)
            };
            return cell;
        }

        /// <summary>
        /// The total width stays the same either way: 400 + 8 × 60 = 880 with the weekend, 520 + 6
        /// × 60 = 880 without, so the case column absorbs the two missing day columns.
        /// </summary>
        private Table CreateNewTable(bool reportWeekend)
        {
            Table table = new Table
            {
                CellSpacing = 0,
            };
            // The single row group holds the header row here and later the case rows and totals
            // row added by MakeWeekReport.
            table.RowGroups.Add(new TableRowGroup());
            table.Columns.Add(new TableColumn { Width = new GridLength(reportWeekend ? 400 : 520) });
            table.Columns.Add(new TableColumn { Width = new GridLength(60) });
            table.Columns.Add(new TableColumn { Width = new GridLength(60) });
            table.Columns.Add(new TableColumn { Width = new GridLength(60) });
            table.Columns.Add(new TableColumn { Width = new GridLength(60) });
            table.Columns.Add(new TableColumn { Width = new GridLength(60) });
            if (reportWeekend)
            {
                table.Columns.Add(new TableColumn { Width = new GridLength(60) });
                table.Columns.Add(new TableColumn { Width = new GridLength(60) });
            }
            table.Columns.Add(new TableColumn { Width = new GridLength(60) });

            TableRow row = new TableRow();
            row.Cells.Add(CreateHeaderCell("Dossier", TextAlignment.Left));
            row.Cells.Add(CreateHeaderCell("ma", TextAlignment.Center));
            row.Cells.Add(CreateHeaderCell("di", TextAlignment.Center));
            row.Cells.Add(CreateHeaderCell("wo", TextAlignment.Center));
            row.Cells.Add(CreateHeaderCell("do", TextAlignment.Center));
            row.Cells.Add(CreateHeaderCell("vr", TextAlignment.Center));
            if (reportWeekend)
            {
                row.Cells.Add(CreateHeaderCell("za", TextAlignment.Center));
                row.Cells.Add(CreateHeaderCell("zo", TextAlignment.Center));
            }
            row.Cells.Add(CreateHeaderCell("Week", TextAlignment.Right));

            table.RowGroups[0].Rows.Add(row);
            return table;
        }

        /// <summary>
        /// Header cells have a gray bottom border, which together with the top border of the totals
        /// row frames the case rows.
        /// </summary>
        private TableCell CreateHeaderCell(string title, TextAlignment alignment)
        {
            Paragraph paragraph = ReportParagraphs.StandardBold(title);
            paragraph.TextAlignment = alignment;

            TableCell headerCell = new TableCell(paragraph)
            {
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(0, 0, 0, 1)
            };
            return headerCell;
        }

        /// <summary>
        /// Durations are in minutes, as the converter names show; a notation value not matched by
        /// any case returns an empty string.
        /// </summary>
        private string FormatDuration(int duration)
        {
            string dutyHours = string.Empty;
            switch (_timeNotation)
            {
                case TimeNotation.HoursMinutes:
                    dutyHours = NorlaniaToStringConverter.MinutesToDigitalClock(duration);
                    break;
                case TimeNotation.DecimalHours1:
                    dutyHours = NorlaniaToStringConverter.MinutesToOneDecimalClock(duration);
                    break;
                case TimeNotation.DecimalHours2:
                    dutyHours = NorlaniaToStringConverter.MinutesToTwoDecimalClock(duration);
                    break;
            }
            return dutyHours;
        }

        #region Store

        /// <summary>
        /// An in-memory aggregate of activity minutes, with one entry per distinct employee, case,
        /// year, week and weekday combination.
        /// </summary>
        private class ReportData
        {
            /// <summary>
            /// A plain list searched linearly, so each lookup and each insert scans all entries.
            /// </summary>
            private List<ReportDataEntry> _entries = new List<ReportDataEntry>();

            public void AddData(Activity activity)
            {
                AddData(activity.EmployeeId, activity.CaseId, activity.Date, activity.Duration);
            }

            /// <summary>
            /// The year and week come from DateTools.GetWeek rather than the calendar year, and the
            /// weekday from the date itself.
            /// </summary>
            public void AddData(Guid employeeId, Guid caseId, DateTime activityDate, int duration)
            {
                Week week = DateTools.GetWeek(activityDate);
                DayOfWeek day = activityDate.DayOfWeek;

                // A repeat key adds to the existing entry; for example, activities of 30 and 45
                // minutes for the same employee, case and day give one entry of 75.
                ReportDataEntry entry = GetEntry(employeeId, caseId, week, day);
                if (entry == null)
                {
                    entry = new ReportDataEntry
                    {
                        EmployeeId = employeeId,
                        CaseId = caseId,
                        Year = week.Year,
                        Week = week.WeekNumber,
                        Day = day
                    };
                    _entries.Add(entry);
                }
                entry.Duration += duration;
            }

            /// <summary>
            /// Returns null when no entry matches all five key parts.
            /// </summary>
            private ReportDataEntry GetEntry(Guid employeeId, Guid caseId, Week week, DayOfWeek day)
            {
                return _entries.FirstOrDefault(entry =>
                    entry.Year == week.Year 
                    && entry.Week == week.WeekNumber 
                    && entry.Day == day
                    && entry.EmployeeId == employeeId 
                    && entry.CaseId == caseId
                );
            }

            /// <summary>
            /// A missing entry yields 0, which MakeWeekReport treats as an empty cell.
            /// </summary>
            public int GetDuration(Guid employeeId, Guid caseId, Week week, DayOfWeek day)
            {
                return GetEntry(employeeId, caseId, week, day)?.Duration ?? 0;
            }

            /// <summary>
            /// Distinct removes the repeats that arise because an entry exists for each weekday
            /// with time on the case.
            /// </summary>
            public List<Guid> GetCaseIds(Guid employeeId, Week week)
            {
                return _entries.Where(entry =>
                        entry.EmployeeId == employeeId
                        && entry.Year == week.Year
                        && entry.Week == week.WeekNumber
                    )
                    .Select(entry => entry.CaseId)
                    .Distinct()
                    .ToList();
            }

            /// <summary>
            /// Checks across all employees and weeks, not per table.
            /// </summary>
            public bool HasWeekendData()
            {
                return _entries.Any(entry => entry.Day == DayOfWeek.Sunday || entry.Day == DayOfWeek.Saturday);
            }
        }

        private class ReportDataEntry
        {
            public Guid EmployeeId { get; set; }
            public Guid CaseId { get; set; }
            public Int32 Year { get; set; }
            public Int32 Week { get; set; }
            public DayOfWeek Day { get; set; }
            public Int32 Duration { get; set; }
        }

        #endregion
    }
}
