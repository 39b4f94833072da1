/*
 * Lists fixed-price cases with their logged hours, billed fixed fee, amount still to bill, total
 * and resulting average hourly fee, followed by a total row. ReadData must call ReadCases first,
 * because it creates the per-case entries in _data. ReadTotalMinutes and ReadBilledFixedFee then
 * update those entries by case id and use the keys to limit their queries. Both the listed rows
 * and the total row go through GetFilteredData, so the totals cover exactly the rows that are
 * shown.
 */
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using UriosCommon;
using UriosCommon.DatabaseLayer.DataQueryReaders;
using UriosCommon.DatabaseLayer.Enumerations;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports {

    public class AverageHourFeeFixedFeeCases : ManagementReportAbstract {
        /// <summary>
        /// Per-case accumulator. The readers fill only the stored fields; the three computed
        /// properties are derived from them on every read.
        /// </summary>
        private class DataRow {
            public Guid CaseId;
            public string CaseNumber;
            public string CaseName;
            public int TotalMinutes;
            public decimal BilledFixedFee;
            public decimal StillToBill;

            /// <summary>
            /// Decimal division keeps the fraction: 450 minutes gives 7.5 hours.
            /// </summary>
            public decimal TotalHours => (decimal)TotalMinutes / 60;
            public decimal TotalAmount => BilledFixedFee + StillToBill;
            /// <summary>
            /// The guard avoids a DivideByZeroException on decimals. For example, 1500 over 7.5
            /// hours gives 200, while a case without hours shows 0.
            /// </summary>
            public decimal AverageHourFee => TotalHours > 0 ? TotalAmount / TotalHours : 0;
        }

        /// <summary>
        /// Keyed by case id. Dictionary.Add in ReadCases throws if the same id is read twice, and
        /// the later readers' indexer throws KeyNotFoundException for any id ReadCases did not add.
        /// </summary>
        private Dictionary<Guid, DataRow> _data = new Dictionary<Guid, DataRow>();

        public AverageHourFeeFixedFeeCases() {
            _title = "Honorarium: Gemiddeld uurtarief, vaste-prijs-dossiers";
            _description = "...";
            // Field initializers run before the constructor body, so MinimumHours already exists
            // when it is placed in the question list.
            _questions = new List<ReportQuestion>() { MinimumHours };
        }

        /// <summary>
        /// Integer answer defaulting to 5. GetFilteredData compares it with hours, not minutes.
        /// </summary>
        public ReportQuestion<int> MinimumHours = new ReportQuestion<int>() {
            Question = "Minimum uren",
            Answer = 5,
            QuestionType = QuestionTypeEnum.Integer,
        };

        protected override void GenerateDocument() {
            _document.Blocks.Add(ReportParagraphs.DocumentTitle("Gemiddeld uurtarief in vaste-prijs-dossiers"));

            var table = NewTableWithHeader();

            // Sorting compares case numbers as strings, so "10" comes before "9".
            foreach (var dataRow in GetFilteredData().OrderBy(data => data.CaseNumber)) {
                AddRow(table, dataRow);
            }

            // The total row is added after every case row so that it ends the table.
            AddTotalRow(table);

            _document.Blocks.Add(table);
        }

        /// <summary>
        /// Seven columns whose widths add up to 610. The flag passed to CreateHeaderCell is true
        /// for the five numeric columns, whose data cells are right-aligned.
        /// </summary>
        private System.Windows.Documents.Table NewTableWithHeader() {
            Table Result = new Table();
            Result.CellSpacing = 0;

            // Add one row group
            TableRowGroup GroupHeader = new TableRowGroup();
            TableRow RowHeader = new TableRow();
            Result.RowGroups.Add(GroupHeader);

            /* Table header */

            // Case number
            Result.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(100) });
            RowHeader.Cells.Add(CreateHeaderCell("Nummer", false));

            // Case name
            Result.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(200) });
            RowHeader.Cells.Add(CreateHeaderCell("Dossiernaam", false));

            // Total hours
            Result.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(50) });
            RowHeader.Cells.Add(CreateHeaderCell("Uren", true));

            // Billed
            Result.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(90) });
            RowHeader.Cells.Add(CreateHeaderCell("Gedeclareerd", true));

            // Still to bill
            Result.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(90) });
            RowHeader.Cells.Add(CreateHeaderCell("Nog te declareren", true));

            // Total
            Result.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(90) });
            RowHeader.Cells.Add(CreateHeaderCell("Totaal", true));

            // Average hour fee
            Result.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(90) });
            RowHeader.Cells.Add(CreateHeaderCell("Gemiddeld uurtarief", true));

            Result.RowGroups[0].Rows.Add(RowHeader);
            Result.CellSpacing = 0;
            return Result;
        }

        private void AddRow(Table table, DataRow dataRow) {
            TableRow row = NewTableRow(dataRow);
            table.RowGroups[0].Rows.Add(row);
        }

        /// <summary>
        /// Used both for case rows and for the total row, so any change here affects both. The cell
        /// order must match the header columns.
        /// </summary>
        private TableRow NewTableRow(DataRow dataRow) {
            return new TableRow() {
                Cells = {
                    new TableCell(ReportParagraphs.Standard(dataRow.CaseNumber)),
                    new TableCell(ReportParagraphs.Standard(dataRow.CaseName)),
                    new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.DecimalToOneDecimalString(dataRow.TotalHours))),
                    new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(dataRow.BilledFixedFee))),
                    new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(dataRow.StillToBill))),
                    new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(dataRow.TotalAmount))),
                    new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(dataRow.AverageHourFee))),
                }
            };
        }

        private void AddTotalRow(Table table) {
            TableRow row = NewTotalRow();
            table.RowGroups[0].Rows.Add(row);
        }

        /// <summary>
        /// Only the stored fields are summed, and DataRow derives the rest. The total average fee
        /// is therefore weighted by hours: 10 hours at 1000 and 30 hours at 1500 give 2500 / 40 =
        /// 62.50, not the mean of the two rates.
        /// </summary>
        private TableRow NewTotalRow() {
            var filteredData = GetFilteredData();

            DataRow dataRow = new DataRow() {
                CaseName = "Totaal",
                TotalMinutes = filteredData.Sum(data => data.TotalMinutes),
                BilledFixedFee = filteredData.Sum(data => data.BilledFixedFee),
                StillToBill = filteredData.Sum(data => data.StillToBill),
            };

            TableRow row = NewTableRow(dataRow);
            // A line above the total row separates it from the case rows.
            Elements.SetTopLine(row);
            return row;
        }

        /// <summary>
        /// Lazily evaluated, so every call and every Sum scans _data again. With the default of 5,
        /// a case with 299 minutes (about 4.98 hours) drops out and one with 300 stays. Cases
        /// without activities have 0 hours and drop out unless the answer is 0 or less.
        /// </summary>
        private IEnumerable<DataRow> GetFilteredData() {
            return _data.Values
                .Where(data => data.TotalHours >= MinimumHours.TypedAnswer);
        }

        /// <summary>
        /// The order matters: the two later readers look up and update entries that ReadCases
        /// created.
        /// </summary>
        protected override void ReadData() {
            ReadCases();
            ReadTotalMinutes();
            ReadBilledFixedFee();
        }

        private void ReadCases() {
            using (IDbSelectCommand selectCommand = DataCommandFactory.Instance.GetSelectDataCommand()) {
                selectCommand.TableName = "Cases";

                // The inner join keeps only cases that have a fee policy, and the type filter
                // below narrows that to fixed-price policies.
                selectCommand.AddInnerJoin("FeePolicies", "CasesFeePolicyGUID", "FeePoliciesGUID", true);

                selectCommand.AddField("CasesGUID");
                selectCommand.AddField("CasesNumber");
                selectCommand.AddField("CasesName");
                selectCommand.AddField("CasesFixedfee");
                selectCommand.AddField("CasesShowForPeriodBilling");
                selectCommand.AddField("FeePoliciesDefaultAmount");

                selectCommand.Where.AddWhere("CasesIsDeleted", false);
                selectCommand.Where.AddWhere("FeePoliciesType", FeePolicyType.FixedPrice.IntegerValue);

                selectCommand.Execute();
                while (selectCommand.Read()) {
                    var data = new DataRow() {
                        CaseId = selectCommand.GetGuid("CasesGUID"),
                        CaseNumber = selectCommand.GetString("CasesNumber"),
                        CaseName = selectCommand.GetString("CasesName"),
                    };

                    // Only cases flagged for period billing get StillToBill; all others keep 0.
                    // The case's own fixed fee is used, falling back to the policy default when it
                    // is 0, so a case fee of 0 with a default of 750 gives 750.
                    if (selectCommand.GetBoolean("CasesShowForPeriodBilling")) {
                        decimal fixedFee = selectCommand.GetDecimal("CasesFixedfee");
                        if (fixedFee == 0) fixedFee = selectCommand.GetDecimal("FeePoliciesDefaultAmount");

                        data.StillToBill = fixedFee;
                    }
                    _data.Add(data.CaseId, data);
                }
            }
        }

        private void ReadTotalMinutes() {
            using (IDbSelectCommand selectCommand = DataCommandFactory.Instance.GetSelectDataCommand()) {
                selectCommand.TableName = "Activities";

                selectCommand.AddField("ActivitiesCaseGUID");
                // Groups by the case id field to get one summed duration per case. The sum is read
                // back under SumOf plus the field name.
                selectCommand.AddGroupByFields();
                selectCommand.AddSum("ActivitiesDuration");

                selectCommand.Where.AddWhere("ActivitiesIsDeleted", false);
                // Limiting the query to _data.Keys ensures every returned id exists for the
                // indexer below. A case with no matching activities returns no row and keeps
                // TotalMinutes at 0.
                selectCommand.Where.AddWhere("ActivitiesCaseGUID", _data.Keys);

                selectCommand.Execute();
                while (selectCommand.Read()) {
                    Guid caseId = selectCommand.GetGuid("ActivitiesCaseGUID");
                    int totalMinutes = selectCommand.GetInteger("SumOfActivitiesDuration");

                    _data[caseId].TotalMinutes = totalMinutes;
                }
            }
        }

        private void ReadBilledFixedFee() {
            using (IDbSelectCommand selectCommand = DataCommandFactory.Instance.GetSelectDataCommand()) {
                selectCommand.TableName = "FixedTurnover";

                selectCommand.AddField("FixedTurnoverCaseGUID");
                selectCommand.AddGroupByFields();
                selectCommand.AddSum("FixedTurnoverAmount");

                selectCommand.Where.AddWhere("FixedTurnoverIsDeleted", false);
                selectCommand.Where.AddWhere("FixedTurnoverCaseGUID", _data.Keys);
                // Only non-deleted turnover of the fixed-fee type counts as billed; a case without
                // any keeps BilledFixedFee at 0.
                selectCommand.Where.AddWhere("FixedTurnoverType", TurnoverType.FixedFee);

                selectCommand.Execute();
                while (selectCommand.Read()) {
                    Guid caseId = selectCommand.GetGuid("FixedTurnoverCaseGUID");
                    var totalAmountFixedFee = selectCommand.GetDecimal("SumOfFixedTurnoverAmount");

                    _data[caseId].BilledFixedFee = totalAmountFixedFee;
                }
            }
        }
    }
}
