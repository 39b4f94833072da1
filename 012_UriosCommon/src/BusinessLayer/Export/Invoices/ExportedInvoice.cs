/*
 * Loads final invoices for export with two queries each: one for the invoice with its client, and
 * one for the line amounts summed per VAT percentage. The totals are computed from Lines on every
 * access, so they always match the lines the exporters write. Read skips ids that are unknown,
 * concept or deleted, so callers can get fewer invoices than ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer.Export.Debtors;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer.Export.Invoices
{
    /// <summary>A final invoice as it goes to the books: number, dates, debtor and its amounts per VAT percentage.</summary>
    public class ExportedInvoice
    {
        public Guid Id { get; set; }
        public string Number { get; set; }
        public DateTime Date { get; set; }
        public DateTime DueDate { get; set; }
        public bool IsCredit { get; set; }
        public string Description { get; set; }
        public ExportedDebtor Debtor { get; set; }
        /// <summary>
        /// Filled only by ReadInvoice, with one entry per VAT percentage whose sum is not zero.
        /// </summary>
        public List<ExportedVatLine> Lines { get; } = new List<ExportedVatLine>();

        public decimal AmountExclVat => Lines.Sum(line => line.Amount);
        public decimal VatAmount => Lines.Sum(line => line.VatAmount);
        /// <summary>
        /// Lines of 100 at 0.21 and 50 at 0.09 give 150 excluding VAT, VAT 21 + 4.50 = 25.50 and a
        /// total of 175.50.
        /// </summary>
        public decimal Total => AmountExclVat + VatAmount;

        /// <summary>The final, not deleted invoices among these ids, in the order given; lines that remind of earlier invoices are no turnover and stay out.</summary>
        public static List<ExportedInvoice> Read(IEnumerable<Guid> invoiceIds)
        {
            var invoices = new List<ExportedInvoice>();
            // A repeated id yields only one invoice.
            foreach (Guid id in invoiceIds.Distinct())
            {
                ExportedInvoice invoice = ReadInvoice(id);
                if (invoice != null)
                    invoices.Add(invoice);
            }
            return invoices;
        }

        private static ExportedInvoice ReadInvoice(Guid id)
        {
            ExportedInvoice invoice;
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Invoices";
                cmd.AddField("Invoices.*");
                // Clients are joined so that ExportedDebtor.Read can take the debtor from the same
                // row.
                cmd.AddField("Clients.*");
                cmd.AddInnerJoin("Clients", "InvoicesClientGUID", "ClientsGUID");
                cmd.Where.AddWhere("InvoicesGUID", id);
                // A concept or deleted invoice gives no row, so ReadInvoice returns null and Read
                // leaves it out.
                cmd.Where.AddWhere("InvoicesIsConcept", false);
                cmd.Where.AddWhere("InvoicesIsDeleted", false);
                cmd.Execute();
                if (!cmd.Read())
                    return null;
                DateTime date = cmd.GetDateTime("InvoicesDate");
                string concerning = cmd.GetString("InvoicesConcerning").Trim();
                // The time of day is dropped, DueDate adds the pay-within days, and IsCredit is
                // the negation of the debet flag.
                invoice = new ExportedInvoice
                {
                    Id = id,
                    Number = cmd.GetString("InvoicesNumber"),
                    Date = date.Date,
                    DueDate = date.Date.AddDays(cmd.GetInteger("InvoicesPayWithinDays")),
                    IsCredit = !cmd.GetBoolean("InvoicesIsDebet"),
                    Debtor = ExportedDebtor.Read(cmd)
                };
                // An empty concerning text falls back to the kind plus the number, for example
                // "Declaratie F12" or "Creditnota F12".
                invoice.Description = concerning.Length > 0 ? concerning : (invoice.IsCredit ? "Creditnota " : "Declaratie ") + invoice.Number;
            }

            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "InvoiceLines";
                cmd.AddField("InvoiceLinesVatPercentage");
                cmd.AddSum("InvoiceLinesAmount");
                cmd.Where.AddWhere("InvoiceLinesInvoiceGUID", id);
                cmd.Where.AddWhere("InvoiceLinesIsDeleted", false);
                // Reminder lines repeat amounts of earlier invoices, so they are left out of the
                // sums.
                cmd.Where.AddWhere("InvoiceLinesType", (int)LineType.RemindInvoice, DbFieldComparer.Different);
                cmd.AddGroupByField("InvoiceLinesVatPercentage");
                cmd.AddOrderByField("InvoiceLinesVatPercentage", false);
                cmd.Execute();
                while (cmd.Read())
                {
                    // The sum is made positive and then gets the invoice's sign, so credit
                    // invoices always get negative amounts and debit invoices positive ones,
                    // whatever sign the lines were stored with.
                    decimal amount = Math.Abs(cmd.GetDecimal("SumOfInvoiceLinesAmount"));
                    // A rate whose lines cancel out, for example 100 and -100 at 21%, adds no
                    // line.
                    if (amount != 0m)
                        invoice.Lines.Add(new ExportedVatLine
                        {
                            VatPercentage = cmd.GetDecimal("InvoiceLinesVatPercentage"),
                            Amount = invoice.IsCredit ? -amount : amount
                        });
                }
            }
            return invoice;
        }
    }
}
