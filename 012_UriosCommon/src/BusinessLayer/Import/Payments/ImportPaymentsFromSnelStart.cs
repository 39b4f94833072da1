namespace UriosCommon.BusinessLayer.Import.Payments
{
    /// <summary>SnelStart's debtors' book exported as CSV: Datum, Factuurnummer, Omschrijving, Debet and Credit columns.</summary>
    public class ImportPaymentsFromSnelStart : DelimitedPaymentImporter
    {
        protected override string Source => "SnelStart";
        protected override string[] DateColumns => new[] { "datum", "boekdatum" };
        protected override string[] InvoiceColumns => new[] { "factuurnummer", "factuur", "factuurnr", "boekstuk" };
    }
}
