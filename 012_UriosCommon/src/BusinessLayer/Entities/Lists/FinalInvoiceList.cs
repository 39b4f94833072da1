/*
 * Reads final invoices (not deleted, not concept) through Narrow, which sets the where clauses and
 * the sort order. ReadList empties the list and then calls AddToList, which keeps only invoices
 * whose id is not yet held, so reads with several filters merge into one list without duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.BusinessLogic;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using UriosCommon.DatabaseLayer.DataFilters;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Final invoices that are not deleted, by date and number (by number first when the filter asks).</summary>
    public class FinalInvoiceList : EntityList<FinalInvoice>, ICoupleDataList
    {
        public FinalInvoiceList() : base("Invoices", true) { }

        public override void ReadList(IDataFilter filter)
        {
            Clear();
            AddToList(filter);
        }

        /// <summary>Adds the invoices of the filter that are not in the list yet.</summary>
        public void AddToList(IDataFilter filter)
        {
            // HashSet.Add returns false for an id already present, so the Where drops invoices
            // already in the list or read twice.
            var present = new HashSet<Guid>(this.Select(invoice => invoice.Id));
            AddRange(EntityRows.Read<FinalInvoice>("Invoices", cmd => Narrow(cmd, filter, false)).Where(invoice => present.Add(invoice.Id)));
        }

        internal static void Narrow(IDbSelectCommand cmd, IDataFilter filter, bool concept)
        {
            cmd.Where.AddWhere("InvoicesIsDeleted", false);
            cmd.Where.AddWhere("InvoicesIsConcept", concept);
            filter?.SetWhereClauses(cmd);
            // With SortByNumber the order is number, date, number; the repeated number key then
            // changes nothing.
            if (filter is InvoiceFilter invoiceFilter && invoiceFilter.SortByNumber)
                cmd.AddOrderByField("InvoicesNumber");
            cmd.AddOrderByField("InvoicesDate");
            cmd.AddOrderByField("InvoicesNumber");
        }

        public Dictionary<Guid, string> GetCoupleDataDictionary() => CoupleData(invoice => invoice.ToString());
    }
}
