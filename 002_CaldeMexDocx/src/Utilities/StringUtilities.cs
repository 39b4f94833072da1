/*
 * Converts between underscore-separated upper-case identifiers and space-separated words.
 */
using System.Linq;
using CaldeMex.Docx.Data;

namespace CaldeMex.Docx.Utilities
{
    static class StringUtilities
    {
        public static string Decapitalize(string input)
        {
            string resultSpace = " ";
            var parts = input.Split('_');
            return string.Join(
                resultSpace,
                parts.Select(word => word == "ACN" ? word : word[0] + word.Substring(1).ToLower()).ToArray()
            );
        }

        public static string Capitalize(string input)
        {
            return input.Replace(' ', '_').ToUpper();
        }
    }
}
