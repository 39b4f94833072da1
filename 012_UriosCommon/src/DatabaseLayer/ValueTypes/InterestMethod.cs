namespace UriosCommon.DatabaseLayer.ValueTypes
{
    /// <summary>
    /// How statutory interest is counted (setting ReminderLegalInterestMethod, a byte).
    /// </summary>
    public enum InterestMethod : byte
    {
        ActualDays = 0,
    }
}
