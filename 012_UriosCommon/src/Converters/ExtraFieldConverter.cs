/*
 * Turns the text stored for an extra field into display text that suits the field's kind. Checkbox
 * answers become "Ja" or "Nee", and numbers are parsed again and written in Dutch notation with 0,
 * 2 or 1 decimals. Text that cannot be read for its kind, and any kind not handled, comes back
 * trimmed but otherwise unchanged.
 */
using System.Globalization;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities;

namespace UriosCommon.Converters
{
    /// <summary>Shows an extra field's stored text the way its kind is written: "Ja"/"Nee", whole numbers, two or one decimals.</summary>
    public static class ExtraFieldConverter
    {
        public static string ExtraFieldValueFormatter(ExtraField field, string value)
        {
            // Only the field's Type is used, and the integer overload does the work.
            return ExtraFieldValueFormatter(field.Type, value);
        }

        public static string ExtraFieldValueFormatter(int type, string value)
        {
            // Null, empty or whitespace-only input gives an empty string before any parsing.
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;
            string text = value.Trim();
            switch (type)
            {
                case ExtraFieldType.CheckBox:
                    // The text is lowercased first, so "JA", "True" and "j" are all recognised. An
                    // answer that is not recognised is shown as typed.
                    switch (text.ToLowerInvariant())
                    {
                        case "ja": case "j": case "true": case "1": return "Ja";
                        case "nee": case "n": case "false": case "0": return "Nee";
                        default: return text;
                    }
                case ExtraFieldType.Integer:
                    return TryParse(text, out decimal whole) ? whole.ToDutchDecimalString(0) : text;
                case ExtraFieldType.TwoDecimals:
                case ExtraFieldType.HourDecimals:
                    return TryParse(text, out decimal number) ? number.ToDutchDecimalString(2) : text;
                case ExtraFieldType.Percentage:
                    // A trailing percent sign and spaces are dropped first, so "12,5 %" is parsed
                    // as 12.5 and shown with one decimal.
                    return TryParse(text.TrimEnd('%', ' '), out decimal percentage) ? percentage.ToDutchDecimalString(1) : text;
                default:
                    return text;
            }
        }

        /// <summary>Dutch notation first ("1.234,5"); a plain point as decimal sign ("12.5") is read too.</summary>
        private static bool TryParse(string text, out decimal number)
        {
            // The invariant-culture attempt runs only when the Dutch parse fails, and its out
            // value then replaces whatever the first attempt left.
            return StringTools.TryDecimalParseDutchString(text, out number, out _)
                || decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out number);
        }
    }
}
