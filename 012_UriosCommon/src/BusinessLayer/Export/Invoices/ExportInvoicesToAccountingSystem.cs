using System;
using System.Collections.Generic;

namespace UriosCommon.BusinessLayer.Export.Invoices
{
    /// <summary>
    /// Writes final invoices to a file in the import format of one accounting package. Concept and
    /// deleted invoices among the ids are left out; a credit invoice has negative amounts.
    /// </summary>
    public abstract class ExportInvoicesToAccountingSystem
    {
        public int NumberOfExportedInvoices { get; private set; }

        public void Export(IEnumerable<Guid> invoiceIds, string fileName)
        {
            List<ExportedInvoice> invoices = ExportedInvoice.Read(invoiceIds);
            Write(invoices, fileName);
            NumberOfExportedInvoices = invoices.Count;
        }

        protected abstract void Write(IList<ExportedInvoice> invoices, string fileName);
    }
}
