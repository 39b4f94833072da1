/*
 * Builds a landscape report of one client's final, non-deleted invoices in a date range, with each
 * invoice's lines summed per turnover type. ReadData runs one joined query over invoices and their
 * lines, then groups the lines into one InvoiceWithTurnovers per invoice. TurnoverTypeFactory maps
 * each line to one of a fixed set of TurnoverType instances. GenerateDocument then relies on
 * _invoicesWithTurnovers already holding the grouped data. It writes one table with a column for
 * each turnover type that has a nonzero amount somewhere, and adds a legend for those same
 * columns.
 */
using System;
using System.Collections.Generic;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using Paragraphs = IxdeRel.WpfDocument.ReportParagraphs;
using System.Linq;
using Norlania.Library.Converters;
using IxdeRel.WpfDocument;
using System.Windows.Documents;
using System.Windows;

namespace IxdeRel.Reports
{
    /// <summary>
    /// Report that lists one relation's invoices with a column per turnover type, plus totals and a
    /// legend; the question fields supply the date range and the client.
    /// </summary>
    public class InvoicesWithTurnoverOneClient : ManagementReportAbstract
    {
        /// <summary>
        /// Fixed column widths. CalculateWidthOfConcerningColumn subtracts these same constants
        /// from the page width, so both places must change together.
        /// </summary>
        private const int _dateColWidth = 90;
        private const int _invoiceNumColWidth = 80;
        private const int _totalColWidth = 80;
        private const int _turnoverTypeColWidth = 80;
        /// <summary>
        /// Filled by ReadData and read by every table-building method; it holds one entry per
        /// grouped invoice, in date then number order.
        /// </summary>
        private List<InvoiceWithTurnovers> _invoicesWithTurnovers;

        /// <summary>
        /// Defaults to 1 January five years before the current year; with EndDate's default this
        /// spans six calendar years.
        /// </summary>
        public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime>
        {
            Question = "Vanaf",
            Answer = new DateTime(DateTime.Today.Year - 5, 1, 1),
            QuestionType = QuestionTypeEnum.Date
        };
        /// <summary>
        /// Inclusive upper bound, since the query compares with less-than-or-equal; defaults to 31
        /// December of the current year.
        /// </summary>
        public ReportQuestion<DateTime> EndDate = new ReportQuestion<DateTime>
        {
            Question = "Tot en met",
            Answer = new DateTime(DateTime.Today.Year, 12, 31),
            QuestionType = QuestionTypeEnum.Date
        };

        /// <summary>
        /// Has no default answer; ReadData filters on it and GenerateDocument loads the client
        /// heading from it.
        /// </summary>
        public ReportQuestion<Guid> RelationId = new ReportQuestion<Guid>
        {
            Question = "Relatie",
            QuestionType = QuestionTypeEnum.Client
        };

        public InvoicesWithTurnoverOneClient()
        {
            _title = "Omzet: Eén relatie";
            _description = "Toont alle omzet voor één relatie " +
                           "gesplitst naar type omzet (honorarium, verschotten, voorschotten, etc.).";
            // The order of this list is the order in which the questions are held for the report.
            _questions = new List<ReportQuestion>
            {
                StartDate,
                EndDate,
                RelationId
            };
        }

        protected override void GenerateDocument()
        {
            BaseReport.SetA4Landscape(_document, 1.0);
            _document.Blocks.Add(Paragraphs.DocumentTitle(_title));

            // Loads the client again from the chosen id only to print its name as the heading
            // above the table.
            _document.Blocks.Add(Paragraphs.H1(new Client(RelationId.TypedAnswer).CompanyOrPersonFullName));

            Table table = CreateEmployeeTable(_invoicesWithTurnovers);

            _document.Blocks.Add(table);

            // The legend comes after the table and lists the same visible turnover columns,
            // because both call GetVisibleTurnoverTypes on the same data.
            AddLegenda();
        }

        private void AddLegenda()
        {
            _document.Blocks.Add(Paragraphs.H1("Legenda kolommen"));

            // The four fixed columns are described first, then one row per visible turnover type,
            // matching the column order of the main table.
            Table table = CreateLegendaTable(100);
            table.RowGroups[0].Rows.Add(
                CreateLegendaRow("Datum", "Declaratiedatum"));
            table.RowGroups[0].Rows.Add(
                CreateLegendaRow("Decl.nr.", "Declaratienummer"));

            table.RowGroups[0].Rows.Add(
                CreateLegendaRow("Totaal", "Declaratietotaal inclusief btw"));
            table.RowGroups[0].Rows.Add(
                CreateLegendaRow("Btw", "Btw"));


            foreach (TurnoverType turnoverType in GetVisibleTurnoverTypes(_invoicesWithTurnovers))
                table.RowGroups[0].Rows.Add(
                CreateLegendaRow(turnoverType.ColumnTitle, turnoverType.ColumnDescription));

            _document.Blocks.Add(table);
        }

        private Table CreateEmployeeTable(List<InvoiceWithTurnovers> invoicesWithTurnovers)
        {
            // Computed once and passed to every row builder, so the header, data, footer and total
            // rows all get the same columns in the same order.
            var turnovers = GetVisibleTurnoverTypes(invoicesWithTurnovers);
            Table table = CreateNewTable(turnovers);

            foreach (InvoiceWithTurnovers invoiceWithTurnovers in invoicesWithTurnovers)
            {
                TableRow newRow = CreateNewRow(invoiceWithTurnovers, turnovers);
                table.RowGroups[0].Rows.Add(newRow);
            }

            // The footer row repeats the money column headings with a top line, and the total row
            // with the sums follows it.
            table.RowGroups[0].Rows.Add(CreateFooterRow(turnovers));
            table.RowGroups[0].Rows.Add(CreateTotalRow(invoicesWithTurnovers, turnovers));
            return table;
        }

        /// <summary>
        /// Produces 6 + n cells, with n the number of visible types, matching the header built by
        /// CreateNewTable.
        /// </summary>
        private TableRow CreateNewRow(InvoiceWithTurnovers invoiceWithTurnovers, IEnumerable<TurnoverType> visibleTurnoverTypes)
        {
            var row = new TableRow();

            row.Cells.Add(new TableCell(Paragraphs.Standard(invoiceWithTurnovers.InvoiceDate.DateToString())));
            row.Cells.Add(new TableCell(Paragraphs.Standard(invoiceWithTurnovers.InvoiceNumber)));
            row.Cells.Add(new TableCell(Paragraphs.Standard(invoiceWithTurnovers.InvoiceCaseNumbers)));
            row.Cells.Add(new TableCell(Paragraphs.Standard(invoiceWithTurnovers.InvoiceConcerning)));

            AddMoneyCell(row, invoiceWithTurnovers.InvoiceTotal);
            AddMoneyCell(row, invoiceWithTurnovers.TotalVatAmount);
            foreach (TurnoverType visibleTurnoverType in visibleTurnoverTypes)
                AddMoneyCell(row, invoiceWithTurnovers.AmountPerTuronverType[visibleTurnoverType]);

            return row;
        }

        /// <summary>
        /// Four empty cells skip date, number, case numbers and concerning, so the headings line up
        /// above the money columns.
        /// </summary>
        private TableRow CreateFooterRow(IEnumerable<TurnoverType> visibleTurnoverTypes)
        {
            TableRow row = new TableRow();

            AddEmtpyCell(row);
            AddEmtpyCell(row);
            AddEmtpyCell(row);
            AddEmtpyCell(row);

            row.Cells.Add(new TableCell(Paragraphs.StandardBoldAlignedRight("Totaal")));
            row.Cells.Add(new TableCell(Paragraphs.StandardBoldAlignedRight("Btw")));

            foreach (TurnoverType visibleTurnoverType in visibleTurnoverTypes)
                row.Cells.Add(new TableCell(Paragraphs.StandardBoldAlignedRight(visibleTurnoverType.ColumnTitle)));

            row.SetTopLine();
            return row;
        }

        /// <summary>
        /// The first cell holds the label, and three empty cells fill the number, case and
        /// concerning columns; this keeps the count at 6 + n.
        /// </summary>
        private TableRow CreateTotalRow(List<InvoiceWithTurnovers> invoicesWithTurnovers, IEnumerable<TurnoverType> visibleTurnoverTypes)
        {
            TableRow row = new TableRow();

            row.Cells.Add(new TableCell(Paragraphs.StandardBold("Totaal")));

            AddEmtpyCell(row);
            AddEmtpyCell(row);
            AddEmtpyCell(row);
            // Sums the stored invoice totals. It does not sum the turnover columns, so this total
            // need not match their sum.
            AddMoneyCell(row, invoicesWithTurnovers.Sum(
                invoice => invoice.InvoiceTotal));
            AddMoneyCell(row, invoicesWithTurnovers.Sum(
                invoice => invoice.TotalVatAmount));

            foreach (TurnoverType visibleTurnoverType in visibleTurnoverTypes)
            {
                AddMoneyCell(row, invoicesWithTurnovers.Sum(
                    invoice => invoice.AmountPerTuronverType[visibleTurnoverType]));
            }

            return row;
        }

        /// <summary>
        /// Right-aligns the formatted amount so money columns line up; both data and total rows use
        /// it.
        /// </summary>
        private void AddMoneyCell(TableRow row, decimal amount)
        {
            row.Cells.Add(new TableCell(Paragraphs.StandardAlignedRight(amount.MoneyToPrintableString()))); 
        }

        private void AddEmtpyCell(TableRow row)
        {
            row.Cells.Add(new TableCell(Paragraphs.Standard(string.Empty)));
        }

        /// <summary>
        /// Builds the columns and the header row together, so each TableColumn width lines up with
        /// the header cell added just after it.
        /// </summary>
        private Table CreateNewTable(IEnumerable<TurnoverType> visibleTurnoverTypes)
        {
            Table table = new Table
            {
                CellSpacing = 0
            };
            var row = new TableRow();

            table.RowGroups.Add(new TableRowGroup());

            table.Columns.Add(new TableColumn { Width = new GridLength(_dateColWidth) });
            row.Cells.Add(CreateHeaderCell("Datum"));

            table.Columns.Add(new TableColumn { Width = new GridLength(_invoiceNumColWidth) });
            row.Cells.Add(CreateHeaderCell("Decl.nr."));

            table.Columns.Add(new TableColumn { Width = new GridLength(_invoiceNumColWidth) });
            row.Cells.Add(CreateHeaderCell("Dossiernr."));

            // Only the concerning column is sized from what is left over, so it shrinks as more
            // turnover types become visible.
            table.Columns.Add(new TableColumn { Width = new GridLength(CalculateWidthOfConcerningColumn(visibleTurnoverTypes.Count())) });
            row.Cells.Add(CreateHeaderCell("Inzake"));

            table.Columns.Add(new TableColumn { Width = new GridLength(_totalColWidth) });
            row.Cells.Add(CreateHeaderCell("Totaal", true));

            table.Columns.Add(new TableColumn { Width = new GridLength(_totalColWidth) });
            row.Cells.Add(CreateHeaderCell("Btw", true));

            foreach (TurnoverType turnoverType in visibleTurnoverTypes)
            {
                table.Columns.Add(new TableColumn { Width = new GridLength(_turnoverTypeColWidth) });
                row.Cells.Add(CreateHeaderCell(turnoverType.ColumnTitle, true));
            }

            table.RowGroups[0].Rows.Add(row);
            table.CellSpacing = 0;
            return table;
        }

        /// <summary>
        /// Example: a 1000-wide page and 3 visible types give 1000 − 90 − 160 − 160 − 240 = 350.
        /// With many types the result would go below zero, so Math.Max returns 0 instead.
        /// </summary>
        private int CalculateWidthOfConcerningColumn(int numberOfTurnoverTypes)
        {
            return Math.Max(0, (int) _document.ColumnWidth - _dateColWidth - 2 * _invoiceNumColWidth - 2 * _totalColWidth - numberOfTurnoverTypes * _turnoverTypeColWidth);
        }

        /// <summary>
        /// A type is visible when any invoice has a nonzero amount for it; Distinct merges repeats
        /// by reference, since TurnoverType does not override equality. Positive and negative
        /// amounts both count. Zero is the only value that hides a column.
        /// </summary>
        private List<TurnoverType> GetVisibleTurnoverTypes(IEnumerable<InvoiceWithTurnovers> invoiceWithTurnovers)
        {
            return invoiceWithTurnovers
                .SelectMany(invoice => invoice.AmountPerTuronverType)
                .Where(amounts => amounts.Value != 0)
                .Select(type => type.Key)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Reads every line of the chosen client's invoices, then folds them into one
        /// InvoiceWithTurnovers per invoice for GenerateDocument.
        /// </summary>
        protected override void ReadData()
        {
            var results = new List<InvoiceLineDto>();
            // The transaction is committed in the finally block, so it is ended whether the read
            // completes or throws.
            try
            {
                DataCommandFactory.Instance.BeginTransaction();
                using (IDbSelectCommand cmd = new SelectDataCommand())
                {
                    // Two tables are listed and joined through the first where clause, so an
                    // invoice with no lines returns no rows and does not appear.
                    cmd.TableName = "Invoices, InvoiceLines";

                    cmd.AddField("InvoicesNumber");
                    cmd.AddField("InvoicesDate");
                    cmd.AddField("InvoicesCaseNumbers");
                    cmd.AddField("InvoicesConcerning");
                    cmd.AddField("InvoiceLinesType");
                    cmd.AddField("InvoiceLinesDescription");
                    cmd.AddField("InvoiceLinesAmount");
                    cmd.AddField("InvoiceLinesVatPercentage");
                    cmd.AddField("InvoicesTotal");

                    cmd.Where.AddWhere("InvoicesGUID=InvoiceLinesInvoiceGUID");
                    // Concept and deleted invoices are left out, and both date bounds are
                    // inclusive.
                    cmd.Where.AddWhere("InvoicesIsConcept", false);
                    cmd.Where.AddWhere("InvoicesIsDeleted", false);
                    cmd.Where.AddWhere("InvoicesDate", StartDate.TypedAnswer, DbFieldComparer.GreaterThanOrEqual);
                    cmd.Where.AddWhere("InvoicesDate", EndDate.TypedAnswer, DbFieldComparer.LessThanOrEqual);
                    cmd.Where.AddWhere("InvoicesClientGUID", RelationId.TypedAnswer);

                    // This ordering carries into the report, because GroupBy keeps groups in the
                    // order their first element appears.
                    cmd.AddOrderByField("InvoicesDate");
                    cmd.AddOrderByField("InvoicesNumber");

                    cmd.Execute();
                    while (cmd.Read())
                    {
                        results.Add(new InvoiceLineDto
                        {
                            InvoiceNumber = cmd.GetString("InvoicesNumber"),
                            InvoiceDate = cmd.GetDateTime("InvoicesDate"),
                            InvoiceConcerning = cmd.GetString("InvoicesConcerning"),
                            InvoiceCaseNumbers = cmd.GetString("InvoicesCaseNumbers"),
                            InvoiceTotal = cmd.GetDecimal("InvoicesTotal"),
                            InvoiceLineAmount = cmd.GetDecimal("InvoiceLinesAmount"),
                            InvoiceLineDescription = cmd.GetString("InvoiceLinesDescription"),
                            InvoiceLineType = (LineType)cmd.GetInteger("InvoiceLinesType"),
                            InvoiceLinesVatPercentage = cmd.GetDecimal("InvoiceLinesVatPercentage")
                        });
                    }

                    ITurnoverTypeFactory turnoverTypeFactory = new TurnoverTypeFactory();

                    // Lines are grouped on an anonymous key, which compares by value on all five
                    // invoice fields, so all lines of one invoice fall into one group.
                    _invoicesWithTurnovers = results
                        .GroupBy(line => new { line.InvoiceNumber, line.InvoiceDate, line.InvoiceTotal, line.InvoiceCaseNumbers, line.InvoiceConcerning })
                        .Select(invoice =>
                        {
                            InvoiceWithTurnovers invoiceWithTurnovers = new InvoiceWithTurnovers(turnoverTypeFactory);
                            // Each line's amount is added to the slot chosen by the factory; the
                            // header fields are then copied from the group key.
                            invoiceWithTurnovers.AddTurnovers(invoice);

                            invoiceWithTurnovers.InvoiceNumber = invoice.Key.InvoiceNumber;
                            invoiceWithTurnovers.InvoiceDate = invoice.Key.InvoiceDate;
                            invoiceWithTurnovers.InvoiceCaseNumbers = invoice.Key.InvoiceCaseNumbers;
                            invoiceWithTurnovers.InvoiceConcerning = invoice.Key.InvoiceConcerning;
                            invoiceWithTurnovers.InvoiceTotal = invoice.Key.InvoiceTotal;
                            // Multiplies each line's VAT percentage by its line amount and sums
                            // the products over the invoice.
                            invoiceWithTurnovers.TotalVatAmount = invoice.Sum(x => x.InvoiceLinesVatPercentage * x.InvoiceLineAmount);

                            return invoiceWithTurnovers;
                        })
                        .ToList();
                }
            }
            finally
            {
                DataCommandFactory.Instance.CommitTransaction();
            }
        }

        /// <summary>
        /// Decides which turnover column each invoice line's amount goes into, based on the line
        /// type and, for fee lines, the description.
        /// </summary>
        public class TurnoverTypeFactory : ITurnoverTypeFactory
        {
            public TurnoverType GetTurnoverType(InvoiceLineDto line)
            {
                switch (line.InvoiceLineType)
                {
                    case LineType.Fee:
                        // A fee line goes to Discount when its description equals one of two
                        // placeholder strings, and to Fee otherwise.
                        if (line.InvoiceLineDescription != "[%t.+reduction%]" && line.InvoiceLineDescription != "[%t.+amount%]")
                        {
                            return TurnoverType.Fee;
                        }
                        else if (line.InvoiceLineDescription == "[%t.+reduction%]" || line.InvoiceLineDescription == "[%t.+amount%]")
                        {
                            return TurnoverType.Discount;
                        }
                        break;
                    case LineType.OfficeAmount:
                        return TurnoverType.OfficeCosts;
                    case LineType.ProcuratorFee:
                        return TurnoverType.SalaryTrialLawyer;
                    case LineType.ClientContribution:
                        return TurnoverType.ClientContribution;
                    case LineType.CouncilOfLegalAidPart:
                        return TurnoverType.CouncilOfLegalAid;
                    case LineType.SuccessionFee1:
                        return TurnoverType.SuccessionFee;
                    case LineType.DisbursementsNotTaxable:
                        return TurnoverType.DisbursementsNoTax;
                    case LineType.DisbursementsTaxable:
                        return TurnoverType.DisbursementsTaxable;
                    case LineType.Retainer:
                        return TurnoverType.Retainer;
                    case LineType.DeductRetainer:
                        return TurnoverType.DeductedRetainer;
                }

                // Line types without a case here are collected in the Other column.
                return TurnoverType.Other;
            }
        }

        /// <summary>
        /// Invoice header fields, shared by the per-line rows read from the database and the
        /// grouped per-invoice result.
        /// </summary>
        public class InvoiceWithTurnoversBase
        {
            public DateTime InvoiceDate { get; set; }
            public string InvoiceNumber { get; set; }
            public decimal InvoiceTotal { get; set; }
            public string InvoiceConcerning { get; set; }
            public string InvoiceCaseNumbers { get; set; }
        }

        /// <summary>
        /// One row of the joined query: invoice header fields plus one line's type, description,
        /// amount and VAT percentage.
        /// </summary>
        public class InvoiceLineDto : InvoiceWithTurnoversBase
        {
            public LineType InvoiceLineType { get; set; }
            public string InvoiceLineDescription { get; set; }
            public decimal InvoiceLineAmount { get; set; }
            public decimal InvoiceLinesVatPercentage { get; set; }
        }

        /// <summary>
        /// One invoice with its line amounts added up per turnover type; it is built by ReadData
        /// and read by the table builders.
        /// </summary>
        public class InvoiceWithTurnovers : InvoiceWithTurnoversBase
        {
            private readonly ITurnoverTypeFactory _turnoverTypeFactory;
            /// <summary>
            /// Keyed by TurnoverType instance. Every type is seeded with zero in the constructor,
            /// so indexing by any of the static types works even when no line used it.
            /// </summary>
            public Dictionary<TurnoverType, decimal> AmountPerTuronverType { get; private set; }

            public decimal TotalVatAmount { get; set; }

            public InvoiceWithTurnovers(ITurnoverTypeFactory turnoverTypeFactory)
            {
                _turnoverTypeFactory = turnoverTypeFactory;

                // Seeds the dictionary from GetAllTurnoverTypes, so any type the factory returns
                // must be in that list or the += in AddTurnovers finds no key.
                AmountPerTuronverType = TurnoverType.GetAllTurnoverTypes()
                    .ToDictionary(type => type, type => 0M);
            }

            /// <summary>
            /// Can be called more than once, because each call adds to the running totals instead
            /// of replacing them.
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
        /// A fixed set of column kinds, each with a short column title and a longer legend
        /// description. They are compared by reference, so only the static instances should be used
        /// as keys.
        /// </summary>
        public class TurnoverType
        {
            public static readonly TurnoverType Fee = new TurnoverType("Hon.", "Honorarium op basis van uurtarief of vaste prijs");
            public static readonly TurnoverType Discount = new TurnoverType("Mut.", "Mutatie/korting op het honorarium, of een creditering ter afboeking van honorarium");
            public static readonly TurnoverType OfficeCosts = new TurnoverType("K.k.", "Kantoorkosten");
            public static readonly TurnoverType SalaryTrialLawyer = new TurnoverType("Procur.", "Procureurssalaris");
            public static readonly TurnoverType ClientContribution = new TurnoverType("Eig.bijdr", "Eigen bijdrage in een toevoegingsdossier");
            public static readonly TurnoverType CouncilOfLegalAid = new TurnoverType("RvR", "Vergoeding van Raad voor Rechtsbijstand");
            public static readonly TurnoverType SuccessionFee = new TurnoverType("Opvolg.", "Opvolgingsvergoeding  in een toevoegingsdossier");
            public static readonly TurnoverType DisbursementsNoTax = new TurnoverType("Onb.vers.", "Onbelaste verschotten");
            public static readonly TurnoverType DisbursementsTaxable = new TurnoverType("Bel.vers.", "Belaste verschotten");
            public static readonly TurnoverType Retainer = new TurnoverType("Voorschot", "Voorschot");
            public static readonly TurnoverType DeductedRetainer = new TurnoverType("Ver.voors.", "Verrekening voorschot");
            public static readonly TurnoverType Other = new TurnoverType("Overig", "Overig, onbekend, ongerubriceerd");

            public string ColumnTitle { get; private set; }
            public string ColumnDescription { get; private set; }

            public TurnoverType(string columnTitle, string columnDescription)
            {
                ColumnTitle = columnTitle;
                ColumnDescription = columnDescription;
            }

            /// <summary>
            /// Returns the short title, the same text used in column headers.
            /// </summary>
            public override string ToString()
            {
                return ColumnTitle;
            }

            /// <summary>
            /// Returns a new list on each call. Its order is the order in which
            /// InvoiceWithTurnovers seeds its dictionary, and it must include every instance the
            /// factory can return.
            /// </summary>
            public static List<TurnoverType> GetAllTurnoverTypes()
            {
                return new List<TurnoverType>
                {
                    Fee,
                    Discount,
                    OfficeCosts,
                    SalaryTrialLawyer,
                    ClientContribution,
                    CouncilOfLegalAid,
                    SuccessionFee,
                    DisbursementsNoTax,
                    DisbursementsTaxable,
                    Retainer,
                    DeductedRetainer,
                    Other
                };
            }
        }


        /// <summary>
        /// Lets InvoiceWithTurnovers take the line-to-type mapping as a constructor argument
        /// instead of building it itself.
        /// </summary>
        public interface ITurnoverTypeFactory
        {
            TurnoverType GetTurnoverType(InvoiceLineDto line);
        }
    }
}
