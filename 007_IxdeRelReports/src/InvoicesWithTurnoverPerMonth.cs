/*
 * Builds a landscape A4 report of invoiced turnover per month, split into turnover categories, for
 * a date range and a set of senders. ReadData runs one joined query over invoices and their lines
 * and groups the lines back into one InvoiceWithTurnovers per invoice. TurnoverTypeFactory sorts
 * each line amount into a TurnoverType bucket, and the result is kept in _invoicesWithTurnovers.
 * GenerateDocument then reads that list to add an optional overall section, one section per sender
 * and a legend. Each section holds a column chart of monthly totals and a table with one row per
 * invoiced month. Table columns are the fixed amount columns followed by only those turnover types
 * that have a non-zero amount in the invoices shown.
 */
using Norlania.DataAccess.DataCommands;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Documents;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using IxdeRel.WpfDocument;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using System.Windows.Data;

namespace IxdeRel.Reports
{
    /// <summary>
    /// StartDate, EndDate and the inherited Senders question drive both the database query and the
    /// layout of the document.
    /// </summary>
    public class InvoicesWithTurnoverPerMonth : ManagementReportAbstract
    {
        /// <summary>
        /// These are fixed widths for the table columns. A table showing all twelve turnover types
        /// has one month column, three fixed amount columns and twelve type columns, so it is 50 +
        /// 15 × 70 = 1100 units wide.
        /// </summary>
        private const int _monthColWidth = 50;
        private const int _amountColWidth = 70;

        /// <summary>
        /// Defaults to the first day of the current year. ReadData uses it as an inclusive lower
        /// bound on the invoice date, and the chart uses it as the first month on its axis.
        /// </summary>
        public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime>
        {
            Question = "Vanaf",
            Answer = new DateTime(DateTime.Today.Year, 1, 1),
            QuestionType = QuestionTypeEnum.Date
        };

        /// <summary>
        /// Defaults to the last day of the current year. It is an inclusive upper bound in the
        /// query and sets the last month on the chart axis.
        /// </summary>
        public ReportQuestion<DateTime> EndDate = new ReportQuestion<DateTime>
        {
            Question = "Tot en met",
            Answer = new DateTime(DateTime.Today.Year, 12, 31),
            QuestionType = QuestionTypeEnum.Date
        };

        /// <summary>
        /// Read from configuration in ReadData. It decides which invoice column supplies SenderGUID
        /// and whether a sender filter is applied.
        /// </summary>
        private CompanyStructure _companyStructure;
        /// <summary>
        /// Holds the ids of the chosen senders. It is null when Senders has no answer or when the
        /// company structure is NotSpecified.
        /// </summary>
        private List<Guid> _senderIds;

        /// <summary>
        /// Holds one entry per invoice found in the date range. Only ReadData assigns it, and every
        /// section method reads it, so ReadData has to run before GenerateDocument.
        /// </summary>
        private List<InvoiceWithTurnovers> _invoicesWithTurnovers;

        /// <summary>
        /// Sets the title, the description and the questions shown to the user before the report
        /// runs, in the order listed.
        /// </summary>
        public InvoicesWithTurnoverPerMonth()
        {
            _title = "Omzet: Per maand";
            _description = "Bevat een tabel per onderneming/zelfstandig advocaat. De tabel toont de totale gedeclareerde omzet op basis van declaratiedatum. Omzet is uitgesplitst naar soort omzet, denk hierbij aan honorarium, korting, toevoeging, voorschot, etc.";
            _questions = new List<ReportQuestion>
                                 {
                                     StartDate,
                                     EndDate,
                                     Senders,
                                 };
        }

        /// <summary>
        /// Adds the title, then the sections and then the legend to _document, all from the
        /// invoices ReadData loaded.
        /// </summary>
        protected override void GenerateDocument()
        {
            BaseReport.SetA4Landscape(_document, 1);

            // The layout object is changed in place. Its original font size is saved here and
            // restored in the finally block, even when building the document throws.
            ParagraphLayout paragraphLayout = ReportParagraphs.ParagraphLayoutStandard;
            decimal fontSize = paragraphLayout.FontSize;
            // Math.Min only ever lowers the size. A layout at 10 becomes 8, while one already at 7
            // stays 7.
            paragraphLayout.FontSize = Math.Min(8, paragraphLayout.FontSize); // Ensure that the document is not too big to print on an A4
            try
            {
                _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));

                List<ILetterSender> senders = this.Senders.TypedAnswer;
                // The overall section is added only when more than one sender is chosen. With a
                // single sender it would just repeat that sender's section.
                if (senders != null && senders.Count > 1)
                {
                    AddTotalSection();
                }
                // With no sender answer, one section without a heading is built over all invoices.
                // An empty list produces no sender sections, which leaves only the title and the
                // legend.
                if (senders == null)
                {
                    AddSenderSection(null);
                }
                else
                {
                    foreach (ILetterSender sender in senders)
                    {
                        AddSenderSection(sender);
                    }
                }
                AddLegenda();
            }
            finally
            {
                paragraphLayout.FontSize = fontSize;
            }
        }

        /// <summary>
        /// Builds the same chart and table as a sender section, but over every loaded invoice and
        /// under its own heading.
        /// </summary>
        private void AddTotalSection()
        {
            IEnumerable<InvoiceWithTurnovers> invoicesWithTurnovers = _invoicesWithTurnovers;

            _document.Blocks.Add(ReportParagraphs.H1("Totaal"));

            Chart chart = CreateStackedColumnChart(GetChartDataLineTypeAmountsPerSender(invoicesWithTurnovers));
            HideChartLegend(chart);
            chart.Title = "Omzet per maand excl. btw";
            _document.Blocks.Add(new BlockUIContainer(chart));

            _document.Blocks.Add(CreateEmployeeTable(invoicesWithTurnovers));
        }


        /// <summary>
        /// A null sender means all invoices are used and no heading is added. Otherwise only
        /// invoices whose SenderGuid equals sender.Id are used.
        /// </summary>
        private void AddSenderSection(ILetterSender sender)
        {
            IEnumerable<InvoiceWithTurnovers> invoicesWithTurnovers;
            if (sender != null)
            {
                // The Where is lazy. The chart, GetVisibleTurnoverTypes, the month grouping and
                // the total row each enumerate it again.
                invoicesWithTurnovers = _invoicesWithTurnovers.Where(invoice => invoice.SenderGuid == sender.Id);

                _document.Blocks.Add(ReportParagraphs.H1(sender.FullName));
            }
            else
            {
                invoicesWithTurnovers = _invoicesWithTurnovers;
            }

            Chart chart = CreateStackedColumnChart(GetChartDataLineTypeAmountsPerSender(invoicesWithTurnovers));
            HideChartLegend(chart);
            chart.Title = "Omzet per maand excl. btw";
            _document.Blocks.Add(new BlockUIContainer(chart));

            _document.Blocks.Add(CreateEmployeeTable(invoicesWithTurnovers));
        }

        /// <summary>
        /// The legend lists the four fixed columns, then one row per turnover type that is non-zero
        /// anywhere in the report. It can therefore describe columns that a single sender's table
        /// does not show.
        /// </summary>
        private void AddLegenda()
        {
            _document.Blocks.Add(ReportParagraphs.H1("Legenda kolommen"));

            Table legendaTable = CreateLegendaTable(100);
            legendaTable.RowGroups[0].Rows.Add(CreateLegendaRow("Maand", "Declaratiemaand"));
            legendaTable.RowGroups[0].Rows.Add(CreateLegendaRow("Totaal incl. btw", "Declaratietotaal inclusief btw"));
            legendaTable.RowGroups[0].Rows.Add(CreateLegendaRow("Btw", "Btw"));
            legendaTable.RowGroups[0].Rows.Add(CreateLegendaRow("Totaal excl. btw", "Omzettotaal exclusief btw"));

            foreach (TurnoverType visibleTurnoverType in GetVisibleTurnoverTypes(_invoicesWithTurnovers))
            {
                legendaTable.RowGroups[0].Rows.Add(CreateLegendaRow(visibleTurnoverType.ColumnTitle, visibleTurnoverType.ColumnDescription));
            }

            _document.Blocks.Add(legendaTable);
        }

        /// <summary>
        /// Visible types are computed from the invoices passed in, so tables in different sections
        /// can have different columns. The rows are added in this order: header, one row per month,
        /// a footer repeating the captions, then the totals.
        /// </summary>
        private Table CreateEmployeeTable(IEnumerable<InvoiceWithTurnovers> invoicesWithTurnovers)
        {
            List<TurnoverType> visibleTurnoverTypes = GetVisibleTurnoverTypes(invoicesWithTurnovers);

            Table employeeTable = CreateNewTable(visibleTurnoverTypes);

            // Groups come out in the order of their first invoice. ReadData sorts by date, so the
            // rows are chronological. A month without invoices gets no row here, whereas the chart
            // shows it with zero.
            var turnoversGroupedPerMonth = invoicesWithTurnovers.GroupBy(invoice => new { invoice.InvoiceDate.Month, invoice.InvoiceDate.Year });
            foreach (var group in turnoversGroupedPerMonth)
            {
                TableRow tableRow = CreateNewRow(group, visibleTurnoverTypes, group.Key.Month, group.Key.Year);
                employeeTable.RowGroups[0].Rows.Add(tableRow);
            }
            employeeTable.RowGroups[0].Rows.Add(CreateFooterRow(visibleTurnoverTypes));

            employeeTable.RowGroups[0].Rows.Add(CreateTotalRow(invoicesWithTurnovers, visibleTurnoverTypes));

            return employeeTable;
        }

        /// <summary>
        /// Builds one row per month. The incl. VAT total is taken from each invoice's header once
        /// per invoice, not per line. The excl. VAT column adds up every turnover type, including
        /// hidden types, which are zero. For example, lines of 100 Fee, -10 Discount and 50
        /// OfficeCosts in one month give an excl. VAT total of 140.
        /// </summary>
        private TableRow CreateNewRow(IEnumerable<InvoiceWithTurnovers> invoicesWithTurnovers, IEnumerable<TurnoverType> visibleTurnoverTypes, int month, int year)
        {
            TableRow tableRow = new TableRow();
            tableRow.Cells.Add(new TableCell(ReportParagraphs.Standard(string.Format("{0} {1}", DateTools.GetShortDutchMonthName(month), year))));

            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(invoicesWithTurnovers.Sum(invoice => invoice.InvoiceTotal)))));
            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(invoicesWithTurnovers.Sum(invoice => invoice.TotalVatAmount)))));
            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(invoicesWithTurnovers.Sum(invoice => invoice.AmountPerTuronverType.Sum(turnover => turnover.Value))))));

            foreach (TurnoverType visibleTurnoverType in visibleTurnoverTypes)
            {
                // The indexer cannot miss a key because every InvoiceWithTurnovers dictionary
                // holds all types from construction.
                tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString((invoicesWithTurnovers.Sum(invoiceWithTurnover => invoiceWithTurnover.AmountPerTuronverType[visibleTurnoverType]))))));
            }
            return tableRow;
        }

        /// <summary>
        /// Repeats the header captions below the month rows, with a top line separating them from
        /// the data. Its cell order must match CreateNewTable.
        /// </summary>
        private TableRow CreateFooterRow(IEnumerable<TurnoverType> visibleTurnoverTypes)
        {
            TableRow footerRow = new TableRow();
            footerRow.Cells.Add(new TableCell());
            footerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Totaal" + Environment.NewLine + "incl. btw")));
            footerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Btw")));
            footerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Totaal" + Environment.NewLine + "excl. btw")));
            foreach (TurnoverType visibleTurnoverType in visibleTurnoverTypes)
            {
                footerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(visibleTurnoverType.ColumnTitle)));
            }
            footerRow.SetTopLine();
            return footerRow;
        }

        /// <summary>
        /// Sums the same values as CreateNewRow, but over all invoices of the section. Each total
        /// therefore equals the sum of that column's month rows.
        /// </summary>
        private TableRow CreateTotalRow(IEnumerable<InvoiceWithTurnovers> invoicesWithTurnovers, IEnumerable<TurnoverType> visibleTurnoverTypes)
        {
            TableRow footerRow = new TableRow();
            footerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));
            footerRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(invoicesWithTurnovers.Sum(invoice => invoice.InvoiceTotal)))));
            footerRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(invoicesWithTurnovers.Sum(invoice => invoice.TotalVatAmount)))));
            footerRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(invoicesWithTurnovers.Sum(invoice => invoice.AmountPerTuronverType.Sum(turnover => turnover.Value))))));
            foreach (TurnoverType visibleTurnoverType in visibleTurnoverTypes)
            {
                footerRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(invoicesWithTurnovers.Sum(invoice => invoice.AmountPerTuronverType[visibleTurnoverType])))));
            }
            return footerRow;
        }

        /// <summary>
        /// Each column and its header cell are added in pairs, so column k's width applies to cell
        /// k. The order is month, incl. VAT, VAT, excl. VAT, then the visible types. CreateNewRow,
        /// CreateFooterRow and CreateTotalRow must keep that same order.
        /// </summary>
        private Table CreateNewTable(IEnumerable<TurnoverType> visibleTurnoverTypes)
        {
            Table table = new Table { CellSpacing = 0 };

            TableRow tableRow = new TableRow();

            // Every row of the table goes into this single row group at index 0, which the callers
            // append to.
            table.RowGroups.Add(new TableRowGroup());
            table.Columns.Add(new TableColumn { Width = new GridLength(_monthColWidth) });
            tableRow.Cells.Add(CreateHeaderCell("Maand", false));
            table.Columns.Add(new TableColumn { Width = new GridLength(_amountColWidth) });
            tableRow.Cells.Add(CreateHeaderCell("Totaal" + Environment.NewLine + "incl. btw", true));
            table.Columns.Add(new TableColumn { Width = new GridLength(_amountColWidth) });
            tableRow.Cells.Add(CreateHeaderCell("Btw", true));
            table.Columns.Add(new TableColumn { Width = new GridLength(_amountColWidth) });
            tableRow.Cells.Add(CreateHeaderCell("Totaal" + Environment.NewLine + "excl. btw", true));
            foreach (TurnoverType visibleTurnoverType in visibleTurnoverTypes)
            {
                table.Columns.Add(new TableColumn { Width = new GridLength(_amountColWidth) });
                tableRow.Cells.Add(CreateHeaderCell(visibleTurnoverType.ColumnTitle, true));
            }

            table.RowGroups[0].Rows.Add(tableRow);
            table.CellSpacing = 0;
            return table;
        }

        /// <summary>
        /// Produces one data point per calendar month from StartDate's month through EndDate's
        /// month, including months with no invoices. For example, a start on 15 Nov 2023 and an end
        /// on 10 Feb 2024 give four points, Nov 2023 through Feb 2024. If the start year lies after
        /// the end year, the loop never runs and the series is empty.
        /// </summary>
        private SeriesDefinition[] GetChartDataLineTypeAmountsPerSender(IEnumerable<InvoiceWithTurnovers> turnovers)
        {
            List<SeriesDefinition> seriesDefinitions = new List<SeriesDefinition>();
            List<KeyValuePair<string, decimal>> seriesDataPoints = new List<KeyValuePair<string, decimal>>();

            for (int year = this.StartDate.TypedAnswer.Year; year <= this.EndDate.TypedAnswer.Year; year++)
            {
                // Only the first and last year are clipped to the answered months; every year in
                // between runs from 1 to 12.
                int startMonth = year != this.StartDate.TypedAnswer.Year ? 1 : this.StartDate.TypedAnswer.Month;
                int endMonth = year != this.EndDate.TypedAnswer.Year ? 12 : this.EndDate.TypedAnswer.Month;
                for (int month = startMonth; month <= endMonth; month++)
                {
                    string key = string.Format("{0} {1}", DateTools.GetShortDutchMonthName(month), year);
                    // The value is the sum of all turnover amounts excluding VAT for that month
                    // and year. It matches the table's excl. VAT column and rescans every invoice
                    // for each month.
                    decimal value = turnovers.Where(turnover => turnover.InvoiceDate.Month == month && turnover.InvoiceDate.Year == year).Sum(turnover => turnover.AmountPerTuronverType.Sum(amount => amount.Value));
                    seriesDataPoints.Add(new KeyValuePair<string, decimal>(key, value));
                }
            }

            // The bindings read the Key and Value properties of each KeyValuePair, giving the
            // month label on the axis and the amount as the column height.
            SeriesDefinition series = new SeriesDefinition
            {
                Title = "Omzet per maand (excl. btw)",
                IndependentValueBinding = new Binding("Key"),
                DependentValueBinding = new Binding("Value"),
                ItemsSource = seriesDataPoints
            };

            seriesDefinitions.Add(series);
            return seriesDefinitions.ToArray();
        }

        /// <summary>
        /// Keeps only types with a non-zero amount in at least one invoice. A type whose lines
        /// cancel out to zero within each invoice is hidden. Distinct compares the static instances
        /// by reference, since TurnoverType does not override Equals. Sorting by Order puts
        /// DisbursementsTaxable (8) before DisbursementsNoTax (9), even though GetAllTurnoverTypes
        /// lists them the other way round.
        /// </summary>
        private List<TurnoverType> GetVisibleTurnoverTypes(IEnumerable<InvoiceWithTurnovers> invoiceWithTurnovers)
        {
            return invoiceWithTurnovers.SelectMany(invoice => invoice.AmountPerTuronverType).Where(amounts => amounts.Value != decimal.Zero).Select(type => type.Key).Distinct().OrderBy(type => type.Order).ToList();
        }

        /// <summary>
        /// Loads every invoice line in the date range for the chosen senders and aggregates the
        /// lines per invoice into _invoicesWithTurnovers.
        /// </summary>
        protected override void ReadData()
        {
            _companyStructure = Configuration.Instance.GetCompanyStructure();
            if (Senders.TypedAnswer != null && _companyStructure != CompanyStructure.NotSpecified)
            {
                _senderIds = Senders.TypedAnswer.Select(sender => sender.Id).ToList();
            }
            else
            {
                _senderIds = null;
            }

            List<InvoiceLineDto> invoiceLines = new List<InvoiceLineDto>();

            try
            {
                // The transaction is committed in the finally block whether reading succeeds or
                // throws.
                DataCommandFactory.Instance.BeginTransaction();
                using (IDbSelectCommand command = new SelectDataCommand())
                {
                    // The two tables are joined through the InvoicesGUID=InvoiceLinesInvoiceGUID
                    // condition. Each result row is one invoice line, with its invoice's header
                    // fields repeated on it.
                    command.TableName = "Invoices, InvoiceLines";
                    command.AddField("InvoicesNumber");
                    command.AddField("InvoicesDate");
                    command.AddField("InvoiceLinesType");
                    command.AddField("InvoiceLinesDescription");
                    command.AddField("InvoiceLinesAmount");
                    command.AddField("InvoiceLinesVatPercentage");
                    command.AddField("InvoicesTotal");
                    command.Where.AddWhere("InvoicesGUID=InvoiceLinesInvoiceGUID");
                    // Concept and deleted invoices are excluded. Both date bounds are inclusive.
                    command.Where.AddWhere("InvoicesIsConcept", false);
                    command.Where.AddWhere("InvoicesIsDeleted", false);
                    command.Where.AddWhere("InvoicesDate", this.StartDate.TypedAnswer, DbFieldComparer.GreaterOrEqual);
                    command.Where.AddWhere("InvoicesDate", this.EndDate.TypedAnswer, DbFieldComparer.LowerOrEqual);
                    // The sender is the invoice's company or employee, depending on the structure.
                    // Under any other structure no sender filter is added and every row gets
                    // Guid.Empty as SenderGUID, so all invoices share one sender key.
                    if (_companyStructure == CompanyStructure.MultipleOwners)
                    {
                        command.Where.AddWhere("InvoicesCompanyGUID", _senderIds);
                        command.AddFieldAs("InvoicesCompanyGUID", "SenderGUID");
                    }
                    else if (_companyStructure == CompanyStructure.IndependentLawyers)
                    {
                        command.Where.AddWhere("InvoicesEmployeeGUID", _senderIds);
                        command.AddFieldAs("InvoicesEmployeeGUID", "SenderGUID");
                    }
                    else
                    {
                        command.AddFieldAs(DataCommandFactory.Instance.ConvertToSqlValue(Guid.Empty, true), "SenderGUID");
                    }
                    // Sorting by date lets CreateEmployeeTable's GroupBy emit months in
                    // chronological order. Sorting by number orders invoices within a day.
                    command.AddOrderByField("InvoicesDate");
                    command.AddOrderByField("InvoicesNumber");

                    command.Execute();
                    while (command.Read())
                    {
                        invoiceLines.Add(new InvoiceLineDto
                        {
                            InvoiceNumber = command.GetString("InvoicesNumber"),
                            InvoiceDate = command.GetDateTime("InvoicesDate"),
                            SenderGuid = command.GetGuid("SenderGUID"),
                            InvoiceTotal = command.GetDecimal("InvoicesTotal"),
                            InvoiceLineAmount = command.GetDecimal("InvoiceLinesAmount"),
                            InvoiceLineDescription = command.GetString("InvoiceLinesDescription"),
                            InvoiceLineType = (LineType)command.GetInteger("InvoiceLinesType"),
                            InvoiceLinesVatPercentage = command.GetDecimal("InvoiceLinesVatPercentage")
                        });
                    }

                    // A single factory instance is shared by every invoice built below.
                    ITurnoverTypeFactory turnoverTypeFactory = new TurnoverTypeFactory();
                    // The grouping key holds the header fields that repeat on each line. All lines
                    // of one invoice collapse into a single InvoiceWithTurnovers, and AddTurnovers
                    // spreads their amounts over the turnover types.
                    _invoicesWithTurnovers = invoiceLines.GroupBy(line => new { line.InvoiceNumber, line.InvoiceDate, line.InvoiceTotal, line.SenderGuid })
                        .Select(invoice =>
                        {
                            InvoiceWithTurnovers invoiceWithTurnovers = new InvoiceWithTurnovers(turnoverTypeFactory);
                            invoiceWithTurnovers.AddTurnovers(invoice);
                            invoiceWithTurnovers.InvoiceNumber = invoice.Key.InvoiceNumber;
                            invoiceWithTurnovers.InvoiceDate = invoice.Key.InvoiceDate;
                            invoiceWithTurnovers.InvoiceTotal = invoice.Key.InvoiceTotal;
                            invoiceWithTurnovers.SenderGuid = invoice.Key.SenderGuid;
                            invoiceWithTurnovers.TotalVatAmount = invoice.Sum(x => x.InvoiceLinesVatPercentage * x.InvoiceLineAmount);

                            return invoiceWithTurnovers;
                        })
                        .ToList();

                    return;
                }
            }
            finally
            {
                DataCommandFactory.Instance.CommitTransaction();
            }
        }

        /// <summary>
        /// Lets InvoiceWithTurnovers classify lines through whatever implementation it is given in
        /// its constructor.
        /// </summary>
        public interface ITurnoverTypeFactory
        {
            TurnoverType GetTurnoverType(InvoiceLineDto line);
        }

        public class TurnoverTypeFactory : ITurnoverTypeFactory
        {
            /// <summary>
            /// Maps a line's type to a turnover category. Any LineType not listed here falls into
            /// Other.
            /// </summary>
            public TurnoverType GetTurnoverType(InvoiceLineDto line)
            {
                switch (line.InvoiceLineType)
                {
                    case LineType.Fee:
                        // A Fee line whose description equals one of these two literals exactly,
                        // with case-sensitive string equality, is counted as Discount. Every other
                        // Fee line stays Fee.
                        return line.InvoiceLineDescription == "[%t.+reduction%]" || line.InvoiceLineDescription == "[%t.+amount%]" ? TurnoverType.Discount : TurnoverType.Fee;
                    case LineType.Cost:
                        return TurnoverType.OfficeCosts;
                    case LineType.SalaryTrialLawyer:
                        return TurnoverType.SalaryTrialLawyer;
                    case LineType.Allowance:
                        return TurnoverType.ClientContribution;
                    case LineType.DefaultAllowance:
                        return TurnoverType.CouncilOfLegalAid;
                    case LineType.SuccessionFee:
                        return TurnoverType.SuccessionFee;
                    case LineType.ExpendituresNoTax:
                        return TurnoverType.DisbursementsNoTax;
                    case LineType.ExpendituresTax:
                        return TurnoverType.DisbursementsTaxable;
                    case LineType.Retainer:
                        return TurnoverType.Retainer;
                    case LineType.RetainerReduction:
                        return TurnoverType.DeductedRetainer;
                    default:
                        return TurnoverType.Other;
                }
            }
        }

        /// <summary>
        /// These are the invoice-level fields shared by a raw line and an aggregated invoice.
        /// ReadData groups on all four of them.
        /// </summary>
        public class InvoiceWithTurnoversBase
        {
            public DateTime InvoiceDate { get; set; }
            public string InvoiceNumber { get; set; }
            public decimal InvoiceTotal { get; set; }
            public Guid SenderGuid { get; set; }
        }

        /// <summary>
        /// Holds one row of the ReadData query: the invoice header plus a single line's type,
        /// description, amount and VAT percentage.
        /// </summary>
        public class InvoiceLineDto : InvoiceWithTurnoversBase
        {
            public LineType InvoiceLineType { get; set; }
            public string InvoiceLineDescription { get; set; }
            public decimal InvoiceLineAmount { get; set; }
            public decimal InvoiceLinesVatPercentage { get; set; }
        }

        /// <summary>
        /// Aggregates one invoice, with its line amounts summed per turnover type.
        /// </summary>
        public class InvoiceWithTurnovers : InvoiceWithTurnoversBase
        {
            private readonly ITurnoverTypeFactory _turnoverTypeFactory;

            /// <summary>
            /// Pre-filled with zero for all twelve types, so the += in AddTurnovers and the indexer
            /// reads in the table rows always find their key.
            /// </summary>
            public Dictionary<TurnoverType, decimal> AmountPerTuronverType { get; private set; }
            public decimal TotalVatAmount { get; set; }

            public InvoiceWithTurnovers(ITurnoverTypeFactory turnoverTypeFactory)
            {
                _turnoverTypeFactory = turnoverTypeFactory;
                AmountPerTuronverType = TurnoverType.GetAllTurnoverTypes().ToDictionary(type => type, type => decimal.Zero);
            }

            /// <summary>
            /// Adds each line's amount to its category's running total. Lines of the same category
            /// accumulate, and negative amounts lower the total. Calling it again adds further
            /// lines on top of the existing totals.
            /// </summary>
            public void AddTurnovers(IEnumerable<InvoiceLineDto> lines)
            {
                foreach (InvoiceLineDto line in lines)
                {
                    TurnoverType turnoverType = _turnoverTypeFactory.GetTurnoverType(line);
                    AmountPerTuronverType[turnoverType] += line.InvoiceLineAmount;
                }
            }
        }

        /// <summary>
        /// Defines a fixed set of twelve static instances. Each carries a column title for tables,
        /// a description for the legend and an Order that sorts columns and legend rows.
        /// </summary>
        public class TurnoverType
        {
            public static readonly TurnoverType Fee = new TurnoverType(columnTitle: "Hon.", columnDescription: "Honorarium op basis van uurtarief of vaste prijs", order: 1);
            public static readonly TurnoverType Discount = new TurnoverType(columnTitle: "Mut.", columnDescription: "Mutatie/korting op het honorarium, of een creditering ter afboeking van honorarium", order: 2);
            public static readonly TurnoverType OfficeCosts = new TurnoverType(columnTitle: "K.k.", columnDescription: "Kantoorkosten", order: 3);
            public static readonly TurnoverType SalaryTrialLawyer = new TurnoverType(columnTitle: "Procur.", columnDescription: "Procureurssalaris", order: 4);
            public static readonly TurnoverType ClientContribution = new TurnoverType(columnTitle: "Eig.bijdr", columnDescription: "Eigen bijdrage in een toevoegingsdossier", order: 5);
            public static readonly TurnoverType CouncilOfLegalAid = new TurnoverType(columnTitle: "RvR", columnDescription: "Vergoeding van Raad voor Rechtsbijstand", order: 6);
            public static readonly TurnoverType SuccessionFee = new TurnoverType(columnTitle: "Opvolg.", columnDescription: "Opvolgingsvergoeding  in een toevoegingsdossier", order: 7);
            public static readonly TurnoverType DisbursementsTaxable = new TurnoverType(columnTitle: "Bel.vers.", columnDescription: "Belaste verschotten", order: 8);
            public static readonly TurnoverType DisbursementsNoTax = new TurnoverType(columnTitle: "Onb.vers.", columnDescription: "Onbelaste verschotten", order: 9);
            public static readonly TurnoverType Retainer = new TurnoverType(columnTitle: "Voorschot", columnDescription: "Voorschot", order: 10);
            public static readonly TurnoverType DeductedRetainer = new TurnoverType(columnTitle: "Ver.voors.", columnDescription: "Verrekening voorschot", order: 11);
            public static readonly TurnoverType Other = new TurnoverType(columnTitle: "Overig", columnDescription: "Overig, onbekend, ongerubriceerd", order: 12);

            public string ColumnTitle { get; private set; }
            public string ColumnDescription { get; private set; }
            /// <summary>
            /// Order has a public setter, unlike the other properties. Changing it reorders the
            /// columns and legend rows of later reports, because the instances are static.
            /// </summary>
            public int Order { get; set; }

            public TurnoverType(string columnTitle, string columnDescription, int order)
            {
                this.ColumnTitle = columnTitle;
                this.ColumnDescription = columnDescription;
                this.Order = order;
            }

            /// <summary>
            /// Returns the column title, so a type prints as its table caption.
            /// </summary>
            public override string ToString()
            {
                return ColumnTitle;
            }

            /// <summary>
            /// Returns a new list on each call. Its order only sets the key insertion order of the
            /// amount dictionary; display order comes from Order.
            /// </summary>
            public static List<TurnoverType> GetAllTurnoverTypes()
            {
                return new List<TurnoverType>() { Fee, Discount, OfficeCosts, SalaryTrialLawyer, ClientContribution, CouncilOfLegalAid, SuccessionFee, DisbursementsNoTax, DisbursementsTaxable, Retainer, DeductedRetainer, Other };
            }
        }
    }
}
