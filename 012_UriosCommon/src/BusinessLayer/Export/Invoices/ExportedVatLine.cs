using System;

namespace UriosCommon.BusinessLayer.Export.Invoices
{
    /// <summary>The amount of an invoice, VAT excluded, at one VAT percentage (0.21 for 21%); negative on a credit invoice.</summary>
    public class ExportedVatLine
    {
        public decimal VatPercentage { get; set; }
        public decimal Amount { get; set; }

        public decimal VatAmount => Math.Round(Amount * VatPercentage, 2, MidpointRounding.AwayFromZero);

        /// <summary>The percentage as written on invoices, e.g. 21.</summary>
        public decimal VatPercent => Math.Round(VatPercentage * 100m, 2);
    }
}
