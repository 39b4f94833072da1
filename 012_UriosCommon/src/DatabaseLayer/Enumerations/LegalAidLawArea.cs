/*
 * Closed set of six areas of law for legal aid, each a fixed instance with its stored number and a
 * Dutch name that ToString returns. Only the static fields exist, so reference comparison works,
 * and stored values are read back through GetByDbValue.
 */
using System.Linq;

namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// Area of law of a legal aid application (LegalAidLawArea).
    /// </summary>
    public sealed class LegalAidLawArea
    {
        public static readonly LegalAidLawArea Unknown = new LegalAidLawArea(0, "onbekend");
        public static readonly LegalAidLawArea Civil = new LegalAidLawArea(1, "civiel");
        public static readonly LegalAidLawArea Family = new LegalAidLawArea(2, "personen- en familierecht");
        public static readonly LegalAidLawArea Administrative = new LegalAidLawArea(3, "bestuursrecht");
        public static readonly LegalAidLawArea Criminal = new LegalAidLawArea(4, "strafrecht");
        public static readonly LegalAidLawArea Immigration = new LegalAidLawArea(5, "vreemdelingenrecht");

        /// <summary>
        /// Must follow the six instances, since static fields initialize top to bottom;
        /// GetByDbValue only finds what is listed here.
        /// </summary>
        private static readonly LegalAidLawArea[] All = { Unknown, Civil, Family, Administrative, Criminal, Immigration };

        private LegalAidLawArea(int dbValue, string name)
        {
            DbValue = dbValue;
            Name = name;
        }

        public int DbValue { get; }
        public string Name { get; }

        /// <summary>An unknown stored value gives <see cref="Unknown"/>.</summary>
        public static LegalAidLawArea GetByDbValue(int value)
        {
            // Example: 4 gives Criminal, while 9 or -1 gives Unknown rather than null or an
            // exception.
            return All.FirstOrDefault(area => area.DbValue == value) ?? Unknown;
        }

        public override string ToString() => Name;
    }
}
