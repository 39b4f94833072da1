/*
 * Builds a report for one case that lists hours, fees and disbursements within a chosen date
 * range. ReadData loads the case and fills the shared _data list with activity rows, then with
 * disbursement rows. GenerateDocument later turns that list into a title, a period line and up to
 * three tables: per-lawyer totals, individual time entries and individual disbursements.
 * GenerateDocument needs ReadData to have run first, because it reads _case and _data without
 * checking them. Activity amounts start as rate times hours and are then replaced by invoiced sums
 * wherever the activity was invoiced.
 */
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using IxdeRel.WpfDocument;
using static UriosCommon.BusinessLayer.Configuration;

namespace IxdeRel.Reports
{
    /// <summary>
    /// Report questions are public fields so the base report can read their answers; the
    /// constructor registers them in display order.
    /// </summary>
    public class CaseHoursAndDisbursements : ManagementReportAbstract
    {
        /// <summary>
        /// Holds activity and disbursement rows together; the table builders tell them apart by
        /// runtime type.
        /// </summary>
        private List<RowData> _data;
        private Case _case;

        public ReportQuestion<Guid> CaseId = new ReportQuestion<Guid>
        {
            Question = "Dossier",
            QuestionType = QuestionTypeEnum.Case
        };
        /// <summary>
        /// Defaults to 1 January of the current year, and EndDate to 31 December, so the default
        /// range covers the whole current year.
        /// </summary>
        public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime>
        {
            Question = "Vanaf",
            Answer = new DateTime(DateTime.Today.Year, 1, 1),
            QuestionType = QuestionTypeEnum.Date
        };
        public ReportQuestion<DateTime> EndDate = new ReportQuestion<DateTime>
        {
            Question = "Tot en met",
            Answer = new DateTime(DateTime.Today.Year, 12, 31),
            QuestionType = QuestionTypeEnum.Date
        };
        public ReportQuestion<bool> ShowCancelledItems = new ReportQuestion<bool>
        {
            Question = "Ook geannuleerde uren en verschotten tonen",
            Answer = false,
            QuestionType = QuestionTypeEnum.YesNo
        };

        /// <summary>
        /// Common row shape; the total and summary rows reuse it with Date left at its default and
        /// RecordId unset.
        /// </summary>
        private class RowData
        {
            public Guid RecordId { get; set; }
            public DateTime Date { get; set; }
            public string Description { get; set; }
            public decimal Amount { get; set; }
        }

        private class ActivityRowData : RowData
        {
            public string LawyerName { get; set; }
            /// <summary>
            /// Minutes, as Hours divides it by 60.
            /// </summary>
            public int Duration { get; set; }
            public decimal HourFee { get; set; }
            public int DayOrder { get; set; }

            public decimal Hours
            {
                // The cast to decimal before dividing keeps fractions, so 90 minutes gives 1.5
                // rather than the integer result 1.
                get { return (decimal)Duration / 60; }
            }
        }

        /// <summary>
        /// Has no fields of its own; the type alone makes the row render with empty lawyer,
        /// duration and hour-fee cells.
        /// </summary>
        private class DisbursementRowData : RowData {}

        public CaseHoursAndDisbursements()
        {
            _title = "Dossier: Uren, honorarium en verschotten";
            _questions = new List<ReportQuestion>
            {
                CaseId,
                StartDate,
                EndDate,
                ShowCancelledItems
            };
        }

        protected override void GenerateDocument()
        {
            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_case.NameAndNumber));
            _document.Blocks.Add(CreatePeriodParagraph(StartDate.TypedAnswer, EndDate.TypedAnswer));
            AddTotalTable();
            AddActivitiesTable();
            AddDisbursementsTable();
        }

        /// <summary>
        /// Shown only when there is at least one activity row, so a case that has only
        /// disbursements gets no totals table.
        /// </summary>
        private void AddTotalTable()
        {
            bool containsActivities = _data.Any(row => row is ActivityRowData);
            bool containsDisbursements = _data.Any(row => row is DisbursementRowData);

            if (!containsActivities)
            {
                return;
            }
            AddH1("Totaal");
            var table = NewTable();
            AddTableHead(table, "", "Medewerker", "Omschrijving", "Uren", "Uurtarief", "Bedrag");

            // One row per lawyer name; each row's hour fee is an average, for example 180 minutes
            // and an amount of 300 give 3 hours and a fee of 100.
            foreach (var rowGroup in _data.Where(row => row is ActivityRowData).Cast<ActivityRowData>().GroupBy(row => row.LawyerName))
            {
                var rowData = new ActivityRowData
                {
                    LawyerName = rowGroup.Key,
                    Duration = rowGroup.Sum(row => row.Duration),
                    Amount = rowGroup.Sum(row => row.Amount)
                };
                rowData.HourFee = CalculateHourFee(rowData.Amount, rowData.Hours);
                AddRowData(table, rowData);
            }

            // Every disbursement is collapsed into a single row whose amount is the sum of all
            // disbursement amounts.
            if (containsDisbursements)
            {
                var disbursementRowData = new DisbursementRowData()
                {
                    Description = "Verschotten",
                    Amount = _data.Where(row => row is DisbursementRowData).Sum(row => row.Amount)
                };
                AddRowData(table, disbursementRowData);
            }

            // HourFee stays 0 here, so the grand total shows no rate. Duration counts activities
            // only, while Amount adds activities and disbursements.
            var totalData = new ActivityRowData()
            {
                Description = "Totaal",
                Duration = _data.Where(row => row is ActivityRowData).Cast<ActivityRowData>().Sum(row => row.Duration),
                Amount = _data.Sum(row => row.Amount)
            };
            AddTotalRow(table, totalData);

            _document.Blocks.Add(table);
        }

        private void AddActivitiesTable()
        {
            if (!_data.Any(row => row is ActivityRowData))
            {
                return;
            }
            AddH1("Tijdregels");
            var table = NewTable();
            AddTableHead(table, "Datum", "Medewerker", "Omschrijving", "Uren", "Uurtarief", "Bedrag");
            // A deferred query, so the foreach and both Sum calls each re-run it over the same
            // _data and total the same rows that are listed.
            var activities = _data.Where(row => row is ActivityRowData).Cast<ActivityRowData>().OrderBy(row => row.Date).ThenBy(row => row.DayOrder);

            foreach (var activity in activities)
            {
                AddRowData(table, activity);
            }
            var totalData = new ActivityRowData
            {
                Description = "Totaal tijdregels",
                Duration = activities.Sum(row => row.Duration),
                Amount = activities.Sum(row => row.Amount)
            };
            // Gives the average rate over all listed entries, or 0 when the total duration is
            // zero.
            totalData.HourFee = CalculateHourFee(totalData.Amount, totalData.Hours);
            AddTotalRow(table, totalData);

            _document.Blocks.Add(table);
        }

        private void AddDisbursementsTable()
        {
            if (!_data.Any(row => row is DisbursementRowData))
            {
                return;
            }
            AddH1("Verschotten");
            var table = NewTable();
            // Empty headings keep the six-column layout, because every row still adds a lawyer,
            // duration and hour-fee cell.
            AddTableHead(table, "Datum", "", "Omschrijving", "", "", "Bedrag");
            var disbursements = _data.Where(row => row is DisbursementRowData).Cast<DisbursementRowData>().OrderBy(row => row.Date);
            foreach (var disbursement in disbursements)
            {
                AddRowData(table, disbursement);
            }
            var totalData = new DisbursementRowData
            {
                Description = "Totaal verschotten",
                Amount = disbursements.Sum(row => row.Amount)
            };
            AddTotalRow(table, totalData);
            _document.Blocks.Add(table);
        }

        /// <summary>
        /// Six fixed-width columns in a single row group; every row added later must supply exactly
        /// six cells in this order.
        /// </summary>
        private Table NewTable()
        {
            return new Table
            {
                CellSpacing = 0,
                RowGroups = { new TableRowGroup() },
                Columns =
                {
                    new TableColumn{ Width = new GridLength(90) },
                    new TableColumn{ Width = new GridLength(150) },
                    new TableColumn{ Width = new GridLength(260) },
                    new TableColumn{ Width = new GridLength(60) },
                    new TableColumn{ Width = new GridLength(70) },
                    new TableColumn{ Width = new GridLength(70) }
                }
            };
        }

        /// <summary>
        /// Expects at least six headings, or indexing throws. The first three are left-aligned and
        /// the last three are right-aligned, like the data cells.
        /// </summary>
        private void AddTableHead(Table table, params string[] heads)
        {
            TableRow row = new TableRow();
            for (int i = 0; i < 3; i++)
            {
                row.Cells.Add(new TableCell(ReportParagraphs.StandardBold(heads[i])));
            }
            for (int i = 3; i < 6; i++)
            {
                row.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(heads[i])));
            }
            row.SetBottomLine();
            table.RowGroups[0].Rows.Add(row);
        }

        /// <summary>
        /// Relies on AddRowData appending the new row last, so Last() is the row just added and
        /// gets the top line and bold font.
        /// </summary>
        private void AddTotalRow(Table table, RowData rowData)
        {
            AddRowData(table, rowData);
            var row = table.RowGroups[0].Rows.Last();
            row.SetTopLine();
            row.SetRowFontBold();
        }

        /// <summary>
        /// Each helper adds exactly one cell, even when it is empty, so cells line up with the
        /// columns from NewTable.
        /// </summary>
        private void AddRowData(Table table, RowData rowData)
        {
            TableRow row = new TableRow();

            AddDateToRow(row, rowData);
            AddLawyerNameToRow(row, rowData);
            AddDescriptionToRow(row, rowData);
            AddDurationToRow(row, rowData);
            AddHourFeeToRow(row, rowData);
            AddAmountToRow(row, rowData);

            table.RowGroups[0].Rows.Add(row);
        }

        private void AddDateToRow(TableRow row, RowData rowData)
        {
            // Total and summary rows leave Date at its default, and that value is expected to fail
            // ValidDate and give an empty cell.
            if (rowData.Date.ValidDate())
            {
                row.Cells.Add(new TableCell(ReportParagraphs.Standard(rowData.Date.ToShortDutchDate())));
            }
            else
            {
                row.Cells.Add(new TableCell());
            }
        }

        private void AddLawyerNameToRow(TableRow row, RowData rowData)
        {
            if (rowData is ActivityRowData activity && !string.IsNullOrEmpty(activity.LawyerName))
            {
                row.Cells.Add(new TableCell(ReportParagraphs.Standard(activity.LawyerName)));
            }
            else
            {
                row.Cells.Add(new TableCell());
            }
        }

        private void AddDescriptionToRow(TableRow row, RowData rowData)
        {
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(rowData.Description)));
        }

        private void AddDurationToRow(TableRow row, RowData rowData)
        {
            if (rowData is ActivityRowData activity)
            {
                row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(FormatDuration(activity.Duration, false))));
            }
            else
            {
                row.Cells.Add(new TableCell());
            }
        }

        private void AddHourFeeToRow(TableRow row, RowData rowData)
        {
            // A zero rate, for example on a cancelled entry or the grand total row, shows as an
            // empty cell instead of 0.
            if (rowData is ActivityRowData activity && activity.HourFee != 0)
            {
                row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(activity.HourFee))));
            }
            else
            {
                row.Cells.Add(new TableCell());
            }
        }

        private void AddAmountToRow(TableRow row, RowData rowData)
        {
            // Zero amounts are likewise left blank.
            if (rowData.Amount != 0)
            {
                row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(rowData.Amount))));
            }
            else
            {
                row.Cells.Add(new TableCell());
            }
        }

        /// <summary>
        /// Starts from a new list on each run, so rows do not build up across repeated runs.
        /// </summary>
        protected override void ReadData()
        {
            _data = new List<RowData>();
            _case = new Case(CaseId.TypedAnswer);
            ReadActivities();
            ReadDisbursements();
        }

        private void ReadActivities()
        {
            // The order matters: FixBilledActivities looks up rows that this call has already
            // added to _data.
            ReadActivitiesWithHourFee();
            FixBilledActivities();
        }

        private void ReadActivitiesWithHourFee()
        {
            var feePolicy = _case.FeePolicy;
            // The setting decides where the rate factor is applied, and minutes is the default
            // when the setting is missing.
            var timeBillableUnit = (TimeBillableUnit)Configuration.Instance.GetSettingAsInteger("ActivityBillableTimeUnit", (int)TimeBillableUnit.Minute);
            using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = "Activities";
                select.Where.AddWhere("ActivitiesCaseGUID", CaseId.TypedAnswer);
                select.Where.AddWhere("ActivitiesIsDeleted", false);
                if (!ShowCancelledItems.TypedAnswer)
                {
                    select.Where.AddWhere("ActivitiesIsCanceled", false);
                }
                select.Where.AddWhereBetween("ActivitiesDate", StartDate.TypedAnswer, EndDate.TypedAnswer);
                // With an inner join, activities that have no matching lawyer row are not
                // returned.
                select.AddInnerJoin("Lawyers", "ActivitiesLawyerGUID", "LawyersGUID", true);

                select.AddField("ActivitiesGUID");
                select.AddField("ActivitiesDate");
                select.AddField("ActivitiesDescription");
                select.AddField("ActivitiesDuration");
                select.AddField("ActivitiesRateFactor");
                select.AddField("ActivitiesIsCanceled");

                select.AddField("LawyersGUID");
                select.AddField("LawyersName");

                select.Execute();
                while (select.Read())
                {
                    var row = new ActivityRowData
                    {
                        RecordId = select.GetGuid("ActivitiesGUID"),
                        Date = select.GetDateTime("ActivitiesDate"),
                        LawyerName = select.GetString("LawyersName"),
                        Description = select.GetString("ActivitiesDescription"),
                        Duration = select.GetInteger("ActivitiesDuration")
                    };
                    var lawyerGuid = select.GetGuid("LawyersGUID");
                    var rateFactor = select.GetDecimal("ActivitiesRateFactor");
                    var isCanceled = select.GetBoolean("ActivitiesIsCanceled");

                    // With no fee policy, or no rate for this lawyer on this date, the fee becomes
                    // 0 and so does the amount.
                    row.HourFee = feePolicy?.GetHourRate(lawyerGuid, row.Date)?.HourFee ?? 0;
                    // Both branches give the same amount but show it differently. For factor 1.5
                    // and 40 minutes at 100, minute mode shows a fee of 150 over 40 minutes, while
                    // the other mode shows 100 over 60 minutes; either way the amount is 100.
                    if (timeBillableUnit == TimeBillableUnit.Minute)
                    {
                        row.HourFee *= rateFactor;
                    }
                    else
                    {
                        // The cast truncates, so factor 1.5 on 25 minutes gives 37, not 37.5.
                        row.Duration = (int)(rateFactor * row.Duration);
                    }
                    // Cancelled entries reach this point only when ShowCancelledItems is set; they
                    // stay listed with a zero amount.
                    if (isCanceled)
                    {
                        row.HourFee = 0;
                        row.Description += " (geannuleerd)";
                    }
                    // Computed last, after the factor and the cancellation have both changed the
                    // fee or the duration.
                    row.Amount = row.HourFee * row.Hours;
                    _data.Add(row);
                }
            }
        }

        private void FixBilledActivities()
        {
            using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                // Sums invoiced amounts per activity. The date filter applies to the invoiced
                // date, not the activity's own date.
                select.TableName = "InvoicedActivities";
                select.Where.AddWhere("InvoicedActivitiesCaseGUID", CaseId.TypedAnswer);
                select.Where.AddWhere("InvoicedActivitiesIsDeleted", false);
                select.Where.AddWhereBetween("InvoicedActivitiesDate", StartDate.TypedAnswer, EndDate.TypedAnswer);
                select.AddField("InvoicedActivitiesActivityGUID");
                select.AddSum("InvoicedActivitiesAmount");
                select.AddGroupByField("InvoicedActivitiesActivityGUID");
                select.Execute();
                while (select.Read())
                {
                    Guid activityId = select.GetGuid("InvoicedActivitiesActivityGUID");
                    // The summed column is read back under the name the query builder gives it.
                    decimal amount = select.GetDecimal("SumOfInvoicedActivitiesAmount");

                    // At this point _data holds only activities, since disbursements are read
                    // afterwards. Invoiced activities that were not loaded, for example because
                    // they were filtered out, are skipped. This also replaces the zero amount of a
                    // cancelled row that was invoiced.
                    if (_data.SingleOrDefault(data => data.RecordId == activityId) is ActivityRowData activity)
                    {
                        activity.Amount= amount;
                        // Derives the displayed rate from the invoiced amount, for example 120
                        // over 90 minutes gives 80.
                        activity.HourFee = CalculateHourFee(amount, activity.Hours);
                    }
                }
            }
        }

        private void ReadDisbursements()
        {
            using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = "Disbursements";
                select.Where.AddWhere("DisbursementsCaseGUID", CaseId.TypedAnswer);
                select.Where.AddWhere("DisbursementsIsDeleted", false);
                if (!ShowCancelledItems.TypedAnswer)
                {
                    select.Where.AddWhere("DisbursementsIsCanceled", false);
                }
                select.Where.AddWhereBetween("DisbursementsDate", StartDate.TypedAnswer, EndDate.TypedAnswer);

                select.AddField("DisbursementsGUID");
                select.AddField("DisbursementsDate");
                select.AddField("DisbursementsDescription");
                select.AddField("DisbursementsAmount");
                select.AddField("DisbursementsIsCanceled");

                select.Execute();
                while (select.Read())
                {
                    var row = new DisbursementRowData
                    {
                        RecordId = select.GetGuid("DisbursementsGUID"),
                        Date = select.GetDateTime("DisbursementsDate"),
                        Description = select.GetString("DisbursementsDescription"),
                        Amount = select.GetDecimal("DisbursementsAmount")
                    };
                    // A cancelled disbursement stays listed, but it adds nothing to the totals.
                    if (select.GetBoolean("DisbursementsIsCanceled"))
                    {
                        row.Amount = 0;
                        row.Description += " (geannuleerd)";
                    }
                    _data.Add(row);
                }
            }
        }

        private decimal CalculateHourFee(decimal amount, decimal hours)
        {
            // Avoids dividing by zero for rows or groups whose total duration is zero.
            if (hours == 0)
            {
                return 0;
            }
            return amount / hours;
        }
    }
}
