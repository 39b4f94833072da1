/*
 * Builds a report of one client's final invoices with their reminders and payments. ReadData runs
 * inside a transaction: it loads the client from the answered RelationId and reads that client's
 * non-concept invoices, only unpaid or partly paid ones when OnlyOpenInvoices is answered yes. It
 * then reads the reminders and payments for those invoice ids into the base-class fields.
 * GenerateDocument must run after ReadData, because it reads _client and relies on
 * CreateClientTable using those fields; it writes a title, the optional client memo, and the table
 * or a no-invoice message.
 */
using Norlania.BusinessLogic;
using UriosCommon.BusinessLayer.Entities;
using System.Collections.Generic;
using Norlania.DataAccess.DataCommands;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.BusinessLayer.Entities.Lists;
using System;
using System.Linq;
using IxdeRel.WpfDocument;
using System.Windows.Documents;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;
using UriosCommon.DatabaseLayer.Enumerations;

namespace IxdeRel.Reports
{
    public class AllInvoicesForOneRelationReport : OpenInvoicesReportAbstract
    {
        /// <summary>
        /// Set by ReadData from the chosen relation and null before it runs.
        /// </summary>
        public Client _client;
        public ReportQuestion<Guid> RelationId = new ReportQuestion<Guid>() { Question = "Relatie", QuestionType = QuestionTypeEnum.Client };
        public ReportQuestion<bool> OnlyOpenInvoices = new ReportQuestion<bool>() { Question = "Alleen openstaande declaraties", QuestionType = QuestionTypeEnum.YesNo };
        public ReportQuestion<bool> IncludeMemoFields = new ReportQuestion<bool>() { Question = "Toon memo's", QuestionType = QuestionTypeEnum.YesNo };

        public AllInvoicesForOneRelationReport()
        {
            _title = "Debiteuren: Declaraties en betalingen van één debiteur";
            _description = "Dit rapport toont alle of alleen openstaande declaraties, (deel)betalingen en herinneringen voor een gekozen relatie.";
            // Registers the three question fields with the base class, so their TypedAnswer values
            // are available to ReadData and GenerateDocument.
            _questions = new List<ReportQuestion>() { RelationId, OnlyOpenInvoices, IncludeMemoFields };
        }

        protected override void ReadData()
        {
            // The commit sits in finally, so the transaction is committed even when a read throws;
            // the exception still propagates to the caller.
            DataCommandFactory.Instance.BeginTransaction();

            try
            {
                // An unanswered client question leaves Guid.Empty, and the report stops here
                // rather than build a Client from it.
                if (Guid.Empty.Equals(RelationId.TypedAnswer)) throw new InvalidOperationException("RelationId is not set");
                _client = new Client(RelationId.TypedAnswer);

                // Invoices

                var invoiceFilter = new InvoiceFilter();
                // Only a yes answer sets IsPaid; otherwise this code leaves IsPaid untouched, so
                // the paid state does not narrow the read here.
                if (OnlyOpenInvoices.TypedAnswer == true)
                    invoiceFilter.IsPaid = Norlania.Library.DataTypes.NoPartialYes.NoAsPartialMatch;
                invoiceFilter.IsConcept = false;
                invoiceFilter.ClientId = _client.Id;

                var invoiceList = new FinalInvoiceList();
                invoiceList.ReadList(invoiceFilter);

                _invoices = new List<FinalInvoice>();
                _invoices.AddRange(invoiceList);

                // These ids scope both the reminder and the payment reads, so only items tied to
                // the invoices just loaded are fetched.
                var invoiceIds = _invoices.Select(invoice => invoice.Id).ToList();

                // Reminders

                var reminderFilter = new ReminderFilter();
                reminderFilter.IsConcept = false;
                reminderFilter.InvoiceIds = invoiceIds;

                _reminders = new ReminderList();
                _reminders.ReadList(reminderFilter);

                // Payments

                var paymentFilter = new PaymentFilter();
                paymentFilter.InvoiceIds = invoiceIds;

                _payments = new PaymentList();
                _payments.ReadList(paymentFilter);
            }
            finally
            {
                DataCommandFactory.Instance.CommitTransaction();
            }
        }

        protected override void GenerateDocument()
        {
            var title = "Declaraties voor " + _client.CompanyOrPersonFullName;
            _document.Blocks.Add(ReportParagraphs.DocumentTitle(title));

            // The memo paragraph is added only when the memo question is yes and the client memo
            // contains non-whitespace text.
            if (!string.IsNullOrWhiteSpace(_client.Memo) && IncludeMemoFields.TypedAnswer)
            {
                _document.Blocks.Add(ReportParagraphs.Standard("Memo: " + _client.Memo));
            }

            // No senderId is passed, so the sender filter in CreateClientTable accepts every
            // invoice of this client.
            var table = CreateClientTable(_client, showInvoiceMemo: IncludeMemoFields.TypedAnswer, showReminders: true);

            // CreateClientTable returns null when the client has no invoice rows; the message then
            // reflects whether only open invoices were requested.
            if (table == null)
            {
                var noInvoiceMessage = OnlyOpenInvoices.TypedAnswer ? "Geen openstaande declaratie(s) gevonden." : "Geen declaratie(s) gevonden.";
                _document.Blocks.Add(ReportParagraphs.Standard(noInvoiceMessage));
            }
            else
            {
                _document.Blocks.Add(table);
            }
        }
    }
}
