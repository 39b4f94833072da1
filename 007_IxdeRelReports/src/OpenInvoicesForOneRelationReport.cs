/*
 * Reports one client's open invoices, meaning those with IsPaid set to PartialOrNo and IsConcept
 * false, together with the reminders and payments attached to them. ReadData loads the client and
 * then those invoices, and uses their ids to load the matching reminders and payments, all inside
 * one transaction. GenerateDocument then writes the title, an optional memo and the client table
 * built by CreateClientTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    public class OpenInvoicesForOneRelationReport : OpenInvoicesReportAbstract
    {
        /// <summary>
        /// Set by ReadData and read by GenerateDocument, so it is null until ReadData has run.
        /// </summary>
        public Client _client;

        public ReportQuestion<Guid> RelationId = new ReportQuestion<Guid>
        {
            Question = "Relatie",
            QuestionType = QuestionTypeEnum.Client
        };

        public ReportQuestion<bool> IncludeMemoFields = new ReportQuestion<bool> {Question = "Toon memo's", QuestionType = QuestionTypeEnum.YesNo};

        public OpenInvoicesForOneRelationReport()
        {
            _title = "Relatie: Openstaande declaraties van één relatie";
            _description = "Dit rapport toont alle openstaande declaraties, deelbetalingen en herinneringen voor een gekozen cliënt.";

            _questions = new List<ReportQuestion>
            {
                RelationId,
                IncludeMemoFields
            };
        }


        protected override void ReadData()
        {
            // The commit sits in finally, so it also runs when a read throws, including the
            // exception for a missing relation.
            DataCommandFactory.Instance.BeginTransaction();
            try
            {
                Guid empty = Guid.Empty;
                // An empty Guid means no client was picked, and reading stops before any query
                // runs.
                if (empty.Equals(RelationId.TypedAnswer))
                {
                    throw new InvalidOperationException("RelationId is not set");
                }

                _client = new Client(RelationId.TypedAnswer);

                var invoiceFilter = new InvoiceFilter();
                invoiceFilter.IsPaid = NoPartialYes.PartialOrNo;
                invoiceFilter.IsConcept = false;
                invoiceFilter.ClientId = _client.Id;

                _invoices = new FinalInvoiceList();
                ((FinalInvoiceList)_invoices).ReadList(invoiceFilter);

                // The same invoice ids filter both reminders and payments, so only those belonging
                // to the listed invoices are loaded.
                var invoiceIds = _invoices.Select(invoice => invoice.Id).ToList();

                var reminderFilter = new ReminderFilter();
                reminderFilter.IsConcept = false;
                reminderFilter.InvoiceIds = invoiceIds;

                _reminders = new ReminderList();
                _reminders.ReadList(reminderFilter);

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
            var title = "Openstaande declaraties voor " +
                        _client.CompanyOrPersonFullName;

            _document.Blocks.Add(ReportParagraphs.DocumentTitle(title));

            // The memo line is added only when the memo is not blank and the user chose to show
            // memos.
            if (!string.IsNullOrWhiteSpace(_client.Memo) && IncludeMemoFields.TypedAnswer)
            {
                _document.Blocks.Add(ReportParagraphs.Standard("Memo: " + _client.Memo));
            }

            _document.Blocks.Add(CreateClientTable(_client, null, IncludeMemoFields.TypedAnswer, true));
        }
    }
}
