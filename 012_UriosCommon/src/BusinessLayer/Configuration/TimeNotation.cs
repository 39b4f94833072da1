/*
 * Holds the three duration notations the setting can take, 0 to 2, plus alias names that reuse
 * those same three values.
 */
namespace UriosCommon.BusinessLayer
{
    public partial class Configuration
    {
        /// <summary>
        /// How durations are shown (setting ActivityTimeNotation).
        /// </summary>
        public enum TimeNotation
        {
            Hours = 0,
            DecimalOne = 1,
            DecimalTwo = 2,

            HoursMinutes = Hours,
            DecimalHours1 = DecimalOne,
            DecimalHours2 = DecimalTwo,
        }
    }
}
