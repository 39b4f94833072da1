/*
 * Closed set of four legal aid decisions, each a fixed instance pairing its stored number with a
 * Dutch name that ToString returns. The private constructor keeps these the only instances, so
 * they can be compared by reference.
 */
using System.Collections.Generic;
using System.Linq;

namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// Decision on a legal aid application (LegalAidDecision).
    /// </summary>
    public sealed class LegalAidDecision
    {
        public static readonly LegalAidDecision Undefined = new LegalAidDecision(0, "onbekend");
        public static readonly LegalAidDecision NoDecision = new LegalAidDecision(1, "aangevraagd, nog geen beslissing");
        public static readonly LegalAidDecision Given = new LegalAidDecision(2, "toegekend");
        public static readonly LegalAidDecision Rejected = new LegalAidDecision(3, "afgewezen");

        /// <summary>
        /// Declared after the four instances so static initialization has already set them; both
        /// GetAll and GetByDbValue read it.
        /// </summary>
        private static readonly LegalAidDecision[] All = { Undefined, NoDecision, Given, Rejected };

        private LegalAidDecision(int value, string name)
        {
            _value = value;
            Name = name;
        }

        private readonly int _value;
        public string Name { get; }

        public int GetBaseValue() => _value;

        public static IEnumerable<LegalAidDecision> GetAll() => All;

        /// <summary>An unknown stored value gives <see cref="Undefined"/>.</summary>
        public static LegalAidDecision GetByDbValue(int value)
        {
            // Example: 2 gives Given, while 7 finds nothing and falls back to Undefined instead of
            // throwing.
            return All.FirstOrDefault(decision => decision._value == value) ?? Undefined;
        }

        public override string ToString() => Name;
    }
}
