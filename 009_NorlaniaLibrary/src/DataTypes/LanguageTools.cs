/*
 * Maps each Language value to its culture name and Dutch name, through one shared Instance.
 * DateTools uses it to get culture-specific date patterns and month names.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Norlania.Library.DataTypes
{
    public class LanguageTools
    {
        public static LanguageTools Instance { get; } = new LanguageTools();

        private readonly Dictionary<Language, LanguageAttribute> _attributes = new Dictionary<Language, LanguageAttribute>
        {
            { Language.DutchNetherlands, new LanguageAttribute("nl-NL", "Nederlands") },
            { Language.EnglishUnitedKingdom, new LanguageAttribute("en-GB", "Engels") },
            { Language.GermanGermany, new LanguageAttribute("de-DE", "Duits") },
            { Language.FrenchFrance, new LanguageAttribute("fr-FR", "Frans") },
        };

        /// <summary>Null for a value without a language of its own (DontCare).</summary>
        public LanguageAttribute GetLanguageAttribute(Language language)
        {
            // DontCare, and any value missing from the table, gives null.
            return _attributes.TryGetValue(language, out var attribute) ? attribute : null;
        }

        /// <summary>Culture name such as "nl-NL"; DontCare gives the Dutch one.</summary>
        public string GetRFC4646(Language language)
        {
            // Anything without its own entry falls back to the Dutch entry, so this never returns
            // null.
            return (GetLanguageAttribute(language) ?? _attributes[Language.DutchNetherlands]).RFC4646;
        }

        public CultureInfo GetCulture(Language language)
        {
            // CultureInfo.GetCultureInfo returns a cached, read-only culture, so repeated calls do
            // not build new objects.
            return CultureInfo.GetCultureInfo(GetRFC4646(language));
        }
    }
}
