namespace UriosCommon.BusinessLayer
{
    public partial class Configuration
    {
        /// <summary>
        /// Unit in which durations are entered (setting ActivityTimeUnit).
        /// </summary>
        public enum TimeUnit
        {
            Minute = 0,
            Ticks5Min = 1,
            Ticks6Min = 2,
            DecimalHours1 = 3,
            DecimalHours2 = 4,
            Mixed = 7,

            // The duration box enters these as hours with one and two decimals (DurationTextBox).
            QuarterHour = DecimalHours1,
            HalfHour = DecimalHours2,

            OneMinute = Minute,
            FiveMinutes = Ticks5Min,
            SixMinutes = Ticks6Min,
            Tenth = Ticks6Min,
        }
    }
}
