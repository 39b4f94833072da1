/*
 * Builds a landscape report that, for each selected employee, shows the time and value of time
 * entries in the chosen period, split three ways: the employee's own hours in cases the employee
 * owns, the employee's own hours in cases owned by others, and hours by colleagues from a second
 * selection in the employee's cases, plus a total. ReadData loads the employee lookup, turns the
 * colleague selection into an id set, fixes the period and loads the data blocks. GenerateDocument
 * needs all of those in place before it runs. Each table row filters the data blocks by case owner
 * and worker, sums them per hour type, and writes a duration cell and a value cell per column.
 */
namespace IxdeRel.Reports
{

    using Norlania.BusinessLogic;
    using Norlania.DataAccess;
    using Norlania.Library.DataTypes;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;
    using UriosCommon;
    using UriosCommon.BusinessLayer;
    using UriosCommon.BusinessLayer.Entities;
    using UriosCommon.BusinessLayer.Entities.Lists;
    using IxdeRel.WpfDocument;
    using static IxdeRel.Reports.SalaryValuationReport;

    /// <summary>
    /// Relies on SalaryValuationReport for the rate questions, the period field and the data blocks
    /// that are read and summed; this class adds only the owner/worker split and its table layout.
    /// </summary>
    public class TalretroBonusReport : SalaryValuationReport
    {
        /// <summary>
        /// Lookup of every employee by Id, filled once on first use; later calls to
        /// InitializeEmployeesDictionary keep this first read.
        /// </summary>
        private Dictionary<Guid, Employee> _employees;
        /// <summary>
        /// Ids of the colleagues chosen under OtherEmployees; only their hours count in the third
        /// column. It is set in ReadData and stays null until that runs.
        /// </summary>
        private HashSet<Guid> _otherEmployeeIds;

        private const int _countColumns = 8;

        /// <summary>
        /// Shown when the licensed name contains "Talretro", or when any report passed on the
        /// command line mentions it.
        /// </summary>
        public override bool VisibleForThisCustomer(string licensedName)
        {
            // string.Contains compares case-sensitively, so a name spelled in another case falls
            // through to the command-line check; a null licensedName throws before that.
            if ( ! licensedName.Contains("Talretro"))
            {
                return GlobalVariables.Instance.CommandLineArguments.Reports
                    .Any(report => report.Contains("Talretro"));
            }
            return true;
        }

        /// <summary>
        /// Both dates default to the previous calendar year as returned by DateTools; ReadData
        /// builds the report period from them.
        /// </summary>
        public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime>
        {
            Answer = DateTools.GetFirstDayOfPreviousYear(),
            Question = "Vanaf",
            QuestionType = QuestionTypeEnum.Date
        };

        public ReportQuestion<DateTime> EndDate = new ReportQuestion<DateTime>
        {
            Answer = DateTools.GetLastDayOfPreviousYear(),
            Question = "Tot en met",
            QuestionType = QuestionTypeEnum.Date
        };

        /// <summary>
        /// No default answer: the table gets one block of rows for each employee picked here, in
        /// the order of this list.
        /// </summary>
        public ReportQuestion<List<Employee>> Employees = new ReportQuestion<List<Employee>>
        {
            Question = "Advocaat / medewerker",
            QuestionType = QuestionTypeEnum.SelectEmployees
        };

        /// <summary>
        /// The constructor preselects all employees here, so by default every colleague except the
        /// case owner counts in the third column.
        /// </summary>
        public ReportQuestion<List<Employee>> OtherEmployees = new ReportQuestion<List<Employee>>
        {
            Question = "Andermans uren",
            QuestionType = QuestionTypeEnum.SelectEmployees
        };

        Dictionary<Guid, DataBlock> _ownHoursOwnCases = new Dictionary<Guid, DataBlock>();
        Dictionary<Guid, DataBlock> _ownHoursOtherCases = new Dictionary<Guid, DataBlock>();
        Dictionary<Guid, DataBlock> _otherHoursOwnCases = new Dictionary<Guid, DataBlock>();

        public TalretroBonusReport()
        {
            _title = "Talretro: Eigen uren en andermans uren in eigen dossiers";
            _description =
                $"Dit rapport is op basis van de datum van de tijdregels. " +
                $"Het verbindt aan elke tijdregel (ongeacht of deze gedeclareerd is of niet) een waarde. " +
                $"Dit rapport toont de waarde van de eigen tijdregels en de tijdregels van collega's " +
                $"in de dossiers van de geselecteerde medewerker(s).";
            // FixedFeeRate and ProDeoRate are not declared in this class; they come from
            // SalaryValuationReport.
            _questions = new List<ReportQuestion>
            {
                StartDate,
                EndDate,
                FixedFeeRate,
                ProDeoRate,
                Employees,
                OtherEmployees
            };

            // Field initializers run before the constructor body, so OtherEmployees already exists
            // here; the call also triggers the one-time employee read.
            this.SelectAllEmployees(OtherEmployees);
        }

        void SelectAllEmployees(ReportQuestion<List<Employee>> question)
        {
            InitializeEmployeesDictionary();
            question.Answer = _employees.Values.ToList();
        }

        void InitializeEmployeesDictionary()
        {
            if (_employees != null)
            {
                return;
            }
            var list = new EmployeeList();
            list.ReadAll();
            // ToDictionary throws if two employees share an Id.
            _employees = list.ToDictionary(employee => employee.Id);
        }

        protected override void ReadData()
        {
            this.InitializeEmployeesDictionary();
            // A HashSet makes the membership test in GetOthersHoursInOwnCases a lookup per block
            // instead of a scan of the selected list.
            this._otherEmployeeIds = this.OtherEmployees.TypedAnswer.Select(employee => employee.Id).ToHashSet();
            _period = new Period(StartDate.TypedAnswer, EndDate.TypedAnswer);
            ReadAllDataBlocks();
        }

        void AddIntroduction()
        {
            _document.Blocks.Add(ReportParagraphs.Standard(
                $"Dit rapport is op basis van de datum van de tijdregels. " +
                $"Het verbindt aan elke tijdregel (ongeacht of deze gedeclareerd is of niet) een waarde. " +
                $"Dit rapport toont de waarde van de eigen tijdregels en de tijdregels van collega's" +
                $"(*) in de dossiers van de geselecteerde medewerker(s)."));

            // Lists the colleagues from the OtherEmployees answer, joined with "en", to explain
            // the (*) marker in the third column header.
            _document.Blocks.Add(ReportParagraphs.Standard(
                $"(*) De kolom andermans uren bevat uren van " +
                $"{this.OtherEmployees.TypedAnswer.Select(employee => employee.FullName).CreateEnumerationText("en")} " +
                $"uitgezonderd de dossiereigenaar."));


        }


        protected override void GenerateDocument()
        {
            SetA4Landscape(_document, 1);
            _document.Blocks.Add(ReportParagraphs.DocumentTitle("Eigen uren en andermans uren in eigen dossiers"));
            _document.Blocks.Add(CreatePeriodParagraph(_period));
            // The introduction and its footnote come before the table, so the (*) in the header
            // refers back to text already shown.
            AddIntroduction();

            // One table holds all employees: each adds a caption row followed by nine figure rows,
            // all in the single row group created by CreateNewTable.
            Table table = CreateNewTable();
            foreach (var employee in Employees.TypedAnswer)
            {
                AddEmployeeRows(table, employee);
            }
            _document.Blocks.Add(table);
        }

        void AddEmployeeRows(Table table, Employee employee) 
        {
            TableRow nameRow = CreateCaptionRow(employee.FullName);
            table.RowGroups[0].Rows.Add(nameRow);
            CreateSubTableForEmployee(table, employee.Id);   
        }

        void SetFontColorForZeroOutputCells(Paragraph paragraph)
        {
            if (paragraph.Inlines.Count() != 1) return;
            string text = paragraph.Inlines.First().ContentStart.GetTextInRun(LogicalDirection.Forward);
            text = text.StripAllNonAlphanumericChars();
            if (text != String.Empty)
            {
                if (text.All(c => c == '0'))
                {
                    paragraph.Foreground = new SolidColorBrush(Colors.Gray);
                }
            }
        }

        Table CreateNewTable()
        {
            var table = new Table { CellSpacing = 0 };
            var firstHeaderRow = new TableRow();
            var secondHeaderRow = new TableRow();

            // The row group must exist before any row is added, since every header and data row
            // goes into RowGroups[0].
            table.RowGroups.Add(new TableRowGroup());

            // One caption column of 200 plus four pairs of 75 and 100 gives nine columns and a
            // total width of 900 device-independent units.
            table.Columns.Add(new TableColumn { Width = new GridLength(200) });
            firstHeaderRow.Cells.Add(CreateHeaderCell("", false));
            secondHeaderRow.Cells.Add(CreateHeaderCell("", false));
            AddDurationAndValueColumns(table, firstHeaderRow, secondHeaderRow, "Eigen uren" + Environment.NewLine + "in eigen dossiers");
            AddDurationAndValueColumns(table, firstHeaderRow, secondHeaderRow, "Eigen uren" + Environment.NewLine + "in andermans dossiers");
            AddDurationAndValueColumns(table, firstHeaderRow, secondHeaderRow, "Andermans(*) uren" + Environment.NewLine + "in eigen dossiers");
            AddDurationAndValueColumns(table, firstHeaderRow, secondHeaderRow, "Totaal");
            table.RowGroups[0].Rows.Add(firstHeaderRow);
            table.RowGroups[0].Rows.Add(secondHeaderRow);
            table.CellSpacing = 0;
            return table;
        }

        private void AddDurationAndValueColumns(
            Table table, TableRow firstRow, TableRow secondRow, string caption)
        {
            // Each call adds two columns and three header cells, one spanning cell in the first
            // row and two in the second, so both header rows stay aligned with the columns.
            table.Columns.Add(new TableColumn { Width = new GridLength(75) });
            table.Columns.Add(new TableColumn { Width = new GridLength(100) });
            var cell = CreateHeaderCell(caption, false);
            cell.ColumnSpan = 2;
            ((Paragraph)cell.Blocks.First()).TextAlignment = TextAlignment.Center;
            firstRow.Cells.Add(cell);
            secondRow.Cells.Add(CreateHeaderCell("Tijdsduur", true));
            secondRow.Cells.Add(CreateHeaderCell("Waarde", true));
        }

        TableRow CreateCaptionRow(string caption)
        {
            return new TableRow
            {
                Cells = { new TableCell(ReportParagraphs.StandardBold(caption)) }
            };
        }

        /// <summary>
        /// The eight hour types come first and the total row last; the bottom line under the total
        /// separates one employee's block from the next caption row.
        /// </summary>
        void CreateSubTableForEmployee(Table table, Guid caseEmployeeId)
        {
            var rows = table.RowGroups[0].Rows;
            rows.Add(CreateTableRow("betalend gedeclareerd", caseEmployeeId, DataBlock.HourType.PerHourBilled));
            rows.Add(CreateTableRow("betalend nog te declareren", caseEmployeeId, DataBlock.HourType.PerHourBillable));
            rows.Add(CreateTableRow("insolventies vold. boedelactief", caseEmployeeId, DataBlock.HourType.InsolvencyBillable));
            rows.Add(CreateTableRow("insolventies onvold. boedelactief", caseEmployeeId, DataBlock.HourType.InsolvencyNotBillable));
            rows.Add(CreateTableRow("vaste prijs of abonnement", caseEmployeeId, DataBlock.HourType.FixedFeeHours));
            rows.Add(CreateTableRow("toevoegingen", caseEmployeeId, DataBlock.HourType.ProDeo));
            rows.Add(CreateTableRow("geannuleerde uren", caseEmployeeId, DataBlock.HourType.CancelledHours));
            rows.Add(CreateTableRow("interne uren", caseEmployeeId, DataBlock.HourType.InternalCases));
            var totalRow = CreateTableRow("totaal", caseEmployeeId, DataBlock.HourType.Total);
            totalRow.SetBottomLine();
            totalRow.SetRowFontBold();
            rows.Add(totalRow);
        }
        
        TableRow CreateTableRow(string caption, Guid caseEmployeeId, DataBlock.HourType blockType)
        {
            var row = new TableRow();
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(caption)));
            // The three columns use disjoint filters on the same blocks, so the total adds them
            // without counting any block twice. Example: in A's cases A wrote 60 minutes, selected
            // colleague B 30 and unselected C 15, and A also wrote 20 in B's case; the row shows
            // 60, 20, 30 and a total of 110, and C's 15 minutes appear nowhere in A's row.
            DurationAndValue durationAndValueOwnHoursOwnCases = GetOwnHoursInOwnCase(caseEmployeeId, blockType);
            // Cells are added in the same order as the header pairs, so changing this order would
            // put figures under the wrong captions.
            AddDurationAndValueCells(row, durationAndValueOwnHoursOwnCases);
            DurationAndValue durationAndValueOwnHoursOtherCases = GetOwnHoursInOthersCases(caseEmployeeId, blockType);
            AddDurationAndValueCells(row, durationAndValueOwnHoursOtherCases);
            DurationAndValue durationAndValueOtherHoursOwnCases = GetOthersHoursInOwnCases(caseEmployeeId, blockType);
            AddDurationAndValueCells(row, durationAndValueOtherHoursOwnCases);
            // The total is built by adding the three column results into a fresh DurationAndValue,
            // so no block is read a second time.
            var durationAndValueTotal = new DurationAndValue();
            durationAndValueTotal
                .Add(durationAndValueOwnHoursOwnCases)
                .Add(durationAndValueOwnHoursOtherCases)
                .Add(durationAndValueOtherHoursOwnCases);
            AddDurationAndValueCells(row, durationAndValueTotal);
            return row;
        }

        void AddDurationAndValueCells(TableRow row, DurationAndValue durationAndValue)
        {
            row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(
                GlobalMethods.FormatDuration(durationAndValue.DurationInMinutes))));
            // A zero value leaves the cell blank while the duration is always printed, so a row
            // can show minutes with no amount.
            row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(
                durationAndValue.ValueInEuros == decimal.Zero 
                    ? string.Empty 
                    : durationAndValue.ValueInEuros.MoneyToPrintableStringWithCurrencySymbol())));
        }

        DurationAndValue GetOwnHoursInOwnCase(Guid caseEmployeeId, DataBlock.HourType blockType)
        {
            // Both the worker and the case owner are the employee.
            var blocks = AllDataBlocks
                .Where(block => block.CaseOwnerEmployeeId == caseEmployeeId && block.WorkerEmployeeId == caseEmployeeId);
            return GetDurationAndValueSumFromBlocks(blocks, blockType);
        }

        DurationAndValue GetOwnHoursInOthersCases(Guid caseEmployeeId, DataBlock.HourType blockType)
        {
            // The employee did the work and someone else owns the case; the OtherEmployees
            // selection does not narrow this column.
            var blocks = AllDataBlocks
                .Where(block => block.CaseOwnerEmployeeId != caseEmployeeId && block.WorkerEmployeeId == caseEmployeeId);
            return GetDurationAndValueSumFromBlocks(blocks, blockType);
        }

        DurationAndValue GetOthersHoursInOwnCases(Guid caseEmployeeId, DataBlock.HourType blockType)
        {
            // Needs ReadData to have set _otherEmployeeIds; the owner's own hours and workers
            // outside that selection are left out.
            var blocks = AllDataBlocks
                .Where(block =>
                    block.CaseOwnerEmployeeId == caseEmployeeId
                    && block.WorkerEmployeeId != caseEmployeeId
                    && _otherEmployeeIds.Contains(block.WorkerEmployeeId));
            return GetDurationAndValueSumFromBlocks(blocks, blockType);
        }
    }
}
