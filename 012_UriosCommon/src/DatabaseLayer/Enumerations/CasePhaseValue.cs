using System;

namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// The phase of a case as stored (CasesPhase): one of CasePhase, or the number of a phase the
    /// office added above Archived. Converts to and from both int and CasePhase, so a case's phase
    /// compares with either.
    /// </summary>
    public struct CasePhaseValue : IEquatable<CasePhaseValue>, IComparable<CasePhaseValue>, IComparable
    {
        private readonly int _value;

        public CasePhaseValue(int value)
        {
            _value = value;
        }

        public static implicit operator int(CasePhaseValue phase) => phase._value;
        public static implicit operator CasePhase(CasePhaseValue phase) => (CasePhase)phase._value;
        public static implicit operator CasePhaseValue(int value) => new CasePhaseValue(value);
        public static implicit operator CasePhaseValue(CasePhase phase) => new CasePhaseValue((int)phase);

        public static bool operator ==(CasePhaseValue a, CasePhaseValue b) => a._value == b._value;
        public static bool operator !=(CasePhaseValue a, CasePhaseValue b) => a._value != b._value;
        public static bool operator <(CasePhaseValue a, CasePhaseValue b) => a._value < b._value;
        public static bool operator >(CasePhaseValue a, CasePhaseValue b) => a._value > b._value;
        public static bool operator <=(CasePhaseValue a, CasePhaseValue b) => a._value <= b._value;
        public static bool operator >=(CasePhaseValue a, CasePhaseValue b) => a._value >= b._value;

        public bool Equals(CasePhaseValue other) => _value == other._value;
        public override bool Equals(object obj) => obj is CasePhaseValue other && Equals(other);
        public override int GetHashCode() => _value;
        public int CompareTo(CasePhaseValue other) => _value.CompareTo(other._value);
        public int CompareTo(object obj) => obj is CasePhaseValue other ? CompareTo(other) : 1;

        public override string ToString() => CaseEnums.CasePhaseToString((CasePhase)_value);
    }
}
