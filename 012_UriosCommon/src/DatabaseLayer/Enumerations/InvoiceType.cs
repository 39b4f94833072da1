namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// Start routes of the new-invoice wizard for a case; the value is the route flag of the
    /// wizard's "1 dossier" choice.
    /// </summary>
    public static class InvoiceType
    {
        public const uint Normal = 0x60000000u;
    }
}
