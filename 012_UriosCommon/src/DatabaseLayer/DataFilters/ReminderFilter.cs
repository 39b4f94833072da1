/*
 * Builds the WHERE conditions for selecting reminder rows from the properties set on it. A
 * property left at its Reset value adds nothing, so a fresh filter selects every reminder. Invoice
 * and employee conditions become sub-selects on ReminderInvoices that skip link rows marked
 * deleted. GetWhereString runs this same SetWhereClauses into a scratch holder, so its text
 * matches the conditions that are applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Norlania.DataAccess.DataCommands.WhereClause;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>
    /// Selects reminders. Only columns of Reminders are named; conditions on their invoices go
    /// through a sub-select. EmployeeId selects reminders of invoices of that employee.
    /// </summary>
    public class ReminderFilter : IDataFilter
    {
        public ReminderFilter()
        {
            // Reset puts every property at its "no condition" value, so a new filter starts
            // unfiltered.
            Reset();
        }

        public IEnumerable<Guid> ReminderIds { get; set; }
        public IEnumerable<Guid> InvoiceIds { get; set; }
        public Guid ClientId { get; set; }
        public Guid EmployeeId { get; set; }
        public bool? IsConcept { get; set; }

        public void Reset()
        {
            ReminderIds = null;
            InvoiceIds = null;
            ClientId = Guid.Empty;
            EmployeeId = Guid.Empty;
            IsConcept = null;
        }

        public string GetWhereString() => WhereText.Of(this);

        public void SetWhereClauses(IDbWhereClause command)
        {
            WhereConditions where = command.Where;
            // A null list adds no condition, but an empty list is still passed on. ToList takes
            // the sequence's items at the moment the clauses are set.
            if (ReminderIds != null) where.AddWhere("RemindersGUID", ReminderIds.ToList());
            if (ClientId != Guid.Empty) where.AddWhere("RemindersClientGUID", ClientId);
            if (IsConcept.HasValue) where.AddWhere("RemindersIsConcept", IsConcept.Value);
            // Keeps a reminder when its id appears as ReminderInvoicesReminderGUID on a
            // non-deleted link row for one of the given invoices.
            if (InvoiceIds != null)
                where.AddWhereIn("RemindersGUID", "ReminderInvoices", "ReminderInvoicesReminderGUID",
                    new Condition { FieldName = "ReminderInvoicesInvoiceGUID", Value = InvoiceIds.ToList() },
                    new Condition { FieldName = "ReminderInvoicesIsDeleted", Value = false });
            // The join to Invoices makes this the invoice's employee: a reminder matches if any of
            // its non-deleted invoice links points at an invoice of EmployeeId.
            if (EmployeeId != Guid.Empty)
                where.AddWhereIn("RemindersGUID", "ReminderInvoices INNER JOIN Invoices ON ReminderInvoicesInvoiceGUID=InvoicesGUID", "ReminderInvoicesReminderGUID",
                    new Condition { FieldName = "InvoicesEmployeeGUID", Value = EmployeeId },
                    new Condition { FieldName = "ReminderInvoicesIsDeleted", Value = false });
        }
    }
}
