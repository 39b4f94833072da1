namespace Norlania.DataAccess.Database
{
    /// <summary>Which statutory interest applies: art. 6:119 BW for consumers, 6:119a BW (trade interest) between businesses.</summary>
    public enum ConsumerOrTrading : byte
    {
        Consumer = 0,
        Trading = 1
    }

    /// <summary>How interest accrues: simply per actual day, or with the interest added to the principal every full year (art. 6:119 lid 2 BW).</summary>
    public enum InterestMethod : byte
    {
        ActualDays = 0,
        YearlyCompound = 1
    }
}
