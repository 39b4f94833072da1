/*
 * Produces a fee report for one client, limited to activities dated within the chosen period.
 * ReadData queries activities joined to their case, lawyer and client share, and stores one
 * ActivityByCase per row in _activities. It then fills each row's hour rate from the fee policy
 * cache. GenerateDocument lays out the title and period, then one table per case, with a row per
 * activity and a total row. ReadData must run before GenerateDocument, because every document
 * method reads _activities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    /// <summary>
    /// Titel: Toevoeging: Honorarium bij intrekking
    /// </summary>
    public class ProDeoSalaryIfCancelled : ManagementReportAbstract
    {
        #region Questions
        /// <summary>
        /// The chosen client both filters the activity-to-client links and supplies the name shown
        /// in the title.
        /// </summary>
        public ReportQuestion<Guid> ClientId;
        /// <summary>
        /// Defaults to 1 January 2000. AddIntroduction treats any start date in the year 2000 as
        /// open and shows the earliest activity date instead.
        /// </summary>
        public ReportQuestion<DateTime> StartDate;
        /// <summary>
        /// Defaults to today's date with the time part set to midnight. It is used as an inclusive
        /// upper bound in ReadData.
        /// </summary>
        public ReportQuestion<DateTime> EndDate;

        #endregion
        /// <summary>
        /// Filled by ReadData in order of date, then day order. AddHourRates, AddIntroduction,
        /// GetCaseIds, GetCaseNameAndNumber and AddCaseTable all read from this list.
        /// </summary>
        List<ActivityByCase> _activities;

        public ProDeoSalaryIfCancelled()
        {
            ClientId = new ReportQuestion<Guid> { Question = "Cliënt", QuestionType = QuestionTypeEnum.Client };
            StartDate = new ReportQuestion<DateTime> { Question = "Vanaf", Answer = new DateTime(2000, 1, 1), QuestionType = QuestionTypeEnum.Date };
            EndDate = new ReportQuestion<DateTime> { Question = "Tot en met", Answer = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day), QuestionType = QuestionTypeEnum.Date };

            NeedsModuleManagementReports = false;
            _title = "Toevoeging: Honorarium bij intrekking";
            _description = "Rekent op basis van het tariefbeleid uit welk honorarium er in rekening wordt gebracht indien de toevoeging wordt ingetrokken.";
            _questions = new List<ReportQuestion> { ClientId, StartDate, EndDate };
        }

        /// <summary>
        /// Reads every matching row into a fresh list, so a repeated run does not keep rows from an
        /// earlier run. Hour rates are filled in only after the whole list has been read.
        /// </summary>
        protected override void ReadData()
        {
            _activities = new List<ActivityByCase>();
            using (var subCommand = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                // These four tables are joined through the equality conditions added below, not
                // through explicit joins.
                subCommand.TableName = "Activities,Cases,Lawyers,ActivityForClient";
                subCommand.AddField("CasesGUID");
                subCommand.AddField("CasesNumber");
                subCommand.AddField("CasesName");
                subCommand.AddField("CasesFeePolicyGUID");
                subCommand.AddField("LawyersCode");
                subCommand.AddField("LawyersName");
                subCommand.AddField("ActivitiesDate");
                subCommand.AddField("ActivitiesDuration");
                subCommand.AddField("ActivitiesRateFactor");
                subCommand.AddField("ActivitiesDescription");
                subCommand.AddField("ActivityForClientPercentage");
                subCommand.AddField("ActivitiesLawyerGUID");


                // Keeps only link rows for the chosen client. Each row carries that client's share
                // of the activity in ActivityForClientPercentage.
                subCommand.Where.AddWhere("ActivityForClientClientGUID", ClientId.TypedAnswer);
                subCommand.Where.AddWhere("ActivitiesGUID=ActivityForClientActivityGUID");
                subCommand.Where.AddWhere("ActivitiesCaseGUID=CasesGUID");
                subCommand.Where.AddWhere("ActivitiesLawyerGUID=LawyersGUID");

                // Both date bounds are inclusive, so activities on the start date and on the end
                // date are both included.
                subCommand.Where.AddWhere("ActivitiesDate", StartDate.TypedAnswer, DbFieldComparer.GreaterThanOrEqualTo);
                subCommand.Where.AddWhere("ActivitiesDate", EndDate.TypedAnswer, DbFieldComparer.LessThanOrEqualTo);
                subCommand.Where.AddWhere("ActivitiesIsDeleted", false);
                // The day order decides the sequence within a single date. AddCaseTable later
                // sorts by Date with OrderBy, which is stable, so this sequence within a day is
                // kept.
                subCommand.AddOrderByField("ActivitiesDate");
                subCommand.AddOrderByField("ActivitiesDayOrder");
                subCommand.Execute();
                while (subCommand.Read())
                {
                    var activity = new ActivityByCase
                    {
                        CaseId = subCommand.GetGuid("CasesGUID"),
                        CaseName = subCommand.GetString("CasesName"),
                        CaseNumber = subCommand.GetString("CasesNumber"),
                        FeePolicyId = subCommand.GetGuid("CasesFeePolicyGUID"),
                        LawyerId = subCommand.GetGuid("ActivitiesLawyerGUID"),
                        LawyerCode = subCommand.GetString("LawyersCode"),
                        LawyerName = subCommand.GetString("LawyersName"),
                        Date = subCommand.GetDateTime("ActivitiesDate"),
                        Description = subCommand.GetString("ActivitiesDescription"),
                        Percentage = subCommand.GetDecimal("ActivityForClientPercentage"),
                        Factor = subCommand.GetDecimal("ActivitiesRateFactor"),
                        Duration = subCommand.GetInteger("ActivitiesDuration"),
                    };
                    _activities.Add(activity);
                }
            }

            AddHourRates();
        }

        /// <summary>
        /// Looks up the rate for each activity from its case's fee policy, its lawyer and its date,
        /// so a rate change during the period shows per row. Until this runs, HourRate is 0 and so
        /// is Amount.
        /// </summary>
        private void AddHourRates()
        {
            foreach (var activity in _activities)
            {
                decimal hourRate = FeePolicyCache.Instance.GetHourRate(activity.FeePolicyId, activity.LawyerId, activity.Date);
                activity.HourRate = hourRate;
            }
        }

        /// <summary>
        /// Adds the title with the client's full name. It then adds either the period line or a
        /// notice that no time entries were found.
        /// </summary>
        private void AddIntroduction()
        {
            var client = new Client(ClientId.TypedAnswer);

            _document.Blocks.Add(ReportParagraphs.DocumentTitle($"Opgelopen honorarium voor {client.FullName}"));
            if (_activities.Any())
            {
                // Example: with the default start of 2000-01-01 and an earliest activity on
                // 2015-03-04, the period is shown as starting on 2015-03-04. Any other start date
                // is shown as entered.
                DateTime startDate = StartDate.TypedAnswer.Year == 2000 ? _activities.Select(a => a.Date).Min() : StartDate.TypedAnswer;
                _document.Blocks.Add(CreatePeriodParagraph(startDate, EndDate.TypedAnswer));
            }
            else
            {
                _document.Blocks.Add(ReportParagraphs.Standard("Geen tijdregels gevonden."));
            }
        }

        /// <summary>
        /// Yields each case once. The case tables appear in the order these ids are returned.
        /// </summary>
        private IEnumerable<Guid> GetCaseIds()
        {
            return _activities.Select(a => a.CaseId).Distinct();
        }

        /// <summary>
        /// Takes the number and name from the first activity of the case and joins them with a
        /// space, leaving out empty parts. It is called only with ids taken from _activities, so a
        /// matching activity exists.
        /// </summary>
        private string GetCaseNameAndNumber(Guid caseId)
        {
            var activity = _activities.Where(a => a.CaseId == caseId).FirstOrDefault();
            return StringTools.JoinSkipEmpty(" ", activity.CaseNumber, activity.CaseName);
        }

        /// <summary>
        /// Writes a heading, the case's fee policy name and a table for one case. The policy is
        /// looked up by case id, not by the FeePolicyId stored on the rows.
        /// </summary>
        private void AddCaseTable(Guid caseId)
        {
            _document.Blocks.Add(ReportParagraphs.H1(GetCaseNameAndNumber(caseId)));
            string feePolicyName = FeePolicyCache.Instance.GetFeePolicyByCaseId(caseId).Name;
            _document.Blocks.Add(ReportParagraphs.Standard($"Tariefbeleid: {feePolicyName}"));

            var table = CreateNewTable();

            // Totals are summed in the same loop that adds the rows, so the total row always
            // matches the rows shown. Example: rows of 30 and 45 minutes with amounts 60 and 90
            // give a total of 75 minutes and 150.
            int totalDuration = 0;
            decimal totalAmount = 0;
            foreach (var activity in _activities.Where(a => a.CaseId == caseId).OrderBy(a => a.Date))
            {
                var newRow = CreateNewRow(activity);
                table.RowGroups[0].Rows.Add(newRow);
                totalDuration += activity.Duration;
                totalAmount += activity.Amount;
            }

            var totalRow = CreateTotalRow(totalDuration, totalAmount);
            // The total row is added last, in the same row group, below all the activity rows.
            table.RowGroups[0].Rows.Add(totalRow);

            _document.Blocks.Add(table);
        }


        /// <summary>
        /// Sets the page to A4 landscape first, then adds the introduction, then one table per
        /// case.
        /// </summary>
        protected override void GenerateDocument()
        {
            SetA4Landscape(_document, 1d);
            AddIntroduction();
            foreach (var caseId in GetCaseIds())
            {
                AddCaseTable(caseId);
            }
        }






        /// <summary>
        /// Builds an eight-column table with fixed widths that add up to 1030, plus a header row.
        /// CreateNewRow and CreateTotalRow must add their cells in this same column order.
        /// </summary>
        private Table CreateNewTable()
        {
            var table = new Table() { CellSpacing = 0 };
            var headerRow = new TableRow();
            // This one row group holds the header, the activity rows and the total row, which is
            // why AddCaseTable adds rows through RowGroups[0].
            table.RowGroups.Add(new TableRowGroup());

            table.Columns.Add(new TableColumn() { Width = new GridLength(80) });
            headerRow.Cells.Add(CreateHeaderCell("Datum", alignRight: false));
            table.Columns.Add(new TableColumn() { Width = new GridLength(250) });
            headerRow.Cells.Add(CreateHeaderCell("Medewerker", alignRight: false));
            table.Columns.Add(new TableColumn() { Width = new GridLength(400) });
            headerRow.Cells.Add(CreateHeaderCell("Omschrijving", alignRight: false));
            table.Columns.Add(new TableColumn() { Width = new GridLength(50) });
            headerRow.Cells.Add(CreateHeaderCell("Tijd", alignRight: true));
            table.Columns.Add(new TableColumn() { Width = new GridLength(75) });
            headerRow.Cells.Add(CreateHeaderCell("Uurtarief", alignRight: true));
            table.Columns.Add(new TableColumn() { Width = new GridLength(50) });
            headerRow.Cells.Add(CreateHeaderCell("Factor", alignRight: true));
            table.Columns.Add(new TableColumn() { Width = new GridLength(50) });
            headerRow.Cells.Add(CreateHeaderCell("Deel", alignRight: true));
            table.Columns.Add(new TableColumn() { Width = new GridLength(75) });
            headerRow.Cells.Add(CreateHeaderCell("Bedrag", alignRight: true));

            table.RowGroups[0].Rows.Add(headerRow);
            table.CellSpacing = 0;

            return table;
        }

        /// <summary>
        /// Fills the eight cells in column order, with the numeric columns aligned right. Amount is
        /// computed from the activity's fields each time it is read.
        /// </summary>
        private TableRow CreateNewRow(ActivityByCase activity)
        {
            var newRow = new TableRow
            {
                Cells = {
                    new TableCell(ReportParagraphs.Standard(NorlaniaToStringConverter.DateToString(activity.Date))),
                    new TableCell(ReportParagraphs.Standard(activity.LawyerName)),
                    new TableCell(ReportParagraphs.Standard(activity.Description)),
                    new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(activity.Duration))),
                    new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(activity.HourRate))),
                    new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.FactorToString(activity.Factor))),
                    new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.PercentageToPrintableString(activity.Percentage))),
                    new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(activity.Amount))),
                }
            };
            return newRow;
        }

        /// <summary>
        /// The empty cells keep the other cells in their columns: "Totaal" goes under the
        /// description, the summed time under Tijd and the summed amount under Bedrag.
        /// </summary>
        private TableRow CreateTotalRow(int duration, decimal amount)
        {
            var newRow = new TableRow
            {
                Cells = {
                    new TableCell(),
                    new TableCell(),
                    new TableCell(ReportParagraphs.StandardBoldAlignedRight("Totaal")),
                    new TableCell(ReportParagraphs.StandardBoldAlignedRight(GlobalMethods.FormatDuration(duration))),
                    new TableCell(),
                    new TableCell(),
                    new TableCell(),
                    new TableCell(ReportParagraphs.StandardBoldAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(amount))),
                }
            };
            Elements.SetTopLine(newRow);
            return newRow;
        }

        /// <summary>
        /// Holds one joined result row, meaning one activity as linked to the chosen client.
        /// HourRate is set after reading, by AddHourRates.
        /// </summary>
        private class ActivityByCase
        {
            public Guid CaseId { get; set; }
            public string CaseName { get; set; }
            public string CaseNumber { get; set; }
            public Guid FeePolicyId { get; set; }
            public Guid LawyerId { get; set; }
            public string LawyerCode { get; set; }
            public string LawyerName { get; set; }
            public DateTime Date { get; set; }
            public string Description { get; set; }
            public int Duration { get; set; }
            public decimal Percentage { get; set; }
            public decimal HourRate { get; set; }
            public decimal Factor { get; set; }

            /// <summary>
            /// Returns the lawyer code, or the lawyer name when the code is null, empty or
            /// whitespace.
            /// </summary>
            public string LawyerCodeOrName
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(LawyerCode)) { return LawyerName; }
                    return LawyerCode;
                }
            }

            /// <summary>
            /// Dividing by 60 turns Duration, taken as minutes, into hours against the hourly rate.
            /// Example: a rate of 120, a duration of 90, a percentage of 1 and a factor of 1.5 give
            /// 120 × 90 × 1 × 1.5 / 60 = 270.
            /// </summary>
            public decimal Amount
            {
                get
                {
                    return (decimal)HourRate * Duration * Percentage * Factor / 60;
                }
            }
        }
    }

}
