namespace UriosCommon.CommandLineArguments
{
    /// <summary>The size the activity-entry form (stopwatch) opens in when another program starts it.</summary>
    public enum StopwatchFormSizeMode
    {
        Normal,
        Large,
    }
}
