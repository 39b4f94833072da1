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

        /// <summary>The Guid a value holds (a Guid or its text, e.g. a control's Tag); Guid.Empty for anything else.</summary>
        public static Guid ObjectToGuid(this object value)
        {
            if (value is Guid id) return id;
            return value is string text && Guid.TryParse(text, out id) ? id : Guid.Empty;
        }
    }
}
