/*
 * Fills the [%key%] fields in letter texts by asking a template body for each key's value. It
 * repeats the pass up to five times, so values that contain fields of their own are filled too. It
 * also looks up fixed invoice and reminder phrases in a two-language table and can capitalise the
 * first letter of the phrase it returns.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Norlania.Library.DataTypes;
using Norlania.Library.Printing;

namespace UriosCommon.BusinessLayer.VariableDefinitions
{
    /// <summary>
    /// The [%key%] fields of letter texts, filled in from a template body, and the standard texts
    /// of invoices and reminders ([%t.key%], with "+" for a capital: [%t.+salary%] is "Honorarium").
    /// </summary>
    public static class TemplateVariables
    {
        /// <summary>
        /// The lazy +? makes "[%a%] and [%b%]" give two matches, a and b, instead of one match
        /// spanning both. The group holds the key between the markers.
        /// </summary>
        private static readonly Regex Field = new Regex(@"\[%(.+?)%\]");

        /// <summary>
        /// Keys are lowercase because Translate lowercases the requested key before the lookup. The
        /// dictionary uses the default case-sensitive comparer, so a key added with capitals would
        /// never be found.
        /// </summary>
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>
        {
            // key: Dutch, English
            { "salary", new[] { "honorarium", "fee" } },
            { "officecosts", new[] { "kantoorkosten", "office expenses" } },
            { "travelingcosts", new[] { "reiskosten", "travel expenses" } },
            { "taxeddisbursements", new[] { "verschotten belast", "taxed disbursements" } },
            { "untaxeddisbursements", new[] { "verschotten onbelast", "untaxed disbursements" } },
            { "retainer", new[] { "voorschot", "retainer" } },
            { "deductretainer", new[] { "af: voorschot", "less: retainer" } },
            { "remindinvoice", new[] { "openstaande declaratie", "outstanding invoice" } },
            { "reduction", new[] { "korting", "discount" } },
            { "mutation", new[] { "mutatie", "adjustment" } },
            { "amount", new[] { "bedrag", "amount" } },
            { "salarytrialsolicitor", new[] { "salaris procureur", "fee trial solicitor" } },
            { "successioninvoice", new[] { "succesfee", "success fee" } },
            { "owncontribution", new[] { "eigen bijdrage", "own contribution" } },
            { "deductclientowncontribution", new[] { "af: eigen bijdrage", "less: own contribution" } },
            { "contributioncouncil", new[] { "vergoeding Raad voor Rechtsbijstand", "contribution Legal Aid Board" } },
            { "basisbedrag", new[] { "basisbedrag", "basic amount" } },
            { "traveltimeallowance", new[] { "reistijdvergoeding", "travel time allowance" } },
            { "fixedexpenseallowance", new[] { "vaste onkostenvergoeding", "fixed expense allowance" } },
            { "travelallowance", new[] { "reiskostenvergoeding", "travel allowance" } },
            { "deductlegalcost", new[] { "af: proceskostenveroordeling", "less: costs awarded" } },
            { "legalcost", new[] { "proceskostenveroordeling", "costs awarded" } },
            { "variouscases", new[] { "diverse zaken", "various matters" } },
            { "interestpaidoninvoice", new[] { "betaling op declaratie", "payment on invoice" } },
            { "administrationcosts", new[] { "administratiekosten", "administration costs" } },
            { "collectioncosts", new[] { "incassokosten", "collection costs" } },
            { "interest", new[] { "wettelijke rente", "statutory interest" } },
        };

        /// <summary>Fills in the fields; unknown fields become empty, fields may give fields (five levels).</summary>
        public static string SubstituteVariables(this string text, ITemplateBody body)
        {
            // A null text is treated as empty, so the result is never null.
            text = text ?? string.Empty;
            // Each pass replaces every field it finds at once, and fields that a replacement
            // brings in are handled by the next pass. Fields still present after five passes stay
            // in the text as they are, so a value that yields its own field cannot loop forever.
            for (int depth = 0; depth < 5 && Field.IsMatch(text); depth++)
                text = Field.Replace(text, match => body?.GetValue(match.Groups[1].Value.Trim()) ?? string.Empty);
            return text;
        }

        /// <summary>The standard text of a "t." key ("t.+salary"), in English for English letters, else in Dutch; null for an unknown key.</summary>
        public static string Translate(string key, Language language)
        {
            // Example: "+salary" sets capital and leaves "salary", which finds {"honorarium",
            // "fee"}; in Dutch this gives "Honorarium".
            bool capital = key.StartsWith("+");
            if (capital) key = key.Substring(1);
            if (!Texts.TryGetValue(key.ToLowerInvariant(), out string[] texts)) return null;
            // Only EnglishUnitedKingdom picks the English text; every other language falls back to
            // Dutch.
            string text = texts[language == Language.EnglishUnitedKingdom ? 1 : 0];
            // ToUpper uses the invariant culture, so the result does not depend on the machine's
            // culture. The length check avoids indexing into an empty text.
            return capital && text.Length > 0 ? char.ToUpper(text[0], CultureInfo.InvariantCulture) + text.Substring(1) : text;
        }
    }
}
