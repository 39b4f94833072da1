namespace UriosCommon.DatabaseLayer.ValueTypes
{
    /// <summary>
    /// Whether statutory interest is charged at the consumer rate or the commercial rate.
    /// </summary>
    public enum ConsumerOrTrading
    {
        Consumer = 0,
        Trading = 1,
    }
}
