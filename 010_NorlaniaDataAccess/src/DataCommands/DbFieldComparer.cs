/*
 * Lists six comparisons, with values 0 to 5, each under several interchangeable names. Every alias
 * equals its group's first member, so all names in a group compare equal and act as one value in a
 * switch.
 */
namespace Norlania.DataAccess.DataCommands
{
    /// <summary>How a field is compared with a value; the callers use several names for each.</summary>
    public enum DbFieldComparer
    {
        Equal,
        Equals = Equal,
        IsEqualTo = Equal,

        /// <summary>
        /// NotEqual gets 1 because an implicit value counts on from the member just above it
        /// (IsEqualTo, which is 0). Each group's first member depends on coming right after the
        /// previous group's aliases.
        /// </summary>
        NotEqual,
        NotEquals = NotEqual,
        NOT_EQUAL = NotEqual,
        NotEqualThan = NotEqual,
        Unequal = NotEqual,
        Different = NotEqual,
        IsNot = NotEqual,

        GreaterThan,
        Greater = GreaterThan,

        GreaterThanOrEqual,
        GreaterThanOrEqualTo = GreaterThanOrEqual,
        GreaterOrEqual = GreaterThanOrEqual,
        GREATER_EQUAL = GreaterThanOrEqual,
        GreatherThenOrEqual = GreaterThanOrEqual,
        IsGreaterThanOrEqualTo = GreaterThanOrEqual,

        LessThan,
        LesserThan = LessThan,
        Smaller = LessThan,

        LessThanOrEqual,
        LessThanOrEqualTo = LessThanOrEqual,
        LessOrEqual = LessThanOrEqual,
        LessOrEqualThan = LessThanOrEqual,
        LesserThanOrEqual = LessThanOrEqual,
        LowerOrEqual = LessThanOrEqual,
        SmallerOrEqual = LessThanOrEqual,
        SmallerThanEqualTo = LessThanOrEqual,
        SmallerThenOrEqual = LessThanOrEqual,
        IsLessThanOrEqualTo = LessThanOrEqual
    }
}
