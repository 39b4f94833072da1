/*
 * Sorts grid cell texts by the value they hold rather than by their letters. ParsedStringComparer
 * does the shared ordering: it trims each text, asks a subclass to parse it, and compares the
 * parsed values. The three subclasses each supply only the parsing, for Dutch numbers and clock
 * times, Dutch dates, and version numbers. Each has one shared Instance, which works through
 * either the generic or the non-generic IComparer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Norlania.Library.Converters;

namespace Norlania.Library.Comparers
{
    /// <summary>Base for comparers of grid cell texts; texts that do not parse sort before those that do.</summary>
    public abstract class ParsedStringComparer<T> : IComparer<string>, IComparer where T : IComparable<T>
    {
        protected abstract bool TryParse(string text, out T value);

        public int Compare(string x, string y)
        {
            // A null cell becomes an empty text, so a subclass never receives null; it does
            // receive the trimmed text.
            bool xOk = TryParse(x?.Trim() ?? string.Empty, out T xValue);
            bool yOk = TryParse(y?.Trim() ?? string.Empty, out T yValue);
            if (xOk && yOk) return xValue.CompareTo(yValue);
            // Exactly one side parsed: the parsed side counts as larger, so unparsable texts come
            // first in ascending order.
            if (xOk != yOk) return xOk ? 1 : -1;
            // When neither side parses, the original untrimmed texts are compared alphabetically,
            // ignoring case.
            return string.Compare(x, y, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Non-string cell values are compared through their ToString text, with null staying null.
        /// </summary>
        public int Compare(object x, object y) => Compare(x?.ToString(), y?.ToString());
    }

    /// <summary>Compares Dutch numbers, amounts and percentages: "1.234,50", "€ 12,00", "21%", "1:30".</summary>
    public class NumericStringComparer : ParsedStringComparer<decimal>
    {
        public static NumericStringComparer Instance { get; } = new NumericStringComparer();

        protected override bool TryParse(string text, out decimal value)
        {
            text = text.Replace("€", string.Empty).Replace("%", string.Empty).Trim();
            int colon = text.IndexOf(':');
            // A colon after the first character is read as hours:minutes and turned into minutes,
            // so "1:30" gives 90.
            if (colon > 0 && int.TryParse(text.Substring(0, colon), out int hours) && int.TryParse(text.Substring(colon + 1), out int minutes))
            {
                // The minutes take the sign of the hours, so "-1:30" gives -60 - 30 = -90. A hours
                // part of zero has no sign of its own, which is why the leading "-" is checked
                // too: "-0:30" gives -30.
                value = hours * 60 + (hours < 0 || text.StartsWith("-") ? -minutes : minutes);
                return true;
            }
            return decimal.TryParse(text, NumberStyles.Number, NorlaniaTypeConverter.Dutch, out value);
        }
    }

    /// <summary>Compares dates written as "dd-MM-yyyy" (optionally with a time).</summary>
    public class DateStringComparer : ParsedStringComparer<DateTime>
    {
        public static DateStringComparer Instance { get; } = new DateStringComparer();

        protected override bool TryParse(string text, out DateTime value)
        {
            // Accepts "3-1-2024" as well as "03-01-2024", with or without a time. No extra
            // whitespace is allowed, but the text arrives already trimmed.
            return DateTime.TryParseExact(text, new[] { "dd-MM-yyyy", "d-M-yyyy", "dd-MM-yyyy HH:mm", "dd-MM-yyyy HH:mm:ss" },
                NorlaniaTypeConverter.Dutch, DateTimeStyles.None, out value);
        }
    }

    /// <summary>Compares version numbers such as "2.10.1" part by part.</summary>
    public class VersionStringComparer : ParsedStringComparer<Version>
    {
        public static VersionStringComparer Instance { get; } = new VersionStringComparer();

        protected override bool TryParse(string text, out Version value)
        {
            // Version.TryParse needs at least two parts, so a lone "2" is read as "2.0".
            if (!text.Contains(".")) text += ".0";
            return Version.TryParse(text, out value);
        }
    }
}
