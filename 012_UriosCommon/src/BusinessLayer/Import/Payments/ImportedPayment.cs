using System;

namespace UriosCommon.BusinessLayer.Import.Payments
{
    /// <summary>A payment as read from a file: the invoice number it pays, its date and amount.</summary>
    public class ImportedPayment
    {
        public string InvoiceNumber { get; set; }
        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
        public string Description { get; set; }
    }
}
