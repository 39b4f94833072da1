using Norlania.Library.Converters;
using UriosCommon.BusinessLayer;

namespace UriosCommon
{
    /// <summary>Helpers that every part of the program uses.</summary>
    public static class GlobalMethods
    {
        /// <summary>
        /// Minutes in the office's time notation (setting ActivityTimeNotation): 90 minutes gives
        /// "1:30", "1,5" or "1,50".
        /// </summary>
        public static string FormatDuration(int minutes)
        {
            var notation = (Configuration.TimeNotation)Configuration.Instance.GetSettingAsInteger("ActivityTimeNotation", (int)Configuration.TimeNotation.Hours);
            switch (notation)
            {
                case Configuration.TimeNotation.DecimalOne:
                    return NorlaniaToStringConverter.MinutesToOneDecimalClock(minutes);
                case Configuration.TimeNotation.DecimalTwo:
                    return NorlaniaToStringConverter.MinutesToTwoDecimalClock(minutes);
                default:
                    return NorlaniaToStringConverter.MinutesToDigitalClock(minutes);
            }
        }
    }
}
