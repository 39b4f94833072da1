/*
 * Static helpers for text: joining and enumerating, trimming, filtering characters, comparing
 * without regard to case or diacritics, Dutch number parsing and formatting, and a small
 * contains-condition language. Most helpers treat a null input as an empty string instead of
 * throwing. For conditions, ConjunctsBuilder turns lists of expressions into Disjunct groups once,
 * and ContainsConjuncts then tests texts against them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Norlania.Library.Converters;

namespace Norlania.Library.DataTypes
{
    public static class StringTools
    {
        /// <summary>Joins the parts that are not null or white space.</summary>
        public static string JoinSkipEmpty(string separator, params string[] parts)
        {
            // Forwards to the IEnumerable overload, where a null array yields an empty string.
            return JoinSkipEmpty(parts, separator);
        }

        public static string JoinSkipEmpty(IEnumerable<string> parts, string separator)
        {
            return string.Join(separator, (parts ?? Enumerable.Empty<string>()).Where(part => !string.IsNullOrWhiteSpace(part)));
        }

        /// <summary>"A", "A en B", "A, B en C" for conjunction "en".</summary>
        public static string CreateEnumerationText(this IEnumerable<string> items, string conjunction)
        {
            var list = items.Where(item => !string.IsNullOrWhiteSpace(item)).ToList();
            // Blanks are dropped first, so "A", "", "B", "C" with "en" gives "A, B en C"; no items
            // give an empty string and one item comes back alone.
            if (list.Count <= 1) return list.FirstOrDefault() ?? string.Empty;
            return string.Join(", ", list.Take(list.Count - 1)) + " " + conjunction + " " + list[list.Count - 1];
        }

        /// <summary>The text with each pair's first string replaced by its second, in the order given.</summary>
        public static string MultiReplace(this string text, params Tuple<string, string>[] replacements)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // Each replacement works on the output of the previous one, so ("a","b") then
            // ("b","c") turns "a" into "c".
            foreach (var replacement in replacements)
                text = text.Replace(replacement.Item1, replacement.Item2);
            return text;
        }

        public static string CapitalizeFirstLetter(this string text)
        {
            if (string.IsNullOrEmpty(text)) return text ?? string.Empty;
            // Only the first character is upper-cased, with the culture in
            // NorlaniaTypeConverter.Dutch; null and empty both give an empty string.
            return char.ToUpper(text[0], NorlaniaTypeConverter.Dutch) + text.Substring(1);
        }

        /// <summary>First word, e.g. the call name from "Jan Willem".</summary>
        public static string TillFirstSpace(string text)
        {
            if (text == null) return string.Empty;
            // Trimming comes first, so " Jan Willem" still gives "Jan"; a text without spaces is
            // returned whole.
            text = text.Trim();
            int space = text.IndexOf(' ');
            return space < 0 ? text : text.Substring(0, space);
        }

        public static string RemoveStart(this string text, string start)
        {
            if (text == null) return null;
            // Removes one occurrence, matched ordinally and case-sensitively; a null or empty
            // start leaves the text unchanged.
            return !string.IsNullOrEmpty(start) && text.StartsWith(start, StringComparison.Ordinal) ? text.Substring(start.Length) : text;
        }

        public static string RemoveEnd(string text, string end)
        {
            if (text == null) return null;
            return !string.IsNullOrEmpty(end) && text.EndsWith(end, StringComparison.Ordinal) ? text.Substring(0, text.Length - end.Length) : text;
        }

        public static string CutStringOnMaxLength(string text, int maxLength)
        {
            return text == null || text.Length <= maxLength ? text : text.Substring(0, maxLength);
        }

        public static string StripAllNonAlphanumericChars(this string text)
        {
            return new string((text ?? string.Empty).Where(char.IsLetterOrDigit).ToArray());
        }

        public static string StripAllNonAlphChars(string text)
        {
            return new string((text ?? string.Empty).Where(char.IsLetter).ToArray());
        }

        public static string StripWhitespaces(string text)
        {
            return new string((text ?? string.Empty).Where(c => !char.IsWhiteSpace(c)).ToArray());
        }

        public static string StripAllNewLines(string text)
        {
            return (text ?? string.Empty).ReplaceNewLines(" ");
        }

        public static string ReplaceNewLines(this string text, string replacement)
        {
            return Regex.Replace(text ?? string.Empty, @"\r\n|\r|\n", replacement);
        }

        public static int NumberOfLines(string text)
        {
            // Separators plus one: "a\r\nb" gives 2, and a trailing break adds an empty last line,
            // so "a\n" also gives 2; null or empty gives 0.
            return string.IsNullOrEmpty(text) ? 0 : Regex.Matches(text, @"\r\n|\r|\n").Count + 1;
        }

        public static int CountChar(this string text, char c)
        {
            return (text ?? string.Empty).Count(x => x == c);
        }

        /// <summary>First eight hex digits of a Guid, enough to tell apart equal names.</summary>
        public static string ShortId(Guid id)
        {
            return id.ToString("N").Substring(0, 8);
        }

        public static Guid StringToGuid(this string text)
        {
            return Guid.TryParse(text?.Trim(), out Guid id) ? id : Guid.Empty;
        }

        /// <summary>True when the HTML shows no text: tags, entities and white space only.</summary>
        public static bool IsNullOrEmptyHtml(string html)
        {
            if (string.IsNullOrWhiteSpace(html)) return true;
            // Tags become spaces, so only white space and non-breaking-space entities may remain;
            // any other entity, such as &amp;, counts as visible text.
            string text = Regex.Replace(html, "<[^>]*>", " ");
            text = Regex.Replace(text, "&nbsp;|&#160;", " ", RegexOptions.IgnoreCase);
            return string.IsNullOrWhiteSpace(text);
        }

        public static string RemoveDiacritics(string text)
        {
            var builder = new StringBuilder();
            // FormD splits "é" into "e" plus a combining mark; marks are dropped and FormC
            // recomposes the rest.
            foreach (char c in (text ?? string.Empty).Normalize(NormalizationForm.FormD))
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) builder.Append(c);
            return builder.ToString().Normalize(NormalizationForm.FormC);
        }

        public static bool StartsWithIgnoreCaseAndDiacritics(this string text, string start)
        {
            return RemoveDiacritics(text).StartsWith(RemoveDiacritics(start), StringComparison.OrdinalIgnoreCase);
        }

        public static bool ContainsIgnoreCaseAndDiacritics(this string text, string part)
        {
            return RemoveDiacritics(text).IndexOf(RemoveDiacritics(part), StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>True when every word occurs in the text (case and diacritics ignored).</summary>
        public static bool ContainsAllOf(this string text, IEnumerable<string> words)
        {
            return words.All(word => text.ContainsIgnoreCaseAndDiacritics(word));
        }

        /// <summary>Parses Dutch notation ("1.234,5", "-12", "€ 3,50"); the message tells what is wrong.</summary>
        public static bool TryDecimalParseDutchString(string text, out decimal number, out string errorMessage)
        {
            number = 0;
            // All white space and the euro sign go first, so "€ 3,50" is checked as "3,50".
            string cleaned = StripWhitespaces(text).Replace("€", string.Empty);
            if (cleaned.Length == 0)
            {
                errorMessage = "Er is geen getal ingevuld.";
                return false;
            }
            // Either dot-grouped threes ("1.234.567") or plain digits, then an optional comma
            // part; "12.34" and "1.2345" fail since every group needs exactly three digits.
            if (!Regex.IsMatch(cleaned, @"^[-+]?(\d{1,3}(\.\d{3})+|\d+)(,\d+)?$"))
            {
                errorMessage = $"'{text}' is geen geldig getal.";
                return false;
            }
            number = decimal.Parse(cleaned, NumberStyles.Number, NorlaniaTypeConverter.Dutch);
            errorMessage = null;
            return true;
        }

        public static string ToDutchDecimalString(this decimal value, int decimals)
        {
            // With decimals 2 the format is "#,##0.00", so in Dutch notation 1234.5 shows as
            // "1.234,50".
            return value.ToString("#,##0." + new string('0', decimals), NorlaniaTypeConverter.Dutch);
        }

        /// <summary>One alternative of a condition on a text: contains Text, or with NOT, lacks it.</summary>
        public class Disjunct
        {
            private const string NotPrefix = "NOT ";

            public Disjunct(string expression)
            {
                // The prefix must be exactly "NOT " in upper case with one space; "not x" is
                // searched as the literal text "not x".
                Negated = expression.StartsWith(NotPrefix, StringComparison.Ordinal);
                Text = Negated ? expression.Substring(NotPrefix.Length) : expression;
            }

            public bool Negated { get; }
            public string Text { get; }

            public bool IsMatch(string content)
            {
                // Works as an exclusive or: a plain disjunct matches when Text is present, a
                // negated one when it is absent; the search is ordinal and case-sensitive.
                return content.Contains(Text) != Negated;
            }
        }

        /// <summary>Each list is a group of alternatives ("x" or "NOT x"); all groups must match.</summary>
        public static IEnumerable<IEnumerable<Disjunct>> ConjunctsBuilder(params List<string>[] groups)
        {
            // Both levels are made into lists so the Disjuncts are built once and can be
            // enumerated again for many contents.
            return groups.Select(group => group.Select(expression => new Disjunct(expression)).ToList()).ToList();
        }

        public static bool ContainsConjuncts(string content, IEnumerable<IEnumerable<Disjunct>> conjuncts)
        {
            // With groups ["a","b"] and ["NOT c"], "xa" matches and "ac" does not; a group without
            // alternatives never matches, an empty group list matches anything, and null content
            // is tested as empty.
            return conjuncts.All(group => group.Any(disjunct => disjunct.IsMatch(content ?? string.Empty)));
        }
    }
}
