/*
 * Grid line for one final invoice, filled through its settable properties, with a few values
 * derived each time they are read. The open amount, due date, client name, lawyer list text and
 * reminder type are all computed from the stored fields.
 */
using System;
using System.Collections.Generic;
using Norlania.Library.DataTypes;
using UriosCommon.DatabaseLayer.DataGridReaders.Dto;
using UriosCommon.DatabaseLayer.ValueTypes;

namespace Ixmemex.DataModels.InvoiceModels
{
    /// <summary>Grid row for one final invoice; Id is the invoice id.</summary>
    public class InvoiceGridLineDataModel : HasLabels, ILineDataModel, IHasMemo
    {
        public Guid Id => InvoiceId;

        public Guid InvoiceId { get; set; }
        public string Memo { get; set; }
        public bool HasMemo { get; set; }
        public DateTime InvoiceDate { get; set; }
        public int InvoicesPayWithinDays { get; set; }
        public string InvoiceNumber { get; set; }
        public decimal InvoiceTotal { get; set; }
        public decimal InvoiceAmountPaid { get; set; }
        public string InvoiceConcerning { get; set; }
        public string InvoiceCaseNumbers { get; set; }
        public bool InvoiceIsDebet { get; set; }
        public Trivalent InvoiceIsPaid { get; set; }
        public bool InvoiceIsCredited { get; set; }
        public bool InvoiceIsUncollectable { get; set; }
        public DateTime InvoiceLastPaymentDate { get; set; }
        public DateTime InvoiceLastReminderDate { get; set; }
        public int InvoiceLastReminderType { get; set; }
        public string InvoiceLastYukiErrorMessage { get; set; }
        public bool InvoiceDoNotRemind { get; set; }
        public string CompanyFullName { get; set; }
        public string CompanyCode { get; set; }
        public ClientDto Client { get; set; }
        public List<string> ResponsibleLawyers { get; set; } = new List<string>();
        /// <summary>Legal-aid numbers found on the invoice's fixed turnover lines, joined with ", ".</summary>
        public string ProDeoNumber { get; set; } = string.Empty;

        /// <summary>
        /// Still to receive: a total of 500.00 with 200.00 paid gives 300.00, and it goes negative
        /// when more was paid than the total.
        /// </summary>
        public decimal AmountToReceive => InvoiceTotal - InvoiceAmountPaid;
        /// <summary>
        /// Counts InvoicesPayWithinDays days on from InvoiceDate; a term of 0 makes it the invoice
        /// date itself.
        /// </summary>
        public DateTime ExpiryDate => InvoiceDate.AddDays(InvoicesPayWithinDays);
        /// <summary>
        /// Null when no Client is set.
        /// </summary>
        public string ClientName => Client?.GetLastNameFirstName;
        /// <summary>
        /// Names A and B give "A, B"; the initial empty list gives an empty string.
        /// </summary>
        public string ResponsibleLawyersText => string.Join(", ", ResponsibleLawyers);
        /// <summary>
        /// Converts the stored integer through ReminderType.GetByDbValue on every read.
        /// </summary>
        public ReminderType LastReminderType => ReminderType.GetByDbValue(InvoiceLastReminderType);
    }
}
