namespace UriosCommon.BusinessLayer
{
    public partial class Configuration
    {
        /// <summary>
        /// Stopwatch rounding (setting ActivityRoundTo); each value is its number of minutes.
        /// </summary>
        public enum StopwatchRoundTo
        {
            Minute = 1,
            ThreeMinutes = 3,
            FiveMinutes = 5,
            SixMinutes = 6,
        }
    }
}
