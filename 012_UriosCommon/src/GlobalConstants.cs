using System.Collections.Generic;
using System.Linq;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon
{
    /// <summary>
    /// The Dutch district courts and courts of appeal, also as relations letters can be addressed to
    /// (not stored: name and seat only).
    /// </summary>
    public static class GlobalConstants
    {
        public static readonly IReadOnlyList<Court> Courts = new List<Court>
        {
            new Court("Rechtbank Amsterdam", "Amsterdam", "Gerechtshof Amsterdam"),
            new Court("Rechtbank Den Haag", "Den Haag", "Gerechtshof Den Haag"),
            new Court("Rechtbank Gelderland", "Arnhem", "Gerechtshof Arnhem-Leeuwarden"),
            new Court("Rechtbank Limburg", "Maastricht", "Gerechtshof 's-Hertogenbosch"),
            new Court("Rechtbank Midden-Nederland", "Utrecht", "Gerechtshof Arnhem-Leeuwarden"),
            new Court("Rechtbank Noord-Holland", "Haarlem", "Gerechtshof Amsterdam"),
            new Court("Rechtbank Noord-Nederland", "Groningen", "Gerechtshof Arnhem-Leeuwarden"),
            new Court("Rechtbank Oost-Brabant", "'s-Hertogenbosch", "Gerechtshof 's-Hertogenbosch"),
            new Court("Rechtbank Overijssel", "Zwolle", "Gerechtshof Arnhem-Leeuwarden"),
            new Court("Rechtbank Rotterdam", "Rotterdam", "Gerechtshof Den Haag"),
            new Court("Rechtbank Zeeland-West-Brabant", "Breda", "Gerechtshof 's-Hertogenbosch"),
        };

        private static readonly Dictionary<string, string> _appellateSeats = new Dictionary<string, string>
        {
            { "Gerechtshof Amsterdam", "Amsterdam" },
            { "Gerechtshof Arnhem-Leeuwarden", "Arnhem" },
            { "Gerechtshof Den Haag", "Den Haag" },
            { "Gerechtshof 's-Hertogenbosch", "'s-Hertogenbosch" },
        };

        /// <summary>Each district court as relation, by its name.</summary>
        public static Dictionary<string, Client> CourtsClientsDictionary => Courts.ToDictionary(court => court.Name, court => CourtClient(court.Name, court.City));

        /// <summary>
        /// Each court of appeal as relation, by its name followed by the district courts it hears
        /// appeals from, so a key contains the name of such a district court.
        /// </summary>
        public static Dictionary<string, Client> AppellateCourtsClientsDictionary =>
            _appellateSeats.ToDictionary(
                seat => seat.Key + " (" + string.Join(", ", Courts.Where(court => court.AppellateCourt == seat.Key).Select(court => court.Name)) + ")",
                seat => CourtClient(seat.Key, seat.Value));

        private static Client CourtClient(string name, string city)
        {
            return new Client { Type = ClientType.OneContactPerson, CompanyName = name, City = city, AddressHead = name };
        }
    }
}
