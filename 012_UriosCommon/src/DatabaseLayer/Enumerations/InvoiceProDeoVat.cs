namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>Whether pro deo amounts (client contribution, legal costs) are charged with VAT (setting InvoiceProDeoCharge).</summary>
    public enum InvoiceProDeoVat
    {
        WithoutVat = 0,
        WithVat = 1,
    }
}
