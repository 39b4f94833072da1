using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UriosCommon.BusinessLayer.Export.Invoices;

namespace UriosCommon.BusinessLayer.Export.Debtors
{
    /// <summary>Writes the debtors of final invoices, each once, to a file in the import format of one accounting package.</summary>
    public abstract class ExportDebtorsToAccountingSystem
    {
        public int NumberOfExportedDebtors { get; private set; }

        public void Export(IEnumerable<Guid> invoiceIds, string fileName)
        {
            List<ExportedDebtor> debtors = ExportedInvoice.Read(invoiceIds)
                .Select(invoice => invoice.Debtor)
                .GroupBy(debtor => debtor.Id)
                .Select(group => group.First())
                .OrderBy(debtor => debtor.Number, StringComparer.OrdinalIgnoreCase)
                .ToList();
            Write(debtors, fileName);
            NumberOfExportedDebtors = debtors.Count;
        }

        /// <summary>The debtors' file beside the invoices' file: "export.xml" gives "export_debiteuren.xml".</summary>
        public static string FileNameBeside(string invoicesFileName)
        {
            return Path.Combine(Path.GetDirectoryName(invoicesFileName) ?? string.Empty,
                Path.GetFileNameWithoutExtension(invoicesFileName) + "_debiteuren" + Path.GetExtension(invoicesFileName));
        }

        protected abstract void Write(IList<ExportedDebtor> debtors, string fileName);
    }
}
