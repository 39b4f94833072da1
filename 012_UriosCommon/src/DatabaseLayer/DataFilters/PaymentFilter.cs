using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects payments by their own id or their invoice; empty ids and null leave a condition out.</summary>
    public class PaymentFilter : IDataFilter
    {
        public PaymentFilter()
        {
            Reset();
        }

        public IEnumerable<Guid> PaymentIds { get; set; }
        public Guid InvoiceId { get; set; }
        public IEnumerable<Guid> InvoiceIds { get; set; }
        /// <summary>Lists read the payments by date, oldest first.</summary>
        public bool SortByDate { get; set; }

        public void Reset()
        {
            PaymentIds = null;
            InvoiceId = Guid.Empty;
            InvoiceIds = null;
            SortByDate = false;
        }

        public string GetWhereString() => WhereText.Of(this);

        public void SetWhereClauses(IDbWhereClause command)
        {
            if (PaymentIds != null) command.Where.AddWhere("PaymentsGUID", PaymentIds.ToList());
            if (InvoiceId != Guid.Empty) command.Where.AddWhere("PaymentsInvoiceGUID", InvoiceId);
            if (InvoiceIds != null) command.Where.AddWhere("PaymentsInvoiceGUID", InvoiceIds.ToList());
        }
    }
}
