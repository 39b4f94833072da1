/*
 * Builds a call list of clients who have unpaid or partly paid, non-draft invoices dated up to a
 * chosen number of days before today. ReadData runs first, inside a data-command transaction. It
 * reads the matching invoices, narrows them by the chosen senders and case owners, then loads the
 * reminders, clients and payments for the invoices that remain into fields shared with the base
 * class. GenerateDocument then writes a title, a description and either a grand total or a
 * subtotals table per sender, followed by one section per client built from the base class's
 * CreateClientTable. The configured company structure decides which selection questions are
 * offered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using Norlania.DataAccess.DataCommands;
using UriosCommon.DatabaseLayer.DataFilters;
using IxdeRel.WpfDocument;
using Norlania.Library.DataTypes;
using Norlania.Library.Converters;
using Internationalization;

namespace IxdeRel.Reports
{
    public class CurrentDebtorsReport : OpenInvoicesReportAbstract
    {
        /// <summary>
        /// Clients owning at least one remaining invoice; filled at the end of ReadData and walked
        /// in name order by AddTablesForSender.
        /// </summary>
        protected ClientList _clients;

        /// <summary>
        /// Age threshold in days; with the default answer of 7 the invoice filter's ToDate becomes
        /// today minus seven days.
        /// </summary>
        public ReportQuestion<int> NumberOfDays = new ReportQuestion<int> { Question = "Aantal dagen", Answer = 7, QuestionType = QuestionTypeEnum.Integer };
        /// <summary>
        /// Has no default answer; it only takes part in filtering when the constructor adds it to
        /// _questions.
        /// </summary>
        public ReportQuestion<List<Employee>> CaseOwners = new ReportQuestion<List<Employee>> { Question = "Dossiereigenaar", QuestionType = QuestionTypeEnum.SelectEmployees };
        public ReportQuestion<bool> ShowMemoFields = new ReportQuestion<bool> { Question = "Toon memo's", QuestionType = QuestionTypeEnum.YesNo };
        public ReportQuestion<bool> ShowReminders = new ReportQuestion<bool> { Question = "Toon herinneringen", QuestionType = QuestionTypeEnum.YesNo };
        public ReportQuestion<bool> ShowAmountRetainer = new ReportQuestion<bool> { Question = "Toon openstaand voorschot", QuestionType = QuestionTypeEnum.YesNo };

        public CurrentDebtorsReport()
        {
            _title = "Debiteuren: Openstaande declaraties (bellijst)";
            _description = "Lijst van alle relaties (debiteuren) waar nog declaraties voor open staan. " +
                           "Het rapport toont openstaande declaraties, deelbetalingen en herinneringen.";

            _questions = new List<ReportQuestion>
            {
                NumberOfDays,
                ShowMemoFields,
                ShowReminders,
                ShowAmountRetainer
            };

            // Solo-practitioner offices get the case-owner question, offices with departments get
            // the inherited Senders question, and the no-office structure gets both; any other
            // structure adds neither.
            switch (Configuration.Instance.GetCompanyStructure())
            {
                case Configuration.CompanyStructure.KantoorMetSoloPractitioners:
                    _questions.Add(CaseOwners);
                    break;
                case Configuration.CompanyStructure.KantoorMetAfdelingen:
                    _questions.Add(Senders);
                    break;
                case Configuration.CompanyStructure.GeenKantoor:
                    _questions.Add(Senders);
                    _questions.Add(CaseOwners);
                    break;
            }
        }

        protected override void ReadData()
        {
            DataCommandFactory.Instance.BeginTransaction();
            try
            {
                // IsPaid combines the No and Partial flags, so fully paid invoices are left out,
                // as are concept invoices.
                var invoiceFilter = new InvoiceFilter
                {
                    IsPaid = NoPartialYes.No | NoPartialYes.Partial,
                    IsConcept = false,
                    ToDate = DateTime.Today.AddDays(-1 * NumberOfDays.TypedAnswer)
                };

                // The selected ids are matched against companies or employees depending on the
                // mode; if neither mode flag is set, the sender selection does not narrow the
                // query.
                if (Senders?.TypedAnswer != null)
                {
                    var senderIds = Senders.TypedAnswer.Select(sender => sender.Id).ToList();

                    if (IsListOfCompanies)
                    {
                        invoiceFilter.CompanyIds = senderIds;
                    }
                    else if (IsCompanyPerLawyer)
                    {
                        invoiceFilter.EmployeeIds = senderIds;
                    }
                }

                var finalInvoices = new FinalInvoiceList();
                finalInvoices.ReadList(invoiceFilter);

                _invoices = new List<FinalInvoice>();
                _invoices.AddRange(finalInvoices);

                // Case owners only filter when the question was actually offered, so an answer for
                // a structure without that question is ignored.
                if ((CaseOwners != null) && _questions.Contains(CaseOwners))
                {
                    if (CaseOwners?.TypedAnswer != null)
                    {
                        // Ids are gathered over every chosen owner before the single RemoveAll; if
                        // the chosen owners own none of the read invoices, _invoices ends up empty
                        // and so do the later reads.
                        var invoiceIds = new List<Guid>();
                        foreach (var caseOwnerId in CaseOwners.TypedAnswer.Select(lawyer => lawyer.Id))
                        {
                            invoiceIds.AddRange(InvoiceLogic.GetOwnerInvoicesIds(caseOwnerId));
                        }

                        _invoices.RemoveAll(invoice => !invoiceIds.Contains(invoice.Id));
                    }
                }

                // The reminder, client and payment reads all key off the invoices left after owner
                // filtering, so they must come after the RemoveAll.
                var reminderFilter = new ReminderFilter
                {
                    IsConcept = false,
                    InvoiceIds = _invoices.Select(invoice => invoice.Id)
                };
                _reminders = new ReminderList();
                _reminders.ReadList(reminderFilter);

                var clientFilter = new ClientFilter { ClientIds = _invoices.Select(invoice => invoice.ClientId) };
                _clients = new ClientList();
                _clients.ReadList(clientFilter);

                // Reuses the reminder filter's lazy id sequence; since _invoices is not changed in
                // between, it yields the same ids.
                var paymentFilter = new PaymentFilter { InvoiceIds = reminderFilter.InvoiceIds };
                _payments = new PaymentList();
                _payments.ReadList(paymentFilter);
            }
            finally
            {
                // The transaction is committed in the finally block, whether or not the reads
                // succeed.
                DataCommandFactory.Instance.CommitTransaction();
            }
        }

        protected override void GenerateDocument()
        {
            var sReportTitle = "Openstaande declaraties " + DateTools.ToLongDutchDate(DateTime.Today, false);
            _document.Blocks.Add(ReportParagraphs.DocumentTitle(sReportTitle));
            var description = I.T("Dit rapport toont alle relaties aan wie een declaratie is verstuurd die langer dan " +
                                  "{0} dagen openstaat.", NumberOfDays.TypedAnswer);

            _document.Blocks.Add(ReportParagraphs.Standard(description));

            // With no senders chosen, or in a solo-practitioner office, one undivided section is
            // written and AddTablesForSender gets null for the sender id; otherwise a subtotals
            // table comes first, then a heading and client sections per sender.
            if (Senders.TypedAnswer == null || Configuration.Instance.GetCompanyStructure() == Configuration.CompanyStructure.KantoorMetSoloPractitioners)
            {
                _document.Blocks.Add(ReportParagraphs.Standard(string.Format("Totaal nog te voldoen € {0}", NorlaniaToStringConverter.MoneyToPrintableString(
                    GetGrandTotal()))));
                AddTablesForSender(null);
            }
            else
            {
                AddSubtotalsTable();
                foreach (var sender in Senders.TypedAnswer)
                {
                    _document.Blocks.Add(ReportParagraphs.H1(sender.FullName));
                    AddTablesForSender(sender.Id);
                }
            }
        }

        private void AddSubtotalsTable()
        {
            // Repeats the caller's condition, so the table is only built when sender sections
            // follow.
            if (Senders.TypedAnswer == null || Configuration.Instance.GetCompanyStructure() == Configuration.CompanyStructure.KantoorMetSoloPractitioners)
            {
                return;
            }

            var table = new Table { CellSpacing = 0 };
            var tableRow = new TableRow();

            table.RowGroups.Add(new TableRowGroup());

            table.Columns.Add(new TableColumn { Width = new System.Windows.GridLength(200) });
            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Dossiereigenaar")));

            table.Columns.Add(new TableColumn { Width = new System.Windows.GridLength(100) });
            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Aantal openstaande declaraties (*)")));

            table.Columns.Add(new TableColumn { Width = new System.Windows.GridLength(100) });
            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Nog te ontvangen (*)")));

            Elements.SetBottomLine(tableRow);
            AddRowToTable(table, tableRow);

            // Add invoice totals per sender or lawyer
            foreach (var sender in Senders.TypedAnswer)
            {
                // In company-per-lawyer mode an invoice belongs to the sender whose employee id it
                // carries, in list-of-companies mode to the matching company; with neither flag
                // every invoice counts for every sender. The lazy query is evaluated twice, once
                // for Count and once for Sum.
                var invoices = _invoices.Where(invoice =>
                    {
                        if (IsCompanyPerLawyer)
                        {
                            return invoice.EmployeeId == sender.Id;
                        }
                        return IsListOfCompanies ? invoice.CompanyId == sender.Id : true;
                    });

                tableRow = new TableRow();
                tableRow.Cells.Add(new TableCell(ReportParagraphs.Standard(sender.FullName)));
                tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(invoices.Count().ToString())));
                tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(
                    invoices.Sum(invoice => invoice.AmountToPay)))));

                AddRowToTable(table, tableRow);
            }

            // Add totals row
            tableRow = new TableRow();
            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));
            // The totals row counts each invoice in _invoices once, independent of how the rows
            // above split them; two senders with 3 invoices each show 6 only if no invoice matches
            // both.
            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(_invoices.Count().ToString())));
            tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(GetGrandTotal()))));
            Elements.SetTopLine(tableRow);
            AddRowToTable(table, tableRow);

            _document.Blocks.Add(table);
            // Footnote for the starred column headers, repeating the day threshold.
            _document.Blocks.Add(ReportParagraphs.Standard(I.T("(*) omvat alleen declaraties ouder dan {0} dagen.", NumberOfDays.TypedAnswer)));
        }

        /// <summary>
        /// Clients are taken in LastNameFirstName order; a null result from CreateClientTable skips
        /// the client entirely, heading and contact lines included.
        /// </summary>
        private void AddTablesForSender(Guid? senderId)
        {
            foreach (var client in _clients.OrderBy(client => client.LastNameFirstName))
            {
                var table = CreateClientTable(client, senderId, ShowMemoFields.TypedAnswer,
                        ShowReminders.TypedAnswer, ShowAmountRetainer.TypedAnswer);

                if (table != null)
                {
                    _document.Blocks.Add(ReportParagraphs.H2(client.CompanyOrPersonFullName));

                    if (!string.IsNullOrWhiteSpace(client.Number))
                    {
                        _document.Blocks.Add(ReportParagraphs.Standard(I.T("Debiteurnummer: {0}", client.Number)));
                    }

                    // Materialised once so the length check and the join use the same numbers; the
                    // phone line is omitted when there are none.
                    var phoneNumbers = client.GetAllPhoneAndMobileNumbers().ToArray();
                    if (phoneNumbers.Length > 0)
                    {
                        _document.Blocks.Add(ReportParagraphs.Standard("Telefoon: " + string.Join(", ", phoneNumbers)));
                    }

                    // The memo line needs both a non-blank memo and a yes answer to
                    // ShowMemoFields.
                    if (!string.IsNullOrWhiteSpace(client.Memo) && ShowMemoFields.TypedAnswer)
                    {
                        _document.Blocks.Add(ReportParagraphs.Standard("Memo: " + client.Memo));
                    }
                    _document.Blocks.Add(table);
                }
            }
        }

        private decimal GetGrandTotal()
        {
            // Sums AmountToPay over all remaining invoices; an empty list yields zero.
            return _invoices.Sum(i => i.AmountToPay);
        }
    }
}
