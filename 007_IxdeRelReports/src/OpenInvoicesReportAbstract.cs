/*
 * Shared base for invoice reports that lay out a client's invoices as a WPF flow-document table. A
 * derived report fills _invoices, _reminders and _payments before calling CreateClientTable. That
 * method builds the header with CreateNewTable and adds one row per matching invoice, followed by
 * its reminder and payment lines in date order, with the remaining open amount in the last cell of
 * that invoice's final row. A total row and, on request, a retainer row read directly from the
 * Retainers table close the table. The CreateTableRow overloads and private Add helpers fill the
 * eight columns in the same order as the header.
 */
using UriosCommon.BusinessLayer.Entities;
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using IxdeRel.WpfDocument;
using System.Windows;
using Norlania.Library.Converters;
using System.Linq;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.BusinessLayer;
using Norlania.Library.DataTypes;
using UriosCommon.DatabaseLayer.Enumerations;

namespace IxdeRel.Reports
{
    public abstract class OpenInvoicesReportAbstract : ManagementReportAbstract
    {
        protected List<FinalInvoice> _invoices;
        protected ReminderList _reminders;
        protected PaymentList _payments;

        protected OpenInvoicesReportAbstract()
        {
            NeedsModuleManagementReports = false;
        }

        /// <summary>
        /// Returns null when no invoice matches, although SetA4Landscape has then already been
        /// applied to _document. senderId narrows the invoices to one employee or one company,
        /// depending on the base-class flags.
        /// </summary>
        protected Table CreateClientTable(Client client, Guid? senderId = null, bool showInvoiceMemo = true, bool showReminders = true, bool showAmountRetainer = false)
        {
            SetA4Landscape(_document);
            var table = CreateNewTable();

            var clientTotal = 0m;

            // When senderId is given, it is compared with EmployeeId if IsCompanyPerLawyer is set,
            // else with CompanyId if IsListOfCompanies is set; with neither flag set, the sender
            // is ignored. Ties on date are ordered by number.
            var rowData = _invoices
                .Where(invoice => invoice.ClientId == client.Id)
                .Where(invoice =>
                {
                    if (senderId == null) return true;
                    if (IsCompanyPerLawyer) return invoice.EmployeeId == senderId;
                    if (IsListOfCompanies) return invoice.CompanyId == senderId;
                    return true;
                })
                .OrderBy(invoice => invoice.Date)
                .ThenBy(invoice => invoice.Number);

            // rowData is a deferred query, so both Any and the foreach below evaluate it.
            if (!rowData.Any()) return null;

            foreach (var invoice in rowData)
            {
                // Concerning and, if enabled, the invoice memo go through JoinSkipEmpty with a
                // newline separator. showAmountIfZero is true, so an invoice total of zero still
                // prints.
                var row = CreateTableRow(invoice.Number, invoice.Date, invoice.PayWithinDays, StringTools.JoinSkipEmpty(Environment.NewLine, new[] { invoice.Concerning, showInvoiceMemo ? invoice.Memo : string.Empty }), invoice.TotalAmount, true, invoice.CaseNumbers);
                Elements.SetTopLine(row);
                AddRowToTable(table, row);

                var lines = new List<TableLine>();

                if (showReminders)
                {
                    // A reminder belongs to this invoice when its InvoiceIds contains the invoice
                    // id. Its Amount is 0, so it never changes the open amount.
                    lines.AddRange(_reminders
                        .Where(reminder => reminder.InvoiceIds.Contains(invoice.Id))
                        .Select(reminder => new TableLine { Date = reminder.Date, Description = reminder.Type.LongName, Amount = 0m }));
                }

                // Payment amounts are negated so that summing the lines lowers the open amount.
                lines.AddRange(_payments
                    .Where(payment => payment.InvoiceId == invoice.Id)
                    .Select(payment => new TableLine { Date = payment.Date, Description = PaymentDescription(payment), Amount = -payment.Amount }));

                // lastRow starts as the invoice row, so an invoice with no lines carries its open
                // amount on its own row.
                var lastRow = row;
                // OrderBy is stable, so lines with the same date keep reminders ahead of payments.
                foreach (var line in lines.OrderBy(l => l.Date))
                {
                    lastRow = CreateTableRow(line);
                    AddRowToTable(table, lastRow);
                }

                // A negative invoice total counts as 0 open. Example: a total of 1000 with
                // payments of 300 and 200 gives lines -300 and -200, so 500 is open; a reminder
                // adds 0.
                var openAmount = invoice.TotalAmount < 0m ? 0m : invoice.TotalAmount + lines.Sum(l => l.Amount);
                clientTotal += openAmount;
                // The last cell is the empty eighth cell from CreateTableRow, so the amount falls
                // in the "Nog te voldoen" column.
                AddAmountToLastCell(lastRow, openAmount);
            }

            // Five empty cells put the label in the sixth (description) column and the total in
            // the eighth, matching the header layout.
            var totalRow = new TableRow();
            totalRow.Cells.Add(new TableCell());
            totalRow.Cells.Add(new TableCell());
            totalRow.Cells.Add(new TableCell());
            totalRow.Cells.Add(new TableCell());
            totalRow.Cells.Add(new TableCell());
            totalRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal nog te voldoen")));
            totalRow.Cells.Add(new TableCell());
            totalRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(clientTotal))));
            Elements.SetTopLine(totalRow);
            AddRowToTable(table, totalRow);

            if (showAmountRetainer)
            {
                UriosCommon.BusinessLayer.Configuration.Instance.GetCompanyStructure();

                var retainerAmount = 0m;
                var hasRetainers = false;

                // Sums the client's retainers that are neither deleted nor settled, queried
                // directly on the Retainers table.
                using (var command = DataCommandFactory.Instance.GetSelectDataCommand())
                {
                    command.TableName = "Retainers";
                    command.AddField("RetainersAmount");
                    command.AddField("RetainersAmountLeft");
                    command.AddField("RetainersOfficeCosts");
                    command.AddField("RetainersVat");
                    command.Where.AddWhere("RetainersClientGUID", client.Id);
                    command.Where.AddWhere("RetainersIsDeleted", false);
                    command.Where.AddWhere("RetainersIsSettled", false);
                    command.Execute();

                    while (command.Read())
                    {
                        hasRetainers = true;
                        // The remaining amount is grossed up by office costs and VAT, used as
                        // fractions: 1000 left with 0.06 and 0.21 gives 1000 × 1.06 × 1.21 =
                        // 1282.60.
                        retainerAmount += command.GetDecimal("RetainersAmountLeft") * (1m + command.GetDecimal("RetainersOfficeCosts")) * (1m + command.GetDecimal("RetainersVat"));
                    }
                }

                // The row appears whenever at least one retainer record was read, even if the sum
                // is zero. Unlike the total row, it gets no top line.
                if (hasRetainers)
                {
                    var retainerRow = new TableRow();
                    retainerRow.Cells.Add(new TableCell());
                    retainerRow.Cells.Add(new TableCell());
                    retainerRow.Cells.Add(new TableCell());
                    retainerRow.Cells.Add(new TableCell());
                    retainerRow.Cells.Add(new TableCell());
                    retainerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Openstaand voorschot")));
                    retainerRow.Cells.Add(new TableCell());
                    retainerRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(retainerAmount))));
                    AddRowToTable(table, retainerRow);
                }
            }

            return table;
        }

        /// <summary>
        /// Adds a block to the cell, so calling this twice on one row prints two amounts in the
        /// same cell.
        /// </summary>
        protected void AddAmountToLastCell(TableRow row, decimal amount)
        {
            row.Cells.Last().Blocks.Add(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(amount)));
        }

        protected Table CreateNewTable()
        {
            // Every row goes into the single row group created here, because AddRowToTable always
            // writes to RowGroups[0].
            var table = new Table() { CellSpacing = 0 };
            var header = new TableRow();
            table.RowGroups.Add(new TableRowGroup());

            // Each column is paired with its header cell; these eight positions fix the cell order
            // that CreateTableRow and the total rows follow.
            table.Columns.Add(new TableColumn() { Width = new GridLength(90) });
            header.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Declaratie")));

            table.Columns.Add(new TableColumn() { Width = new GridLength(80) });
            header.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Datum")));

            table.Columns.Add(new TableColumn() { Width = new GridLength(45) });
            header.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Dagen")));

            table.Columns.Add(new TableColumn() { Width = new GridLength(60) });
            // The right padding of 5 matches the padding in AddPayWithinDays, so the header and
            // the values line up.
            header.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Termijn")) { Padding = new Thickness(0, 0, 5, 0) });

            table.Columns.Add(new TableColumn() { Width = new GridLength(100) });
            header.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Dossiernr")));

            table.Columns.Add(new TableColumn() { Width = new GridLength(400) });
            header.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Omschrijving")));

            table.Columns.Add(new TableColumn() { Width = new GridLength(100) });
            header.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Bedrag")));

            table.Columns.Add(new TableColumn() { Width = new GridLength(100) });
            header.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Nog te voldoen")));

            AddRowToTable(table, header);
            return table;
        }

        protected TableRow CreateTableRow(TableLine line)
        {
            // Detail lines leave the invoice and case number cells empty and pass 0 pay days,
            // which blanks that cell. A zero amount is hidden, which blanks the amount of
            // reminders.
            return CreateTableRow(string.Empty, line.Date, 0, line.Description, line.Amount, false, string.Empty);
        }

        protected TableRow CreateTableRow(string invoiceNumber, DateTime date, int payWithinDays, string concerning, decimal amount, bool showAmountIfZero, string caseNumber)
        {
            var row = new TableRow();
            AddInvoiceNumber(row, invoiceNumber);
            AddInvoiceDate(row, date);
            // The age is computed against the current date, so the same invoice shows a different
            // value on each run day.
            AddDaysOld(row, date);
            AddPayWithinDays(row, payWithinDays);
            AddCaseNumber(row, caseNumber);
            AddConcerning(row, concerning);
            AddAmount(row, amount, showAmountIfZero);
            // An empty eighth cell is reserved for AddAmountToLastCell.
            row.Cells.Add(new TableCell());
            return row;
        }

        private static void AddAmount(TableRow row, decimal amount, bool showAmountIfZero)
        {
            var text = string.Empty;
            // Non-zero amounts always print; a zero amount prints only when showAmountIfZero is
            // true, otherwise the cell is empty.
            if (showAmountIfZero || amount != 0m)
            {
                text = NorlaniaToStringConverter.MoneyToPrintableString(amount);
            }
            row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(text)));
        }

        private static void AddConcerning(TableRow row, string concerning)
        {
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(concerning)));
        }

        private static void AddCaseNumber(TableRow row, string caseNumber)
        {
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(caseNumber)));
        }

        private static void AddPayWithinDays(TableRow row, int payWithinDays)
        {
            // A payment term of 0 shows as an empty cell rather than "0".
            var text = payWithinDays == 0 ? string.Empty : payWithinDays.ToString();
            row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(text)) { Padding = new Thickness(0, 0, 5, 0) });
        }

        private static void AddDaysOld(TableRow row, DateTime date)
        {
            // Counts whole days from date to today's midnight. A time part on date truncates
            // toward zero, and a future date gives a negative count.
            var daysOld = (DateTime.Today - date).Days;
            row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(daysOld.ToString())));
        }

        private static void AddInvoiceDate(TableRow row, DateTime date)
        {
            // The custom pattern with literal dashes gives the same day-month-year text in any
            // culture.
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(date.ToString("dd-MM-yyyy"))));
        }

        private static void AddInvoiceNumber(TableRow row, string invoiceNumber)
        {
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(invoiceNumber)));
        }

        protected void AddRowToTable(Table table, TableRow row)
        {
            // Depends on the row group that CreateNewTable adds; on a table without one, the
            // indexer throws.
            table.RowGroups[0].Rows.Add(row);
        }

        /// <summary>
        /// A credit linked to a credit invoice loads that invoice to show its number, and any
        /// exception during loading falls back to the plain credit text. Unlisted payment types
        /// yield an empty string.
        /// </summary>
        protected string PaymentDescription(Payment payment)
        {
            switch (payment.Type)
            {
                case PaymentType.Credit:
                    if (payment.CreditInvoiceId != Guid.Empty)
                    {
                        try
                        {
                            return "creditdeclaratie " + new FinalInvoice(payment.CreditInvoiceId).Number;
                        }
                        catch
                        {
                            return "creditering";
                        }
                    }
                    return "creditering";
                case PaymentType.Payment:
                    return "betaling";
                case PaymentType.ImportedPayment:
                    return "betaling *";
                case PaymentType.OtherPayment:
                    return "betaling **";
                case PaymentType.ThirdPartyFunds:
                    return "verrekening derdengeld";
                case PaymentType.Uncollectible:
                    return "oninbaar";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Holds one reminder or payment line until sorting. Amount is signed, negative for
        /// payments and zero for reminders.
        /// </summary>
        protected class TableLine
        {
            public DateTime Date;
            public string Description;
            public decimal Amount;
        }
    }
}
