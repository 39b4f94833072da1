/*
 * Builds the WHERE conditions shared by tables whose rows hang on an invoice. A subclass passes
 * its table name, which prefixes every column used, so a table "T" is filtered on TGUID and
 * TInvoiceGUID. The conditions on the invoice itself are gathered into one sub-select on Invoices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Norlania.DataAccess.DataCommands.WhereClause;
using Norlania.Library.Converters;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>
    /// Conditions shared by the filters of rows that belong to an invoice (fixed amounts, invoiced
    /// activities and disbursements): their own ids, their invoices, the invoice date and whether
    /// the invoice is final, the last three through a sub-select on Invoices.
    /// </summary>
    public abstract class InvoiceItemFilter : IDataFilter
    {
        private readonly string _table;

        protected InvoiceItemFilter(string table)
        {
            _table = table;
            // Reset is virtual, so a subclass override runs here before the subclass constructor
            // body.
            Reset();
        }

        public IEnumerable<Guid> Ids { get; set; }
        public IEnumerable<Guid> InvoiceIds { get; set; }
        public DateTime InvoicedFromDate { get; set; }
        public DateTime InvoicedToDate { get; set; }
        public bool InvoiceIsFinal { get; set; }

        public virtual void Reset()
        {
            Ids = null;
            InvoiceIds = null;
            InvoicedFromDate = NorlaniaTypeConverter.DateUnknown;
            InvoicedToDate = NorlaniaTypeConverter.DateUnknown;
            InvoiceIsFinal = false;
        }

        public string GetWhereString() => WhereText.Of(this);

        public virtual void SetWhereClauses(IDbWhereClause command)
        {
            WhereConditions where = command.Where;
            // A null list leaves this condition out; otherwise only rows whose id is in the list
            // match.
            if (Ids != null) where.AddWhere(_table + "GUID", Ids.ToList());
            if (InvoiceIds != null) where.AddWhere(_table + "InvoiceGUID", InvoiceIds.ToList());
            var invoiceConditions = new List<Condition>();
            // Only when InvoiceIsFinal is set does the sub-select skip concept and deleted
            // invoices.
            if (InvoiceIsFinal)
            {
                invoiceConditions.Add(new Condition { FieldName = "InvoicesIsConcept", Value = false });
                invoiceConditions.Add(new Condition { FieldName = "InvoicesIsDeleted", Value = false });
            }
            invoiceConditions.AddRange(WhereText.Period("InvoicesDate", InvoicedFromDate, InvoicedToDate));
            // With no invoice condition no sub-select is added, so rows not on any invoice still
            // match.
            if (invoiceConditions.Count > 0)
                where.AddWhereIn(_table + "InvoiceGUID", "Invoices", "InvoicesGUID", invoiceConditions.ToArray());
        }
    }
}
