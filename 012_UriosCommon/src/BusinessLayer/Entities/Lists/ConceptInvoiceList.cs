/*
 * Builds the concept-invoice list from two reads of the Invoices table. The debit rows and the
 * credit rows are each loaded as their own subtype and narrowed by the same filter, then merged
 * into one list sorted by date.
 */
using System.Linq;
using Norlania.DataAccess.AbstractClasses;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Concept invoices that are not deleted, as debit or credit concepts, by date.</summary>
    public class ConceptInvoiceList : EntityList<ConceptInvoice>
    {
        public ConceptInvoiceList() : base("Invoices", true) { }

        public override void ReadList(IDataFilter filter)
        {
            Clear();
            // OrderBy is stable, so on equal dates the debit invoices stay ahead of the credit
            // ones.
            AddRange(EntityRows.Read<DebetConceptInvoice>("Invoices", cmd => { FinalInvoiceList.Narrow(cmd, filter, true); cmd.Where.AddWhere("InvoicesIsDebet", true); })
                .Cast<ConceptInvoice>()
                .Concat(EntityRows.Read<CreditConceptInvoice>("Invoices", cmd => { FinalInvoiceList.Narrow(cmd, filter, true); cmd.Where.AddWhere("InvoicesIsDebet", false); }))
                .OrderBy(invoice => invoice.Date));
        }
    }
}
