/*
 * Reads the final invoices that match a filter. It reads each invoice's InvoicedActivities
 * property once before returning the same list, so the caller receives invoices on which that
 * property has already been accessed.
 */
using System.Collections.Generic;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;

namespace UriosCommon.DatabaseLayer.DataQueryReaders
{
    /// <summary>The final invoices of a filter with their billed activities read.</summary>
    public static class InvoiceWithActivitiesReader
    {
        public static ICollection<FinalInvoice> ReadQuery(InvoiceFilter filter)
        {
            var invoices = new FinalInvoiceList();
            invoices.ReadList(filter);
            foreach (var invoice in invoices)
            {
                var activities = invoice.InvoicedActivities;
            }
            return invoices;
        }
    }
}
