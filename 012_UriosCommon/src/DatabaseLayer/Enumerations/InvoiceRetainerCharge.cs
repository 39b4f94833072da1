namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>How a retainer invoice is charged (setting InvoiceRetainerCharge, default 1).</summary>
    public enum InvoiceRetainerCharge
    {
        NoCosts = 0,
        VatAndOfficeCosts = 1,
    }
}
