using System;
using System.Collections.Generic;
using System.Globalization;

namespace Internationalization
{
    /// <summary>
    /// Translation of user interface texts. The texts in the code are Dutch and serve as keys;
    /// a translation table for another language can be loaded with AddTranslations.
    /// </summary>
    public static class I
    {
        private static readonly Dictionary<string, string> Translations = new Dictionary<string, string>();

        public static CultureInfo Culture { get; set; } = CultureInfo.GetCultureInfo("nl-NL");

        /// <summary>Adds or replaces translations; the key is the Dutch text as written in the code.</summary>
        public static void AddTranslations(IDictionary<string, string> translations)
        {
            lock (Translations)
                foreach (var pair in translations) Translations[pair.Key] = pair.Value;
        }

        /// <summary>Translates the text and fills in {0}, {1}, ... as string.Format does.</summary>
        public static string T(string text, params object[] args)
        {
            string translated = Lookup(text);
            return args == null || args.Length == 0 ? translated : string.Format(Culture, translated, args);
        }

        /// <summary>The singular text for a count of 1, the plural one otherwise, translated.</summary>
        public static string P(string singular, string plural, long count, params object[] args)
        {
            return T(count == 1 ? singular : plural, args);
        }

        private static string Lookup(string text)
        {
            if (text == null) return string.Empty;
            lock (Translations) return Translations.TryGetValue(text, out var translated) ? translated : text;
        }
    }
}
