using System;
using System.Globalization;

namespace Norlania.Library.Converters
{
    /// <summary>Turns values into the Dutch texts shown in grids, reports and letters.</summary>
    public static class NorlaniaToStringConverter
    {
        private static CultureInfo Dutch => NorlaniaTypeConverter.Dutch;

        /// <summary>Amount with thousands dots and two decimals, e.g. "1.234,56".</summary>
        public static string MoneyToPrintableString(this decimal amount)
        {
            return amount.ToString("#,##0.00", Dutch);
        }

        /// <summary>A fraction as percentage with two decimals: 0.215 gives "21,50%".</summary>
        public static string PercentageToPrintableString(this decimal fraction)
        {
            return (fraction * 100).ToString("#,##0.00", Dutch) + "%";
        }

        public static string PercentageToPrintableString(this float fraction)
        {
            return PercentageToPrintableString((decimal)fraction);
        }

        /// <summary>A fraction as whole percentage: 0.215 gives "22%".</summary>
        public static string PercentageWithoutDecimalsToPrintableString(this decimal fraction)
        {
            return Math.Round(fraction * 100, MidpointRounding.AwayFromZero).ToString("#,##0", Dutch) + "%";
        }

        /// <summary>"dd-MM-yyyy", or an empty text for an unknown date.</summary>
        public static string DateToString(this DateTime date)
        {
            return NorlaniaTypeConverter.IsDateUnknown(date) ? string.Empty : date.ToString("dd-MM-yyyy", Dutch);
        }

        public static string TimeToString(TimeSpan time)
        {
            return $"{(int)time.TotalHours:00}:{time.Minutes:00}";
        }

        /// <summary>Minutes as hours and minutes, e.g. 125 gives "2:05" and -5 gives "-0:05".</summary>
        public static string MinutesToDigitalClock(int minutes)
        {
            string sign = minutes < 0 ? "-" : string.Empty;
            minutes = Math.Abs(minutes);
            return $"{sign}{minutes / 60}:{minutes % 60:00}";
        }

        public static string MinutesToOneDecimalClock(int minutes)
        {
            return DecimalToOneDecimalString(minutes / 60m);
        }

        public static string MinutesToTwoDecimalClock(int minutes)
        {
            return (minutes / 60m).ToString("#,##0.00", Dutch);
        }

        public static string DecimalToOneDecimalString(decimal value)
        {
            return value.ToString("#,##0.0", Dutch);
        }

        /// <summary>Rate factor with as few decimals as needed: 1 gives "1", 1.25 gives "1,25".</summary>
        public static string FormatFactor(decimal factor)
        {
            return factor.ToString("0.##", Dutch);
        }

        /// <summary>Rate factor with two decimals, e.g. "1,50".</summary>
        public static string FactorToString(decimal factor)
        {
            return factor.ToString("0.00", Dutch);
        }
    }
}
