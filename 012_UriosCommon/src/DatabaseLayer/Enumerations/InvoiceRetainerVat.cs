namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>Whether a retainer carries its own VAT and office costs (setting InvoiceRetainerCharge).</summary>
    public enum InvoiceRetainerVat
    {
        WithoutVat = 0,
        OwnVatBtw = 1,
    }
}
