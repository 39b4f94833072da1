using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.ValueTypes;
using UriosCommon.Printing;

namespace UriosCommon.BusinessLayer
{
    /// <summary>
    /// Which unpaid final invoices of a sender are due for which reminder on a date. A first
    /// reminder is due a number of days (ReminderDaysAfterInvoice, 14) after the end of the payment
    /// term, or after the invoice date when ReminderFirstAfterInvoiceDue is off; a second one
    /// ReminderDaysAfterFirstReminder days (14) after the first, the last one
    /// ReminderDaysAfterSecondReminder days (14) after the second. Invoices marked "do not remind"
    /// or written off are never due.
    /// </summary>
    public class ReminderLogic
    {
        private readonly ILetterSender _sender;
        private readonly DateTime _date;

        public ReminderLogic(ILetterSender sender, DateTime date)
        {
            _sender = sender;
            _date = date.Date;
        }

        /// <summary>The number and the open amount of the invoices due for one kind of reminder.</summary>
        public class AmountToRemindSummary
        {
            public ReminderType ReminderType { get; set; }
            public IList<Guid> InvoiceIds { get; set; } = new List<Guid>();
            public decimal TotalAmount { get; set; }
            public int NumberOfInvoices => InvoiceIds.Count;
            public string FormattedNumberOfInvoices => NumberOfInvoices == 1 ? "1 declaratie" : NumberOfInvoices + " declaraties";
            public string FormattedTotalAmount => TotalAmount.MoneyToPrintableStringWithCurrencySymbol();
        }

        public AmountToRemindSummary GetSummaryForFirstReminder() => GetSummary(ReminderType.FirstReminder);
        public AmountToRemindSummary GetSummaryForSecondReminder() => GetSummary(ReminderType.SecondReminder);
        public AmountToRemindSummary GetSummaryForLastReminder() => GetSummary(ReminderType.FinalReminder);

        private AmountToRemindSummary GetSummary(ReminderType type)
        {
            List<FinalInvoice> invoices = GetInvoicesToRemind(type);
            return new AmountToRemindSummary { ReminderType = type, InvoiceIds = invoices.Select(i => i.Id).ToList(), TotalAmount = invoices.Sum(i => i.AmountToPay) };
        }

        /// <summary>The unpaid final debit invoices of the sender that are due for a reminder of this kind.</summary>
        public List<FinalInvoice> GetInvoicesToRemind(ReminderType type)
        {
            return ReadUnpaidInvoices(Guid.Empty).Where(invoice => GetDueReminderType(invoice, _date) == type).ToList();
        }

        /// <summary>The client's unpaid final debit invoices of the sender, oldest first.</summary>
        public List<FinalInvoice> GetInvoicesForClient(Guid clientId) => ReadUnpaidInvoices(clientId);

        /// <summary>The next reminder an invoice is due for on the date, or None.</summary>
        public static ReminderType GetDueReminderType(FinalInvoice invoice, DateTime date)
        {
            if (invoice.IsConcept || !invoice.IsDebet || invoice.DoNotRemind || invoice.IsUncollectable || invoice.AmountToPay <= 0.005M)
                return ReminderType.None;
            Configuration settings = Configuration.Instance;
            if (invoice.LastReminderType == ReminderType.None)
            {
                DateTime from = settings.GetSettingAsBoolean("ReminderFirstAfterInvoiceDue", true) ? invoice.Date.AddDays(invoice.PayWithinDays) : invoice.Date;
                return date.Date >= from.Date.AddDays(settings.GetSettingAsInteger("ReminderDaysAfterInvoice", 14)) ? ReminderType.FirstReminder : ReminderType.None;
            }
            if (invoice.LastReminderType == ReminderType.FirstReminder)
                return date.Date >= invoice.LastReminderDate.Date.AddDays(settings.GetSettingAsInteger("ReminderDaysAfterFirstReminder", 14)) ? ReminderType.SecondReminder : ReminderType.None;
            if (invoice.LastReminderType == ReminderType.SecondReminder)
                return date.Date >= invoice.LastReminderDate.Date.AddDays(settings.GetSettingAsInteger("ReminderDaysAfterSecondReminder", 14)) ? ReminderType.FinalReminder : ReminderType.None;
            return ReminderType.None;
        }

        private List<FinalInvoice> ReadUnpaidInvoices(Guid clientId)
        {
            var filter = new InvoiceFilter { IsConcept = false, IsDebet = Norlania.Library.DataTypes.Trivalent.True, IsPaid = Norlania.Library.DataTypes.NoPartialYes.No, ClientId = clientId, SortByDate = true };
            if (_sender != null && _sender.Id != Guid.Empty)
            {
                var structure = Configuration.Instance.GetCompanyStructure();
                if (structure == Configuration.CompanyStructure.Companies) filter.CompanyId = _sender.Id;
                else if (structure == Configuration.CompanyStructure.OfficePerLawyer) filter.EmployeeId = _sender.Id;
            }
            var list = new FinalInvoiceList();
            list.ReadList(filter);
            return list.ToList();
        }

        /// <summary>Fills in the [%...%] fields of a text with the values of the reminder.</summary>
        public static string SubstituteVariables(Reminder reminder, string text)
        {
            var body = ReminderBody.GetBody();
            body.Reminder = reminder;
            return VariableDefinitions.TemplateVariables.SubstituteVariables(text, body);
        }

        /// <summary>Records on each invoice its latest final reminder (date and kind), or none, and tells the invoice screens.</summary>
        internal static void UpdateLastReminder(IEnumerable<Guid> invoiceIds)
        {
            foreach (Guid invoiceId in invoiceIds.Distinct())
            {
                DateTime date = DateTime.MinValue;
                int type = ReminderType.None.DbValue;
                using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
                {
                    cmd.TableName = "Reminders";
                    cmd.AddField("RemindersDate");
                    cmd.AddField("RemindersType");
                    cmd.AddInnerJoin("ReminderInvoices", "ReminderInvoicesReminderGUID", "RemindersGUID", true);
                    cmd.Where.AddWhere("ReminderInvoicesInvoiceGUID", invoiceId);
                    cmd.Where.AddWhere("RemindersIsConcept", false);
                    cmd.Where.AddWhere("RemindersIsDeleted", false);
                    cmd.AddOrderByField("RemindersDate", false);
                    cmd.AddOrderByField("RemindersType", false);
                    cmd.Top = 1;
                    cmd.Execute();
                    if (cmd.Read())
                    {
                        date = cmd.GetDateTime("RemindersDate");
                        type = cmd.GetInteger("RemindersType");
                    }
                }
                using (IDbUpdateCommand cmd = DataCommandFactory.Instance.GetUpdateDataCommand())
                {
                    cmd.TableName = "Invoices";
                    cmd.AddValue("InvoicesLastReminderDate", date == DateTime.MinValue ? (object)null : date);
                    cmd.AddValue("InvoicesLastReminderType", type);
                    cmd.AddValue("InvoicesLastModifiedTime", DateTime.Now);
                    cmd.Where.AddWhere("InvoicesGUID", invoiceId);
                    cmd.Execute();
                }
                DataChangedEventListener.Instance.Raise("Invoices", DataChangedEventArgs.DataAction.Edit, invoiceId);
            }
        }
    }
}
