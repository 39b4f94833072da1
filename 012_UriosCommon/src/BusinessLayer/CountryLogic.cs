/*
 * Keeps a fixed table of countries keyed by two-letter code, each with the order its address lines
 * are written in, and turns an address into text for one of them. GetCountry resolves free input
 * against that table. Blank input gives the default country, and anything unknown gives a new
 * street-first country. Country.FormatAddress picks the lines by style and adds the upper-cased
 * country name unless the country is the very instance the table holds for NL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities;

namespace UriosCommon.BusinessLayer
{
    /// <summary>
    /// The countries an address can be in, each with the order in which its address lines are
    /// written. The country line is left out for addresses in the default country (NL).
    /// </summary>
    public static class CountryLogic
    {
        /// <summary>
        /// Built once when the class is first used; a duplicate code would make ToDictionary throw
        /// there. The keys compare case-sensitively, but GetCountry scans the values instead, so
        /// callers that index the dictionary directly must pass the codes in upper case.
        /// </summary>
        private static readonly Dictionary<string, Country> _countries = new[]
        {
            new Country("NL", "Nederland", AddressStyle.StreetFirst),
            new Country("BE", "België", AddressStyle.StreetFirst),
            new Country("DE", "Duitsland", AddressStyle.StreetFirst),
            new Country("FR", "Frankrijk", AddressStyle.StreetFirst),
            new Country("LU", "Luxemburg", AddressStyle.StreetFirst),
            new Country("AT", "Oostenrijk", AddressStyle.StreetFirst),
            new Country("CH", "Zwitserland", AddressStyle.StreetFirst),
            new Country("ES", "Spanje", AddressStyle.StreetFirst),
            new Country("IT", "Italië", AddressStyle.StreetFirst),
            new Country("PL", "Polen", AddressStyle.StreetFirst),
            new Country("DK", "Denemarken", AddressStyle.StreetFirst),
            new Country("SE", "Zweden", AddressStyle.StreetFirst),
            new Country("NO", "Noorwegen", AddressStyle.StreetFirst),
            new Country("PT", "Portugal", AddressStyle.StreetFirst),
            new Country("TR", "Turkije", AddressStyle.StreetFirst),
            new Country("MA", "Marokko", AddressStyle.StreetFirst),
            new Country("SR", "Suriname", AddressStyle.StreetFirst),
            new Country("CW", "Curaçao", AddressStyle.StreetFirst),
            new Country("AW", "Aruba", AddressStyle.StreetFirst),
            new Country("GB", "Verenigd Koninkrijk", AddressStyle.NumberFirst),
            new Country("IE", "Ierland", AddressStyle.NumberFirst),
            new Country("US", "Verenigde Staten", AddressStyle.American),
            new Country("CA", "Canada", AddressStyle.American),
            new Country("AU", "Australië", AddressStyle.American),
        }.ToDictionary(country => country.Short);

        /// <summary>
        /// Every call returns the same instance, which FormatAddress relies on when it compares by
        /// reference.
        /// </summary>
        public static Country DefaultCountry => _countries["NL"];

        /// <summary>
        /// Hands out the shared dictionary itself, so a change made through it is seen by every
        /// later lookup.
        /// </summary>
        public static Dictionary<string, Country> GetAllCountries() => _countries;

        /// <summary>The country of this code or Dutch name; empty gives the default country, anything else a country of that name written the Dutch way.</summary>
        public static Country GetCountry(string codeOrName)
        {
            if (string.IsNullOrWhiteSpace(codeOrName))
                return DefaultCountry;
            // Trimming and case-insensitive matching on both code and name let " be " and "belgië"
            // both find BE, and the first match in table order wins. Unknown input such as
            // "Atlantis" gives a new country with that text as code and name, which FormatAddress
            // then prints as ATLANTIS.
            string key = codeOrName.Trim();
            return _countries.Values.FirstOrDefault(country => string.Equals(country.Short, key, StringComparison.OrdinalIgnoreCase)
                                                               || string.Equals(country.Name, key, StringComparison.OrdinalIgnoreCase))
                   ?? new Country(key, key, AddressStyle.StreetFirst);
        }
    }

    public enum AddressStyle
    {
        /// <summary>"Street 12", "1234 AB City".</summary>
        StreetFirst,
        /// <summary>"12 Street", "City", "Postal code".</summary>
        NumberFirst,
        /// <summary>"12 Street", "City, State Postal code".</summary>
        American,
    }

    public class Country
    {
        public Country(string shortName, string name, AddressStyle style)
        {
            Short = shortName;
            Name = name;
            Style = style;
        }

        public string Short { get; }
        public string Name { get; }
        public AddressStyle Style { get; }

        /// <summary>The address lines, separated by Environment.NewLine; empty lines are left out.</summary>
        public string FormatAddress(IAddress address)
        {
            // Example for a street-first country: Kerkstraat, 12, 1234 AB and Utrecht with no
            // state give the lines "Kerkstraat 12" and "1234 AB Utrecht", plus the country name
            // unless the country is the default one.
            var lines = new List<string>();
            switch (Style)
            {
                case AddressStyle.StreetFirst:
                    lines.Add(StringTools.JoinSkipEmpty(" ", address.StreetName, address.HouseNumber));
                    lines.Add(StringTools.JoinSkipEmpty(" ", address.PostalCode, address.City));
                    lines.Add(address.State);
                    break;
                case AddressStyle.NumberFirst:
                    lines.Add(StringTools.JoinSkipEmpty(" ", address.HouseNumber, address.StreetName));
                    lines.Add(address.City);
                    lines.Add(address.State);
                    lines.Add(address.PostalCode);
                    break;
                // American and any other style value: city Springfield, state IL and postal code
                // 62701 give "Springfield, IL 62701" on one line, after the number-first street
                // line.
                default:
                    lines.Add(StringTools.JoinSkipEmpty(" ", address.HouseNumber, address.StreetName));
                    lines.Add(StringTools.JoinSkipEmpty(", ", address.City, StringTools.JoinSkipEmpty(" ", address.State, address.PostalCode)));
                    break;
            }
            // Country defines no equality of its own, so this compares references, and a
            // separately constructed NL country would still get a country line.
            if (this != CountryLogic.DefaultCountry)
                lines.Add(Name.ToUpperInvariant());
            return StringTools.JoinSkipEmpty(lines, Environment.NewLine);
        }

        public override string ToString() => Short;
    }
}
