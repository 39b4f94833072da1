/*
 * Builds a report of invoices dated on or after a chosen date border whose time entries or
 * disbursements are dated before that border. ReadData runs two grouped queries, one for time
 * entries and one for disbursements, and fills two lists with one aggregated row per invoice and
 * sender. GenerateDocument then groups both lists by sender and writes a heading plus one table
 * per kind of line. Which column serves as the sender depends on the configured company structure:
 * employee, company, or a constant empty Guid. GenerateDocument relies on the lists that ReadData
 * fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Norlania.BusinessLogic;
using Norlania.DataAccess;
using Norlania.DataAccess.DataCommands;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using IxdeRel.WpfDocument;
using static UriosCommon.BusinessLayer.Configuration;

namespace IxdeRel.Reports
{
    public class TurnoverOverDateBorder : ManagementReportAbstract
    {
        /// <summary>
        /// Defaults to January 1 of the current year. Both queries use it twice: the invoice date
        /// must be on or after it, and the time entry or disbursement date must be before it.
        /// </summary>
        public ReportQuestion<DateTime> Date = new ReportQuestion<DateTime>
        {
            Question = "Datumgrens",
            Answer = new DateTime(DateTime.Today.Year, 1, 1),
            QuestionType = QuestionTypeEnum.Date,
            Validate = ValidateDateBorder
        };

        /// <summary>
        /// Width in device-independent units given to each of the six table columns.
        /// </summary>
        private const int _regularCellWidth = 100;
        private const int _invoiceWithDisbursementsCellWidth = 200;

        /// <summary>
        /// Read in ReadData before the queries run, because SetSenderGuid chooses its sender column
        /// and filter from it.
        /// </summary>
        private CompanyStructure _companyStructure;
        /// <summary>
        /// Holds the Ids of the selected senders only when a sender answer exists and the company
        /// structure is not NoStructure; otherwise it is set to null.
        /// </summary>
        private List<Guid> _senderIds;
        /// <summary>
        /// Filled by ReadInvoicesWithActivities with one entry per invoice and sender, ordered by
        /// invoice date and then number.
        /// </summary>
        private List<InvoiceWithActivities> _invoicesWithActivities;
        private List<InvoiceWithDisbursements> _invoicesWithDisbursements;

        public TurnoverOverDateBorder()
        {
            _title = "Omzet: Omzet over datumgrens";
            _description = "Dit rapport bevat alle omzet dat gebaseerd is op tijdregels of verschotten die op of na de gekozen datumgrens zijn gedeclareerd maar voor deze datum zijn gerealiseerd. Dit rapport bevat geen omzet op basis van vaste prijs afspraken, toevoegingen of voorschotten. Dit rapport bevat niet nog te declareren tijdregels en verschotten.";
            // Senders is not declared in this class; its answer drives both the query filter and
            // the section headings.
            _questions = new List<ReportQuestion> { Date, Senders };
        }

        protected override void GenerateDocument()
        {
            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
            _document.Blocks.Add(ReportParagraphs.Standard(_description));

            // Under NoStructure every row carries Guid.Empty, so all invoices end up in a single
            // group. GroupBy keeps the query order inside each group, so rows stay sorted by date
            // and number.
            var invoicesWithActivities = _invoicesWithActivities
                .GroupBy(x => x.SenderGuid)
                .ToDictionary(
                    group => group.Key,
                    group => group.ToList()
                );

            var invoicesWithDisbursements = _invoicesWithDisbursements.GroupBy(x => x.SenderGuid)
                .ToDictionary(
                    group => group.Key,
                    group => group.ToList()
                );

            // Union yields each sender once, so a sender with only disbursements still gets a
            // section. Senders from the time entry results come first, then any senders found only
            // among disbursements.
            foreach (var senderId in invoicesWithActivities.Keys.Union(invoicesWithDisbursements.Keys))
            {
                // The Guid.Empty key, used under NoStructure, gets no heading. First throws if
                // none of the selected senders has the key's Id.
                if (senderId != Guid.Empty && Senders.TypedAnswer != null)
                {
                    _document.Blocks.Add(ReportParagraphs.H1(Senders.TypedAnswer.First(sender => sender.Id == senderId).FullName));
                }

                // ContainsKey is needed because a sender may have invoices of only one kind.
                if (invoicesWithActivities.ContainsKey(senderId) && invoicesWithActivities[senderId].Any())
                {
                    _document.Blocks.Add(ReportParagraphs.H2("Honorarium"));
                    // ToList<InvoiceBase> converts the list to the base type so the same table
                    // builder can serve both invoice kinds.
                    _document.Blocks.Add(CreateInvoiceTable(invoicesWithActivities[senderId].ToList<InvoiceBase>()));
                }

                if (invoicesWithDisbursements.ContainsKey(senderId) && invoicesWithDisbursements[senderId].Any())
                {
                    _document.Blocks.Add(ReportParagraphs.H2("Verschotten"));
                    _document.Blocks.Add(CreateInvoiceTable(invoicesWithDisbursements[senderId].ToList<InvoiceBase>()));
                }
            }
        }

        /// <summary>
        /// Takes the column layout from the type of the first invoice, so the list must be
        /// non-empty and of one kind. Lists from GroupBy are never empty. The header row comes
        /// first, then one row per invoice, then the total row.
        /// </summary>
        private Table CreateInvoiceTable(List<InvoiceBase> invoices)
        {
            Table table = CreateNewTable(invoices.First());

            // Example: two time entry invoices with durations 90 and 30 and totals 100.00 and
            // 50.50 give a total duration of 120 and a total amount of 150.50.
            var totalDuration = 0;
            var totalAmount = 0M;

            foreach (var record in invoices)
            {
                var row = CreateNewRow(record);
                table.RowGroups[0].Rows.Add(row);

                totalAmount += record.Total;

                // Only time entry invoices add to the duration, so a disbursement table keeps a
                // total duration of 0.
                if (record is InvoiceWithActivities invoice)
                {
                    totalDuration += invoice.Duration;
                }
            }

            var totalRow = CreateTotalRow(totalAmount, totalDuration);
            table.RowGroups[0].Rows.Add(totalRow);

            return table;
        }

        /// <summary>
        /// Six cells, matching the six header columns: four empty cells under the date, number and
        /// first and last date columns, then the duration, then the amount.
        /// </summary>
        private TableRow CreateTotalRow(decimal totalAmount, int totalDuration = 0)
        {
            var row = new TableRow();

            row.Cells.Add(new TableCell());
            row.Cells.Add(new TableCell());
            row.Cells.Add(new TableCell());
            row.Cells.Add(new TableCell());

            // A total duration of 0 leaves the duration cell blank. This covers every disbursement
            // table and any time entry table whose durations sum to 0.
            if (totalDuration > 0)
            {
                row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(totalDuration))));
            }
            else
            {
                row.Cells.Add(new TableCell());
            }

            row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(Norlania.Library.Converters.NorlaniaToStringConverter.MoneyToPrintableString(totalAmount))));

            Elements.SetTopLine(row);
            return row;
        }

        /// <summary>
        /// Adds cells in the same order as the header built by CreateNewTable. A disbursement
        /// invoice gets an empty cell in the duration position so its amount stays in the last
        /// column. An invoice of neither subtype would get only three cells.
        /// </summary>
        private TableRow CreateNewRow(InvoiceBase invoice)
        {
            var row = new TableRow();
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(Norlania.Library.Converters.NorlaniaToStringConverter.DateToString(invoice.Date))));
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(invoice.Number)));

            if (invoice is InvoiceWithActivities activity)
            {
                row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(Norlania.Library.Converters.NorlaniaToStringConverter.DateToString(activity.FirstActivityDate))));
                row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(Norlania.Library.Converters.NorlaniaToStringConverter.DateToString(activity.LastActivityDate))));
                row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(activity.Duration))));
            }
            else if (invoice is InvoiceWithDisbursements disbursement)
            {
                row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(Norlania.Library.Converters.NorlaniaToStringConverter.DateToString(disbursement.FirstDisbursementDate))));
                row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(Norlania.Library.Converters.NorlaniaToStringConverter.DateToString(disbursement.LastDisbursementDate))));
                row.Cells.Add(new TableCell());  // Empty cell where Duration data would normally go
            }

            row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(Norlania.Library.Converters.NorlaniaToStringConverter.MoneyToPrintableString(invoice.Total))));
            return row;
        }

        /// <summary>
        /// Always builds six columns of equal width. Only the texts of the three middle headers
        /// depend on the invoice kind, and the disbursement layout leaves the sixth header empty so
        /// it lines up with the empty duration cells.
        /// </summary>
        private Table CreateNewTable(InvoiceBase invoice)
        {
            var table = new Table { CellSpacing = 0 };
            var headerRow = new TableRow();

            // A single row group; CreateInvoiceTable and this method add every row through
            // RowGroups[0].
            table.RowGroups.Add(new TableRowGroup());
            table.Columns.Add(new TableColumn { Width = new GridLength(_regularCellWidth) });
            headerRow.Cells.Add(CreateHeaderCell("Decl. datum", false));

            table.Columns.Add(new TableColumn { Width = new GridLength(_regularCellWidth) });
            headerRow.Cells.Add(CreateHeaderCell("Decl.nr.", false));

            if (invoice is InvoiceWithActivities)
            {
                table.Columns.Add(new TableColumn { Width = new GridLength(_regularCellWidth) });
                headerRow.Cells.Add(CreateHeaderCell("Eerste tijdregel", true));
                table.Columns.Add(new TableColumn { Width = new GridLength(_regularCellWidth) });
                headerRow.Cells.Add(CreateHeaderCell("Laatste tijdregel", true));
                table.Columns.Add(new TableColumn { Width = new GridLength(_regularCellWidth) });
                headerRow.Cells.Add(CreateHeaderCell("Totaal tijdsduur", true));
            }
            else if (invoice is InvoiceWithDisbursements)
            {
                table.Columns.Add(new TableColumn { Width = new GridLength(_regularCellWidth) });
                headerRow.Cells.Add(CreateHeaderCell("Eerste verschot", true));
                table.Columns.Add(new TableColumn { Width = new GridLength(_regularCellWidth) });
                headerRow.Cells.Add(CreateHeaderCell("Laatste verschot", true));
                table.Columns.Add(new TableColumn { Width = new GridLength(_regularCellWidth) });
                headerRow.Cells.Add(CreateHeaderCell("", true));
            }

            table.Columns.Add(new TableColumn { Width = new GridLength(_regularCellWidth) });
            headerRow.Cells.Add(CreateHeaderCell("Bedrag", true));

            table.RowGroups[0].Rows.Add(headerRow);
            table.CellSpacing = 0;

            return table;
        }

        /// <summary>
        /// Warns on any date that is not the first of a month, and otherwise returns a validation
        /// with no message. For example, 15 March warns and 1 April does not. The cast assumes the
        /// answer is a DateTime.
        /// </summary>
        private static DataValidation ValidateDateBorder(object answer)
        {
            var dataValidation = new DataValidation();
            var day = ((DateTime)answer).Day;

            if (day > 1)
            {
                dataValidation.AddMessage("U heeft niet de eerste van de maand gekozen. Dit rapport is gewoonlijk bedoeld om te zien welke omzet uit een (boekhoudkundige) periode is gedeclareerd in een latere periode. Meestal heeft u dit rapport nodig voor 1 januari van een bepaald jaar. Of mogelijk voor de eerste van een kwartaal.", DataValidationEnumeration.Warning);
            }

            return dataValidation;
        }


        /// <summary>
        /// Creates both lists again so that a repeated run does not add to rows from an earlier
        /// run.
        /// </summary>
        protected override void ReadData()
        {
            _invoicesWithActivities = new List<InvoiceWithActivities>();
            _invoicesWithDisbursements = new List<InvoiceWithDisbursements>();

            _companyStructure = Configuration.Instance.GetCompanyStructure();

            // Under NoStructure the sender answer is not used for filtering, and every row is
            // labelled with the empty Guid instead.
            if (Senders.TypedAnswer != null && _companyStructure != CompanyStructure.NoStructure)
            {
                _senderIds = Senders.TypedAnswer.Select(sender => sender.Id).ToList();
            }
            else
            {
                _senderIds = null;
            }

            ReadInvoicesWithActivities();
            ReadInvoicesWithDisbursements();
        }

        /// <summary>
        /// Joins InvoicedActivities to Invoices through the where clause on the invoice GUID, then
        /// groups per invoice. Each result row holds the earliest and latest entry date before the
        /// border, plus the summed duration and amount. Example: with a border of 1 Jan, an invoice
        /// dated 10 Jan with entries on 20 Dec, 28 Dec and 5 Jan yields 20 Dec to 28 Dec, and the 5
        /// Jan entry is excluded from both sums.
        /// </summary>
        private void ReadInvoicesWithActivities()
        {
            using (var selectCmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                selectCmd.TableName = "InvoicedActivities, Invoices";
                AddInvoiceFields(selectCmd);

                selectCmd.AddMin("InvoicedActivitiesDate");
                selectCmd.AddMax("InvoicedActivitiesDate");
                selectCmd.AddSum("InvoicedActivitiesDuration");
                selectCmd.AddSum("InvoicedActivitiesAmount");

                // Smaller keeps only entries strictly before the border. An entry dated exactly on
                // the border counts as after it.
                selectCmd.Where.AddWhere("InvoicedActivitiesDate", Date.TypedAnswer, DbFieldComparer.Smaller);
                selectCmd.Where.AddWhere("InvoicesGUID = InvoicedActivitiesInvoiceGUID");
                selectCmd.Where.AddWhere("InvoicedActivitiesIsDeleted", false);

                SetSenderGuid(selectCmd);

                // Rows are read one at a time after Execute. The aggregate columns are read by the
                // names the command gives them, such as MinOf, MaxOf and SumOf followed by the
                // field name.
                selectCmd.Execute();

                while (selectCmd.Read())
                {
                    var invoice = (new InvoiceWithActivities
                    {             
                        Date = selectCmd.GetDateTime("InvoicesDate"),
                        Number = selectCmd.GetString("InvoicesNumber"),
                        Duration = selectCmd.GetInteger("SumOfInvoicedActivitiesDuration"),
                        FirstActivityDate = selectCmd.GetDateTime("MinOfInvoicedActivitiesDate"),
                        LastActivityDate = selectCmd.GetDateTime("MaxOfInvoicedActivitiesDate"),
                        Total = selectCmd.GetDecimal("SumOfInvoicedActivitiesAmount"),
                        SenderGuid = selectCmd.GetGuid("SenderGUID")
                    });
                    _invoicesWithActivities.Add(invoice);
                }
            }
        }

        /// <summary>
        /// Works the same way as ReadInvoicesWithActivities, but for disbursements. There is no
        /// duration, and the summed value is the invoiced amount of disbursements dated before the
        /// border.
        /// </summary>
        private void ReadInvoicesWithDisbursements()
        {
            using (var selectCmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                selectCmd.TableName = "InvoicedDisbursements, Invoices";
                AddInvoiceFields(selectCmd);

                selectCmd.AddMin("InvoicedDisbursementsDate");
                selectCmd.AddMax("InvoicedDisbursementsDate");
                selectCmd.AddSum("InvoicedDisbursementsInvoicedAmount");

                // Strictly before the border, as for time entries.
                selectCmd.Where.AddWhere("InvoicedDisbursementsDate", Date.TypedAnswer, DbFieldComparer.Smaller);
                selectCmd.Where.AddWhere("InvoicesGUID = InvoicedDisbursementsInvoiceGUID");
                selectCmd.Where.AddWhere("InvoicedDisbursementsIsDeleted", false);

                SetSenderGuid(selectCmd);

                selectCmd.Execute();

                while (selectCmd.Read())
                {
                    var invoice = (new InvoiceWithDisbursements
                    {                  
                        Date = selectCmd.GetDateTime("InvoicesDate"),
                        Number = selectCmd.GetString("InvoicesNumber"),
                        FirstDisbursementDate = selectCmd.GetDateTime("MinOfInvoicedDisbursementsDate"),
                        LastDisbursementDate = selectCmd.GetDateTime("MaxOfInvoicedDisbursementsDate"),
                        Total = selectCmd.GetDecimal("SumOfInvoicedDisbursementsInvoicedAmount"),
                        SenderGuid = selectCmd.GetGuid("SenderGUID")
                    });
                    _invoicesWithDisbursements.Add(invoice);
                }
            }
        }

        /// <summary>
        /// Holds the parts both queries share: the invoice columns, the date-border and deleted
        /// filters, the grouping per invoice, and the sort by invoice date and then number that
        /// decides the row order in each table.
        /// </summary>
        private void AddInvoiceFields(IDbSelectCommand selectCmd)
        {
            selectCmd.AddField("InvoicesDate");
            selectCmd.AddField("InvoicesNumber");
            selectCmd.AddField("InvoicesGUID");

            selectCmd.Where.AddWhere("InvoicesDate", Date.TypedAnswer, DbFieldComparer.GreaterOrEqual);
            selectCmd.Where.AddWhere("InvoicesIsDeleted", false);

            selectCmd.AddGroupByField("InvoicesGUID");
            selectCmd.AddGroupByField("InvoicesDate");
            selectCmd.AddGroupByField("InvoicesNumber");

            selectCmd.AddOrderByField("InvoicesDate");
            selectCmd.AddOrderByField("InvoicesNumber");
        }

        /// <summary>
        /// Adds the SenderGUID column that GenerateDocument groups on. It must run after the shared
        /// fields are added, and it also adds any sender filter and grouping that the structure
        /// needs.
        /// </summary>
        private void SetSenderGuid(IDbSelectCommand selectCmd)
        {
            switch (_companyStructure)
            {
                case CompanyStructure.NoStructure:
                default:
                    // A constant empty Guid needs no grouping, so all rows share one sender key.
                    selectCmd.AddFieldAs(DataCommandFactory.Instance.ConvertToSqlValue(Guid.Empty, true), "SenderGUID");
                    break;
                case CompanyStructure.ElibCenterStructure:
                    // Limits the invoices to the selected senders and groups by the same column,
                    // so each invoice row carries a single sender.
                    selectCmd.Where.AddWhere("InvoicesEmployeeGUID", _senderIds);
                    selectCmd.AddFieldAs("InvoicesEmployeeGUID", "SenderGUID");
                    selectCmd.AddGroupByField("InvoicesEmployeeGUID");
                    break;
                case CompanyStructure.OfficeStructure:
                    selectCmd.Where.AddWhere("InvoicesCompanyGUID", _senderIds);
                    selectCmd.AddFieldAs("InvoicesCompanyGUID", "SenderGUID");
                    selectCmd.AddGroupByField("InvoicesCompanyGUID");
                    break;
            }
        }

        /// <summary>
        /// One aggregated query row. Total is the summed amount of the lines dated before the
        /// border, not the full invoice amount.
        /// </summary>
        public class InvoiceBase
        {
            public Guid SenderGuid { get; set; }
            public DateTime Date { get; set; }
            public string Number { get; set; }
            public decimal Total { get; set; }
        }

        /// <summary>
        /// Dates of the earliest and latest disbursements before the border on this invoice.
        /// </summary>
        public class InvoiceWithDisbursements : InvoiceBase
        {
            public DateTime FirstDisbursementDate { get; set; }
            public DateTime LastDisbursementDate { get; set; }
        }

        /// <summary>
        /// Dates of the earliest and latest time entries before the border, and their summed
        /// duration in the units that GlobalMethods.FormatDuration formats.
        /// </summary>
        public class InvoiceWithActivities : InvoiceBase
        {     
            public DateTime FirstActivityDate { get; set; }
            public DateTime LastActivityDate { get; set; }
            public int Duration { get; set; }
        }
    }
}
