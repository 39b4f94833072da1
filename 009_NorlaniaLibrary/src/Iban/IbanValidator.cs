/*
 * Validates and formats IBANs: input is normalized by stripping white space and upper-casing, then
 * checked for overall length, characters, country length and the mod-97 checksum. The table only
 * restricts the countries it lists; other codes need just a length from 15 to 34.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Norlania.Library.Iban
{
    /// <summary>Checks IBANs (ISO 13616): country length and the mod-97 check digits.</summary>
    public static class IbanValidator
    {
        private static readonly Dictionary<string, int> Lengths = new Dictionary<string, int>
        {
            { "NL", 18 }, { "BE", 16 }, { "DE", 22 }, { "FR", 27 }, { "GB", 22 }, { "LU", 20 }, { "ES", 24 },
            { "IT", 27 }, { "AT", 20 }, { "CH", 21 }, { "DK", 18 }, { "IE", 22 }, { "PT", 25 }, { "PL", 28 },
        };

        /// <summary>Removes spaces and makes it upper case: " nl91 abna 0417 1643 00" gives "NL91ABNA0417164300".</summary>
        public static string Normalize(string iban)
        {
            return new string((iban ?? string.Empty).Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();
        }

        public static bool IsValid(string iban)
        {
            string value = Normalize(iban);
            // char.IsLetterOrDigit also accepts non-ASCII letters and digits; all of those lie
            // above 'z', so the second test rejects them.
            if (value.Length < 15 || value.Length > 34 || !value.All(char.IsLetterOrDigit) || value.Any(c => c > 'z')) return false;
            if (!char.IsLetter(value[0]) || !char.IsLetter(value[1]) || !char.IsDigit(value[2]) || !char.IsDigit(value[3])) return false;
            if (Lengths.TryGetValue(value.Substring(0, 2), out int length) && value.Length != length) return false;
            // The first four characters move to the end, "NL91ABNA0417164300" becoming
            // "ABNA0417164300NL91"; with letters read as 10 to 35, a valid IBAN leaves remainder 1
            // modulo 97.
            return Mod97(value.Substring(4) + value.Substring(0, 4)) == 1;
        }

        /// <summary>Groups of four, as printed on invoices: "NL91 ABNA 0417 1643 00".</summary>
        public static string Format(string iban)
        {
            string value = Normalize(iban);
            var builder = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (i > 0 && i % 4 == 0) builder.Append(' ');
                builder.Append(value[i]);
            }
            return builder.ToString();
        }

        private static int Mod97(string text)
        {
            int remainder = 0;
            foreach (char c in text)
            {
                int digit = char.IsDigit(c) ? c - '0' : c - 'A' + 10;
                // A letter stands for two digits, so the remainder shifts by 100 instead of 10; as
                // it stays below 97, remainder * 100 + 35 fits an int.
                remainder = digit > 9 ? (remainder * 100 + digit) % 97 : (remainder * 10 + digit) % 97;
            }
            return remainder;
        }
    }
}
