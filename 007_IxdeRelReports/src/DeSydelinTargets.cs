/*
 * Builds a yearly report of billable hours and billed turnover per employee, measured against
 * hours and turnover targets stored as integer configuration settings. The constructor adds a year
 * question, an employee selection and four target questions for every active employee, each
 * pre-filled from its own configuration key. ReadData runs three queries for the chosen year and
 * employees and folds each result row into a shared list of buckets, one per employee, year and
 * month, created on first use. GenerateDocument then renders one thirteen-column table per
 * selected employee, with twelve month rows and a total row built from those buckets and the
 * target answers, followed by a legend.
 */
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.Enumerations;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    public class DeSydelinTargets : ManagementReportAbstract
    {
        /// <summary>
        /// Its answer sets the date range of the hours and salary queries, the lower date bound of
        /// the mutation query and every bucket lookup made while rendering.
        /// </summary>
        public ReportQuestion<int> Year;
        public ReportQuestion<List<Employee>> Employees;
        /// <summary>
        /// Holds one bucket per employee, year and month. The read methods add into it through
        /// GetRowData, and the cumulative and total sums read from it.
        /// </summary>
        private List<RowData> _data;

        public DeSydelinTargets()
        {
            // The default is the year of the date three months back, so during the first three
            // months of a year the report starts on the previous year.
            Year = new ReportQuestion<int>
            {
                Answer = DateTime.Today.AddMonths(-3).Year,
                Question = "Jaar",
                QuestionType = QuestionTypeEnum.Integer
            };

            Employees = new ReportQuestion<List<Employee>>()
            {
                Question = "Medewerker",
                QuestionType = QuestionTypeEnum.SelectEmployees
            };

            _data = new List<RowData>();

            _title = "De Sydelin: Targetrapport";
            _questions = new List<ReportQuestion>
            {
                Year,
                Employees
            };

            // Must run after _questions is created, because it appends to that list; the target
            // questions therefore come after Year and Employees.
            AddTargetQuestions();
        }

        private void AddTargetQuestions()
        {
            try
            {
                // The transaction is committed in the finally block, so the commit runs even when
                // reading the employees throws.
                DataCommandFactory.Instance.BeginTransaction();
                EmployeeList employeeList = new EmployeeList();
                employeeList.ReadActiveEmployees();
                // The DateFirstOath order fixes the order in which each employee's group of four
                // questions appears.
                foreach (Employee employee in employeeList.OrderBy(empl => empl.DateFirstOath))
                {
                    AddEmployeeTargetQuestions(employee);
                }
            }
            finally
            {
                DataCommandFactory.Instance.CommitTransaction();
            }
        }

        private void AddEmployeeTargetQuestions(Employee employee)
        {
            AddTargetQuestion(employee, "Uren target", "hours_target");
            AddTargetQuestion(employee, "Uren bonustarget", "hours_bonustarget");
            AddTargetQuestion(employee, "Omzet target", "turnover_target");
            AddTargetQuestion(employee, "Omzet bonustarget", "turnover_bonustarget");
        }

        private void AddTargetQuestion(Employee employee, string label, string configurationKey)
        {
            label = employee.ShortName + ": " + label;
            // The employee id is appended to the key, so "hours_target" becomes "hours_target_"
            // followed by the id. GetYearTarget rebuilds the same string to find this question
            // again, so both formats must stay identical.
            configurationKey = String.Format("{0}_{1}", configurationKey, employee.Id);
            // The setting is read with 0 as the second argument; an answer of 0 makes the target
            // and percentage cells render blank, because every Format method shows zero as an
            // empty string.
            int answer = UriosCommon.BusinessLayer.Configuration.Instance.GetSettingAsInteger(configurationKey, 0);
            ReportQuestion<int> yearTarget = new ReportQuestion<int>
            {
                Question = label,
                QuestionType = QuestionTypeEnum.Integer,
                ConfigurationKey = configurationKey,
                IsRequiredParameter = false,
                Answer = answer
            };
            _questions.Add(yearTarget);
        }

        public override bool VisibleForThisCustomer(string licensedName)
        {
            // The report is offered when the licensed name or any command-line report argument
            // contains "Sydelin".
            return licensedName.Contains("Sydelin") || UriosCommon.GlobalVariables.Instance.CommandLineArguments.Reports.Any(report => report.Contains("Sydelin"));
        }

        protected override void GenerateDocument()
        {
            // The page is set to landscape, which gives room for the thirteen columns built by
            // CreateNewTable.
            SetA4Landscape(_document, 1.0);
            _document.Blocks.Add(ReportParagraphs.DocumentTitle(String.Format("Targetrapport {0}", Year.TypedAnswer)));
            // Tables follow the order of the employee selection answer, not the order of the
            // target questions.
            foreach (Employee employee in Employees.TypedAnswer)
            {
                AddEmployeeTable(employee);
            }
            AddLegenda();
        }

        private void AddEmployeeTable(Employee employee)
        {
            _document.Blocks.Add(ReportParagraphs.H1(employee.FullName));
            Table table = CreateNewTable();
            // All twelve months get a row even without data, because GetRowData creates an empty
            // bucket when none exists.
            for (int i = 1; i <= 12; i++)
            {
                AddMonthRow(table, employee.Id, i);
            }
            AddTotalRow(table, employee.Id);
            // Index 0, 6 and 12 are the month column and the last column of the hours group and of
            // the turnover group.
            WpfDocument.Elements.SetRightLine(table, 0);
            WpfDocument.Elements.SetRightLine(table, 6);
            WpfDocument.Elements.SetRightLine(table, 12);
            _document.Blocks.Add(table);
        }

        private Table CreateNewTable()
        {
            // Both header rows must exist before any AddColumn call, since AddColumn puts its
            // header cell in the second row. Each group head spans six columns, matching the six
            // AddColumn calls after it; together with the month column this gives thirteen
            // columns, and every data row must fill all of them.
            Table table = new Table { CellSpacing = 0 };
            table.RowGroups.Add(new TableRowGroup());
            TableRow headerRow1 = new TableRow();
            TableRow headerRow2 = new TableRow();
            table.RowGroups[0].Rows.Add(headerRow1); // Table header
            table.RowGroups[0].Rows.Add(headerRow2); // Table sub-header

            int wideColumn = 100;
            int hourColumn = 80;
            int moneyColumn = 90;
            int percentColumn = 50;

            // Table header
            headerRow1.Cells.Add(new TableCell()); // Empty header for month column
            AddColumn(table, "Maand", wideColumn);
            headerRow1.Cells.Add(CreateGroupHead("Uren"));
            AddColumn(table, "Declarabel", hourColumn, TextAlignment.Right);
            AddColumn(table, "Cumulatief", hourColumn, TextAlignment.Right);
            AddColumn(table, "Target", hourColumn, TextAlignment.Right);
            AddColumn(table, "%", percentColumn, TextAlignment.Center);
            AddColumn(table, "Bonustarget", hourColumn, TextAlignment.Right);
            AddColumn(table, "%", percentColumn, TextAlignment.Center);

            headerRow1.Cells.Add(CreateGroupHead("Omzet"));
            AddColumn(table, "Gedeclareerd", moneyColumn, TextAlignment.Right);
            AddColumn(table, "Cumulatief", moneyColumn, TextAlignment.Right);
            AddColumn(table, "Target", moneyColumn, TextAlignment.Right);
            AddColumn(table, "%", percentColumn, TextAlignment.Center);
            AddColumn(table, "Bonustarget", moneyColumn, TextAlignment.Right);
            AddColumn(table, "%", percentColumn, TextAlignment.Center);

            return table;
        }

        private TableCell CreateGroupHead(string label)
        {
            Paragraph paragraph = ReportParagraphs.Standard(label);
            paragraph.TextAlignment = TextAlignment.Center;
            paragraph.FontWeight = FontWeights.Bold;
            TableCell tableCell = new TableCell(paragraph)
            {
                ColumnSpan = 6
            };
            WpfDocument.Elements.SetBottomLine(tableCell);
            return tableCell;
        }

        private void AddColumn(Table table, string header, int width, TextAlignment align = TextAlignment.Left)
        {
            // Relies on CreateNewTable having added the two header rows to the first row group.
            TableRow headerRow2 = table.RowGroups[0].Rows[1];
            table.Columns.Add(new TableColumn { Width = new GridLength(width) });
            headerRow2.Cells.Add(CreateHeaderCell(header, align));
        }

        private void AddMonthRow(Table table, Guid employeeId, int month)
        {
            // The lookup creates the bucket when it is missing, so _data also gains entries for
            // months without any data.
            RowData monthData = GetRowData(employeeId, Year.TypedAnswer, month);
            TableRow row = CreateRow(monthData);
            table.RowGroups[0].Rows.Add(row);
        }

        private void AddTotalRow(Table table, Guid employeeId)
        {
            TableRow totalRow = CreateTotalRow(employeeId);
            WpfDocument.Elements.SetTopLine(totalRow);
            table.RowGroups[0].Rows.Add(totalRow);

            // Bold is applied once the row is complete, so it reaches every paragraph in its
            // cells, the "Totaal" label included.
            foreach (Paragraph paragraph in totalRow.Cells.SelectMany(c => c.Blocks).OfType<Paragraph>())
            {
                paragraph.FontWeight = FontWeights.Bold;
            }
        }

        private TableRow CreateRow(RowData data)
        {
            TableRow row = new TableRow();

            row.Cells.Add(CreateDataCell(DateTools.GetMonthName(data.Month), false));

            // Uren
            decimal hoursWorked = data.HoursWorked;
            decimal hoursCumulatief = GetHoursWorkedCumulatief(data);
            // The yearly target is spread evenly and scaled to the month number, giving the target
            // to date. A yearly target of 1200 hours in month 3 gives 1200 / 12 * 3 = 300; with
            // 270 cumulative hours the percentage is 0.9, shown as 90%.
            decimal hoursTarget = GetMonthlyTarget(data.EmployeeId, "hours_target") * data.Month;
            decimal hoursTargetPct = GetTargetPercentage(hoursCumulatief, hoursTarget);
            decimal hoursBonusTarget = GetMonthlyTarget(data.EmployeeId, "hours_bonustarget") * data.Month;
            decimal hoursBonusTargetPct = GetTargetPercentage(hoursCumulatief, hoursBonusTarget);

            // The hours group is filled only when the month has hours of its own; a month without
            // hours gets six blank cells even when its cumulative value is above zero.
            if (hoursWorked > decimal.Zero)
            {
                row.Cells.Add(CreateHoursDataCell(hoursWorked));
                row.Cells.Add(CreateHoursDataCell(hoursCumulatief));
                row.Cells.Add(CreateHoursDataCell(hoursTarget));
                row.Cells.Add(CreatePercentageDataCell(hoursTargetPct));
                row.Cells.Add(CreateHoursDataCell(hoursBonusTarget));
                row.Cells.Add(CreatePercentageDataCell(hoursBonusTargetPct));
            }
            else
            {
                AddSixEmptyCells(row);
            }

            // Omzet / Declarabel
            decimal amountBilled = data.AmountBilled;
            decimal amountBilledCumulatief = GetBilledAmountCumulatief(data);
            decimal amountTarget = GetMonthlyTarget(data.EmployeeId, "turnover_target") * data.Month;
            decimal amountTargetPct = GetTargetPercentage(amountBilledCumulatief, amountTarget);
            decimal amountBonusTarget = GetMonthlyTarget(data.EmployeeId, "turnover_bonustarget") * data.Month;
            decimal amountBonusTargetPct = GetTargetPercentage(amountBilledCumulatief, amountBonusTarget);

            // The turnover group follows the same rule, judged on this month's billed amount,
            // which is salary plus mutation.
            if (amountBilled > decimal.Zero)
            {
                row.Cells.Add(CreateMoneyDataCell(amountBilled));
                row.Cells.Add(CreateMoneyDataCell(amountBilledCumulatief));
                row.Cells.Add(CreateMoneyDataCell(amountTarget));
                row.Cells.Add(CreatePercentageDataCell(amountTargetPct));
                row.Cells.Add(CreateMoneyDataCell(amountBonusTarget));
                row.Cells.Add(CreatePercentageDataCell(amountBonusTargetPct));
            }
            else
            {
                AddSixEmptyCells(row);
            }

            return row;
        }

        private void AddSixEmptyCells(TableRow row)
        {
            // Exactly six cells keep the row aligned with the six headers of the group it
            // replaces.
            for (int i = 0; i < 6; i++)
            {
                row.Cells.Add(new TableCell());
            }
        }

        private TableRow CreateTotalRow(Guid employeeId)
        {
            TableRow row;
            row = new TableRow
            {
                Cells =
                {
                CreateDataCell("Totaal", false),
            }
            };

            // Uren
            decimal hoursWorked = GetHoursWorkedTotal(employeeId);
            // The total row compares the yearly sum with the full yearly target, not a pro-rated
            // one: 1100 hours against 1200 gives about 92%.
            decimal hoursTarget = GetYearTarget(employeeId, "hours_target");
            decimal hoursTargetPct = GetTargetPercentage(hoursWorked, hoursTarget);
            decimal hoursBonusTarget = GetYearTarget(employeeId, "hours_bonustarget");
            decimal hoursBonusTargetPct = GetTargetPercentage(hoursWorked, hoursBonusTarget);

            row.Cells.Add(CreateHoursDataCell(hoursWorked));
            // The cumulative column stays blank in the total row but still takes a cell, so the
            // thirteen-column layout holds.
            row.Cells.Add(new TableCell());
            row.Cells.Add(CreateHoursDataCell(hoursTarget));
            row.Cells.Add(CreatePercentageDataCell(hoursTargetPct));
            row.Cells.Add(CreateHoursDataCell(hoursBonusTarget));
            row.Cells.Add(CreatePercentageDataCell(hoursBonusTargetPct));

            // Omzet
            decimal amountBilled = GetBilledAmountTotal(employeeId);
            decimal amountTarget = GetYearTarget(employeeId, "turnover_target");
            decimal amountTargetPct = GetTargetPercentage(amountBilled, amountTarget);
            decimal amountBonusTarget = GetYearTarget(employeeId, "turnover_bonustarget");
            decimal amountBonusTargetPct = GetTargetPercentage(amountBilled, amountBonusTarget);

            row.Cells.Add(CreateMoneyDataCell(amountBilled));
            row.Cells.Add(new TableCell());
            row.Cells.Add(CreateMoneyDataCell(amountTarget));
            row.Cells.Add(CreatePercentageDataCell(amountTargetPct));
            row.Cells.Add(CreateMoneyDataCell(amountBonusTarget));
            row.Cells.Add(CreatePercentageDataCell(amountBonusTargetPct));
            return row;
        }

        private TableCell CreateHoursDataCell(decimal hours)
        {
            return CreateDataCell(FormatHours(hours), TextAlignment.Right);
        }

        private TableCell CreatePercentageDataCell(decimal pct)
        {
            return CreateDataCell(FormatPercentage(pct), TextAlignment.Center);
        }

        private TableCell CreateMoneyDataCell(decimal amount)
        {
            return CreateDataCell(FormatMoney(amount), TextAlignment.Right);
        }

        private decimal GetHoursWorkedCumulatief(RowData data)
        {
            // Adds this employee's buckets for the same year from month 1 up to and including the
            // row's month: month 3 sums months 1, 2 and 3.
            return _data.Where(d => d.EmployeeId == data.EmployeeId && d.Year == data.Year && d.Month <= data.Month).Sum(d => d.HoursWorked);
        }

        private decimal GetBilledAmountCumulatief(RowData data)
        {
            return _data.Where(d => d.EmployeeId == data.EmployeeId && d.Year == data.Year && d.Month <= data.Month).Sum(d => d.AmountBilled);
        }

        private decimal GetHoursWorkedTotal(Guid employeeId)
        {
            // Only buckets for the report year are counted.
            return _data.Where(d => d.EmployeeId == employeeId && d.Year == Year.TypedAnswer).Sum(d => d.HoursWorked);
        }

        private decimal GetBilledAmountTotal(Guid employeeId)
        {
            return _data.Where(d => d.EmployeeId == employeeId && d.Year == Year.TypedAnswer).Sum(d => d.AmountBilled);
        }

        private decimal GetYearTarget(Guid employeeId, string configurationKey)
        {
            string key = String.Format("{0}_{1}", configurationKey, employeeId);
            // Finds the target question by its rebuilt configuration key. When no question
            // matches, the ?. and ?? operators fall back to zero, and Convert.ToDecimal turns the
            // answer into a decimal.
            return Convert.ToDecimal(_questions.FirstOrDefault(q => q.ConfigurationKey == key)?.Answer ?? decimal.Zero);
        }

        private decimal GetMonthlyTarget(Guid employeeId, string configurationKey)
        {
            // Decimal division keeps the fraction: 1000 / 12 is about 83.33, and multiplying by
            // the month number scales it back up, to almost exactly 1000 in month 12.
            return decimal.Divide(GetYearTarget(employeeId, configurationKey), new decimal(12));
        }

        protected override void ReadData()
        {
            // The three reads only add into _data, so their order among themselves does not change
            // any sum.
            ReadMinutesWorked();
            ReadSalaryAmount();
            ReadMutationAmount();
            WriteAnswersToOfficeConfiguration();
        }

        private void ReadMinutesWorked()
        {
            // The using block disposes the command after the read loop ends, also when reading
            // throws.
            using (IDbSelectCommand command = GetSelectHoursCommand())
            {
                command.Execute();
                while (command.Read())
                {
                    DateTime date = command.GetDateTime("ActivitiesDate");
                    Guid employeeId = command.GetGuid("ActivitiesLawyerGUID");
                    int minutes = command.GetInteger("ActivitiesDuration");

                    // Each activity adds its minutes to the bucket for the month of its own date.
                    AddMinutesWorked(employeeId, date, minutes);
                }
            }
        }

        private void ReadSalaryAmount()
        {
            using (IDbSelectCommand command = GetSelectBilledSalaryCommand())
            {
                command.Execute();
                while (command.Read())
                {
                    DateTime date = command.GetDateTime("InvoicedActivitiesDate");
                    Guid employeeId = command.GetGuid("InvoicedActivitiesEmployeeGUID");
                    decimal amount = command.GetDecimal("InvoicedActivitiesAmount");

                    // Each invoiced amount lands in the bucket for the month of its activity date.
                    AddSalaryAmount(employeeId, date, amount);
                }
            }
        }

        private void ReadMutationAmount()
        {
            using (IDbSelectCommand command = GetSelectBilledMutationCommand())
            {
                command.Execute();
                while (command.Read())
                {
                    // This is the latest invoiced activity date within the group, so the whole
                    // distribution is booked in one month.
                    DateTime date = command.GetDateTime("MaxOfInvoicedActivitiesDate");
                    string fixedTurnoverDistribution = command.GetString("FixedTurnoverDistribution");
                    // The JSON text is parsed into an amount per employee id, and each amount is
                    // added as a mutation to that employee's bucket.
                    IDictionary<Guid, decimal> distribution = FixedTurnoverLogic.DistributionFromJsonToDictionary(fixedTurnoverDistribution);
                    foreach (var dist in distribution)
                    {
                        AddMutationAmount(dist.Key, date, dist.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Haal de tijdsregels op.
        /// - TijdsregelDatum
        /// - TijdsregelMinuten
        /// - TijdsregelMedewerker[GUID]
        /// voor gewone cliëntendossiers (type=Normal)
        /// </summary>
        private IDbSelectCommand GetSelectHoursCommand()
        {
            IDbSelectCommand command = DataCommandFactory.Instance.GetSelectDataCommand();
            command.TableName = "Activities";
            command.AddInnerJoin("Cases", "ActivitiesCaseGUID", "CasesGUID");
            command.AddField("ActivitiesDate");
            command.AddField("ActivitiesDuration");
            command.AddField("ActivitiesLawyerGUID");
            // Only Normal cases count, and only activities that are neither deleted nor canceled.
            command.Where.AddWhere("CasesType", CaseType.Normal);
            command.Where.AddWhere("ActivitiesIsDeleted", false);
            command.Where.AddWhere("ActivitiesIsCanceled", false);
            // The range runs from the first to the last day of the report year.
            command.Where.AddWhereBetween("ActivitiesDate", new DateTime(Year.TypedAnswer, 1, 1), new DateTime(Year.TypedAnswer, 12, 31));
            // Restricted to the ids of the selected employees.
            command.Where.AddWhere("ActivitiesLawyerGUID", Employees.TypedAnswer.Select(employee => employee.Id));
            return command;
        }

        private IDbSelectCommand GetSelectBilledSalaryCommand()
        {
            // Selects invoiced activities for the selected employees in the report year that are
            // neither deleted nor credited and have a non-zero amount.
            IDbSelectCommand command = DataCommandFactory.Instance.GetSelectDataCommand();
            command.TableName = "InvoicedActivities";
            command.AddField("InvoicedActivitiesDate");
            command.AddField("InvoicedActivitiesAmount");
            command.AddField("InvoicedActivitiesEmployeeGUID");
            command.Where.AddWhere("InvoicedActivitiesIsDeleted", false);
            command.Where.AddWhere("InvoicedActivitiesIsCredited", false);
            command.Where.AddWhere("InvoicedActivitiesAmount", decimal.Zero, DbFieldComparer.NOT_EQUAL);
            command.Where.AddWhereBetween("InvoicedActivitiesDate", new DateTime(Year.TypedAnswer, 1, 1), new DateTime(Year.TypedAnswer, 12, 31));
            command.Where.AddWhere("InvoicedActivitiesEmployeeGUID", Employees.TypedAnswer.Select(employee => employee.Id));
            return command;
        }

        private IDbSelectCommand GetSelectBilledMutationCommand()
        {
            // Selects fixed turnover of type Mutaties on debit, non-concept invoices that is
            // neither credited nor deleted. Grouping by the distribution text yields one row per
            // distinct distribution, together with the latest invoiced activity date among its
            // joined rows.
            IDbSelectCommand command = DataCommandFactory.Instance.GetSelectDataCommand();
            command.TableName = "FixedTurnover";
            command.AddInnerJoin("InvoicedActivities", "FixedTurnoverInvoiceGUID", "InvoicedActivitiesInvoiceGUID");
            command.AddInnerJoin("Invoices", "FixedTurnoverInvoiceGUID", "InvoicesGUID");
            command.AddMax("InvoicedActivitiesDate");
            command.AddField("FixedTurnoverDistribution");
            command.Where.AddWhere("FixedTurnoverType", TurnoverType.Mutaties);
            command.Where.AddWhere("FixedTurnoverIsCredited", false);
            command.Where.AddWhere("FixedTurnoverIsDeleted", false);
            command.Where.AddWhere("InvoicedActivitiesDate", new DateTime(Year.TypedAnswer, 1, 1), DbFieldComparer.GREATER_EQUAL);
            command.Where.AddWhere("InvoicesIsConcept", false);
            command.Where.AddWhere("InvoicesIsDebet", true);
            command.AddGroupByField("FixedTurnoverDistribution");
            return command;
        }

        private void AddMinutesWorked(Guid employeeId, DateTime date, int minutes)
        {
            // All three Add methods share GetRowData, so hours, salary and mutation amounts for
            // one employee and month end up in the same bucket.
            RowData data = GetRowData(employeeId, date);
            data.MinutesWorked += minutes;
        }

        private void AddSalaryAmount(Guid employeeId, DateTime date, decimal amount)
        {
            RowData data = GetRowData(employeeId, date);
            data.SalaryBilled += amount;
        }

        private void AddMutationAmount(Guid employeeId, DateTime date, decimal amount)
        {
            RowData data = GetRowData(employeeId, date);
            data.SalaryMutation += amount;
        }

        private decimal GetBilledAmount(Guid employeeId, int year, int month)
        {
            return GetRowData(employeeId, year, month).AmountBilled;
        }

        private decimal GetTotalBilled(Guid employeeId)
        {
            return _data.Where(data => data.EmployeeId == employeeId).Sum(data => data.SalaryBilled);
        }

        private int GetTotalMinutesWorked(Guid employeeId)
        {
            return _data.Where(data => data.EmployeeId == employeeId).Sum(data => data.MinutesWorked);
        }

        private RowData GetRowData(Guid employeeId, DateTime date)
        {
            return GetRowData(employeeId, date.Year, date.Month);
        }

        private RowData GetRowData(Guid employeeId, int year, int month)
        {
            // A linear search over _data. When nothing matches, a zeroed bucket is created and
            // stored, so callers never get null and a later lookup returns the same object.
            RowData data = _data.FirstOrDefault(d => d.EmployeeId == employeeId && d.Year == year && d.Month == month);
            if (data == null)
            {
                data = new RowData
                {
                    EmployeeId = employeeId,
                    Year = year,
                    Month = month,
                };
                _data.Add(data);
            }

            return data;
        }
   
        private void AddLegenda()
        {
            _document.Blocks.Add(ReportParagraphs.H1("Legenda"));
            // The legend explains only the hours and billed-turnover columns, one row per entry.
            Table table = CreateLegendaTable(100);
            AddLegendaRow(table, "Uren: Declarabel", "Ingevoerde tijd voor cliëntendossiers. Niet opgenomen zijn geannuleerde uren en uren in interne dossiers, insolventies, incasso's of procureursdossiers.");
            AddLegendaRow(table, "Omzet: Gedeclareerd", "Bedrag dat voor de tijdregels uit de betreffende maand/periode is gedeclareerd. Alleen opgenomen zijn bedragen voortkomend uit een uurtarief en eventueel gegeven kortingen. Indien er korting is gegeven op een declaratie die over meerdere maanden loopt is de korting alleen in de laatste maand verwerkt. Niet opgenomen zijn bedragen voor nog te declareren uren, toevoegingen, vaste-prijs-dossiers, abonnementen, insolventies of incasso's.");
            _document.Blocks.Add(table);
        }

        private string FormatHours(decimal hours)
        {
            // Zero renders as an empty cell rather than "0.0", which keeps months without data
            // visually blank.
            if (hours == decimal.Zero)
            {
                return "";
            }
            else
            {
                // One decimal place: 90 minutes, which is 1.5 hours, shows as 1.5 with the
                // culture's decimal separator.
                return hours.ToString("0.0");
            }
        }

        private string FormatMoney(decimal amount)
        {
            if (amount == decimal.Zero)
            {
                return "";
            }
            else
            {
                // Grouping separators and no decimals: 12345.6 shows as 12,346 in a culture that
                // groups with commas.
                return amount.ToString("#,###0");
            }
        }

        private string FormatPercentage(decimal pct)
        {
            if (pct == decimal.Zero)
            {
                return "";
            }
            else
            {
                // P0 multiplies by 100 and shows no decimals: 0.9 becomes 90%, with spacing and
                // symbol placement set by the culture.
                return pct.ToString("P0");
            }
        }

        private decimal GetTargetPercentage(decimal actual, decimal target)
        {
            // A zero target returns zero instead of dividing by zero, and FormatPercentage then
            // shows that zero as blank.
            if (target == decimal.Zero)
            {
                return decimal.Zero;
            }
            else
            {
                return decimal.Divide(actual, target);
            }
        }

        /// <summary>
        /// One bucket of raw sums for an employee in one month; hours and billed turnover are
        /// derived from those sums on each read.
        /// </summary>
        private class RowData
        {
            public Guid EmployeeId;
            public int Year;
            public int Month;
            public int MinutesWorked;
            public decimal SalaryBilled;
            public decimal SalaryMutation;

            public decimal HoursWorked
            {
                get
                {
                    // Minutes are converted to decimal hours: 90 minutes give 1.5.
                    return decimal.Divide(MinutesWorked, new decimal(60));
                }
            }

            public decimal AmountBilled
            {
                get
                {
                    // Combines the invoiced hourly amounts with the employee's share of mutation
                    // turnover.
                    return SalaryBilled + SalaryMutation;
                }
            }
        }
    }
}
