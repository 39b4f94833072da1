using System;
using System.Collections.Generic;
using UriosCommon.DatabaseLayer.DataFilters;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Reminders that are not deleted, by date.</summary>
    public class ReminderList : EntityList<Reminder>
    {
        public ReminderList() : base("Reminders", true, "RemindersDate") { }

        /// <summary>The final reminders sent for an invoice, oldest first.</summary>
        public static IEnumerator<Reminder> GetRemindersForInvoice(Guid invoiceId)
        {
            var list = new ReminderList();
            list.ReadList(new ReminderFilter { InvoiceIds = new[] { invoiceId }, IsConcept = false });
            return list.GetEnumerator();
        }
    }
}
