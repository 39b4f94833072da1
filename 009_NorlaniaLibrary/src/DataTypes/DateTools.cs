/*
 * Formats dates as Dutch texts and computes calendar boundaries: ISO weeks, months and years. The
 * "unknown date" from NorlaniaTypeConverter becomes an empty text in the formatting methods. Weeks
 * are built as Week values and years as Period values from the computed first and last days.
 * Methods without a date argument work from DateTime.Today.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Norlania.Library.Converters;

namespace Norlania.Library.DataTypes
{
    /// <summary>Dutch date texts and calendar arithmetic (ISO 8601 weeks, starting on Monday).</summary>
    public static class DateTools
    {
        private static readonly string[] ShortMonthNames =
            { "jan", "feb", "mrt", "apr", "mei", "jun", "jul", "aug", "sep", "okt", "nov", "dec" };

        private static CultureInfo Dutch => NorlaniaTypeConverter.Dutch;

        /// <summary>"3 januari 2024" ("3 januari" without year); empty for an unknown date.</summary>
        public static string ToLongDutchDate(this DateTime date, bool withYear = true)
        {
            if (NorlaniaTypeConverter.IsDateUnknown(date)) return string.Empty;
            return date.ToString(withYear ? "d MMMM yyyy" : "d MMMM", Dutch);
        }

        /// <summary>"03-01-2024"; empty for an unknown date.</summary>
        public static string ToShortDutchDate(this DateTime date)
        {
            return date.DateToString();
        }

        public static string ToShortDate(this DateTime date, Language language = Language.Dutch)
        {
            if (NorlaniaTypeConverter.IsDateUnknown(date)) return string.Empty;
            // Takes the short date pattern of the chosen language's culture but formats with Dutch
            // culture, so any '/' in that pattern is written with the Dutch date separator.
            return date.ToString(LanguageTools.Instance.GetCulture(language).DateTimeFormat.ShortDatePattern, Dutch);
        }

        public static string ToTime(DateTime date)
        {
            return date.ToString("HH:mm", Dutch);
        }

        /// <summary>False for an unknown date and for dates a database cannot hold.</summary>
        public static bool ValidDate(this DateTime date)
        {
            // The date-unknown value (year 1) fails the year check, and the last day before
            // DateTime.MaxValue's date is the latest accepted.
            return date.Year >= 1753 && date < DateTime.MaxValue.Date;
        }

        public static string ToIso8601String(DateTime date)
        {
            return date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static bool TryParseIso8601String(string text, out DateTime date)
        {
            return DateTime.TryParseExact(text?.Trim(), new[] { "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        public static string GetShortDutchMonthName(this int month)
        {
            // Month must be 1 to 12; any other value is outside the array and throws.
            return ShortMonthNames[month - 1];
        }

        public static string GetShortDutchMonthName(DateTime date)
        {
            return GetShortDutchMonthName(date.Month);
        }

        public static string GetMonthName(int month, Language language = Language.Dutch)
        {
            return LanguageTools.Instance.GetCulture(language).DateTimeFormat.GetMonthName(month);
        }

        public static string GetFullDutchDayName(DayOfWeek day)
        {
            return Dutch.DateTimeFormat.GetDayName(day);
        }

        public static bool IsWeekend(this DayOfWeek day)
        {
            return day == DayOfWeek.Saturday || day == DayOfWeek.Sunday;
        }

        /// <summary>Monday up to Sunday.</summary>
        public static IEnumerable<DayOfWeek> GetAllDaysOfWeek()
        {
            // i % 7 turns 7 into 0, which is Sunday, so the order runs Monday to Sunday rather
            // than DayOfWeek's Sunday-first order.
            for (int i = 1; i <= 7; i++) yield return (DayOfWeek)(i % 7);
        }

        public static Week GetWeek(DateTime date)
        {
            // ((int)DayOfWeek + 6) % 7 gives the days since Monday: Monday gives 0 and Sunday
            // gives 6. The time of day is dropped.
            DateTime monday = date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
            // The ISO week belongs to the year of its Thursday.
            DateTime thursday = monday.AddDays(3);
            // Example: Sunday 3 January 2021 gives Monday 28 December 2020 and Thursday 31
            // December 2020. In leap year 2020 that Thursday is day 366, so (366 - 1) / 7 + 1 =
            // 53, week 53 of 2020.
            return new Week(thursday.Year, (thursday.DayOfYear - 1) / 7 + 1);
        }

        public static Week GetThisWeek()
        {
            return GetWeek(DateTime.Today);
        }

        public static DateTime GetFirstDayOfWeek(int year, int weekNumber)
        {
            return new Week(year, weekNumber).FirstDay;
        }

        public static DateTime GetLastDayOfWeek(int year, int weekNumber)
        {
            return new Week(year, weekNumber).LastDay;
        }

        public static DateTime GetFirstDayOfMonth(DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTime GetLastDayOfMonth(DateTime date)
        {
            // The last day is the first of the next month minus one day, so February 2024 gives 29
            // February.
            return GetFirstDayOfMonth(date).AddMonths(1).AddDays(-1);
        }

        public static DateTime GetFirstDayOfPreviousMonth()
        {
            // AddMonths handles the year change, so in January this gives 1 December of the year
            // before.
            return GetFirstDayOfMonth(DateTime.Today).AddMonths(-1);
        }

        public static DateTime GetLastDayOfPreviousMonth()
        {
            return DateTime.Today.GetLastDayOfPreviousMonth();
        }

        public static DateTime GetLastDayOfPreviousMonth(this DateTime date)
        {
            return GetFirstDayOfMonth(date).AddDays(-1);
        }

        public static DateTime GetFirstDayOfPreviousYear()
        {
            return new DateTime(DateTime.Today.Year - 1, 1, 1);
        }

        public static DateTime GetLastDayOfPreviousYear()
        {
            return new DateTime(DateTime.Today.Year - 1, 12, 31);
        }

        public static Period GetThisYear()
        {
            return new Period(new DateTime(DateTime.Today.Year, 1, 1), new DateTime(DateTime.Today.Year, 12, 31));
        }

        public static Period GetLastYear()
        {
            return new Period(GetFirstDayOfPreviousYear(), GetLastDayOfPreviousYear());
        }

        public static DateTime Max(DateTime first, DateTime second)
        {
            return first > second ? first : second;
        }

        /// <summary>"2 weken en 3 dagen", "1 week", "5 dagen", "0 dagen".</summary>
        public static string WeeksAndDaysString(TimeSpan span)
        {
            // Negative spans count as 0 days, and partial days are truncated. For example, 17 days
            // gives 2 weeks and 3 days, "2 weken en 3 dagen".
            int days = Math.Max(0, (int)span.TotalDays);
            int weeks = days / 7;
            days %= 7;
            string weekText = weeks == 1 ? "1 week" : weeks + " weken";
            string dayText = days == 1 ? "1 dag" : days + " dagen";
            // With no whole weeks only the days are shown, so 0 gives "0 dagen" and never "0
            // weken".
            if (weeks == 0) return dayText;
            return days == 0 ? weekText : weekText + " en " + dayText;
        }

        /// <summary>Minutes as hours and minutes, e.g. "2:05".</summary>
        public static string FormatDuration(this int minutes)
        {
            return NorlaniaToStringConverter.MinutesToDigitalClock(minutes);
        }
    }
}
