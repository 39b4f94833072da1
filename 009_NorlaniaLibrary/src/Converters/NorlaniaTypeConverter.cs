using System;
using System.Globalization;

namespace Norlania.Library.Converters
{
    /// <summary>Conversions between Dutch user input, database values and .NET types.</summary>
    public static class NorlaniaTypeConverter
    {
        public static readonly CultureInfo Dutch = CultureInfo.GetCultureInfo("nl-NL");

        /// <summary>Stands for "no date": zero ticks, as stored for an empty date column.</summary>
        public static readonly DateTime DateUnknown = DateTime.MinValue;

        public static bool IsDateUnknown(DateTime date)
        {
            return date.Date == DateUnknown.Date;
        }
    }
}
