namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// Start routes of the new-invoice wizard for a relation; the value is the route flag of the
    /// wizard's "1 relatie" choice, which bills what is not billed yet.
    /// </summary>
    public static class InvoiceBills
    {
        public const uint NotAlreadyBilled = 0x10000000u;
    }
}
