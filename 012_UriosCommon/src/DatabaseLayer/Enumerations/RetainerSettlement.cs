namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// How open retainers are settled on an invoice: not at all, up to the invoice total, or in
    /// full.
    /// </summary>
    public enum RetainerSettlement
    {
        None = 0,
        SettleToZero = 1,
        SettleCompletely = 2,

        NoSettlement = None,
        DontApply = None,
        Automatic = SettleToZero,
        Apply = SettleToZero,
        Settle = SettleToZero,
    }
}
