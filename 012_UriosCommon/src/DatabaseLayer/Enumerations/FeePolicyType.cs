/*
 * Closed set of fee policy types, each a fixed instance holding its stored integer, two Dutch
 * names, an amount label and a subscription length in months. The constructor is private, so the
 * six static fields are the only instances and reference equality is enough for checks such as
 * IsHourFeeBased. GetByDbValue maps a stored integer back to its instance. The explicit
 * IConvertible members let an instance be used wherever it is converted to a number for the
 * database, answering with IntegerValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// Type of a fee policy (FeePoliciesType). Converts to its stored integer, so it can be used
    /// directly as a database value.
    /// </summary>
    public sealed class FeePolicyType : IConvertible
    {
        public static readonly FeePolicyType OneHourFee = new FeePolicyType(0, "uurtarief", "uurtarief", "Uurtarief", 0);
        public static readonly FeePolicyType CompletePolicy = new FeePolicyType(1, "tarievenbeleid", "uurtarief per medewerker", "Uurtarief", 0);
        public static readonly FeePolicyType FixedPrice = new FeePolicyType(2, "vaste prijs", "vaste prijs", "Vaste prijs", 0);
        public static readonly FeePolicyType MonthlySubscription = new FeePolicyType(3, "maand", "maandabonnement", "Bedrag per maand", 1);
        public static readonly FeePolicyType QuarterlySubscription = new FeePolicyType(4, "kwartaal", "kwartaalabonnement", "Bedrag per kwartaal", 3);
        public static readonly FeePolicyType YearlySubscription = new FeePolicyType(5, "jaar", "jaarabonnement", "Bedrag per jaar", 12);

        /// <summary>
        /// Declared after the six instances because static fields are initialized in text order;
        /// moved above them, it would hold nulls. GetByDbValue and Subscriptions search only this
        /// array.
        /// </summary>
        private static readonly FeePolicyType[] All = { OneHourFee, CompletePolicy, FixedPrice, MonthlySubscription, QuarterlySubscription, YearlySubscription };

        /// <summary>
        /// Yields monthly, quarterly and yearly, the only types with a month count above zero, in
        /// the order of All.
        /// </summary>
        public static IEnumerable<FeePolicyType> Subscriptions => All.Where(type => type.IsSubscription);

        private FeePolicyType(int value, string shortName, string fullName, string amountLabel, int monthsInSubscription)
        {
            IntegerValue = value;
            ShortName = shortName;
            FullName = fullName;
            AmountLabel = amountLabel;
            NumberOfMonthsInSubscription = monthsInSubscription;
        }

        public int IntegerValue { get; }
        public string ShortName { get; }
        public string FullName { get; }
        public string AmountLabel { get; }
        public int NumberOfMonthsInSubscription { get; }
        /// <summary>
        /// True for 1, 3 or 12 months; the other three types have 0.
        /// </summary>
        public bool IsSubscription => NumberOfMonthsInSubscription > 0;
        /// <summary>
        /// Reference comparison, which holds because no other instances can be created.
        /// </summary>
        public bool IsHourFeeBased => this == OneHourFee || this == CompletePolicy;

        public static FeePolicyType GetByDbValue(int value)
        {
            // Example: 4 gives QuarterlySubscription, while 6 or -1 matches nothing and throws
            // below instead of returning null.
            var type = All.FirstOrDefault(t => t.IntegerValue == value);
            if (type == null)
                throw new ArgumentOutOfRangeException(nameof(value), value, "Onbekend tariefsoort.");
            return type;
        }

        public override string ToString() => FullName;

        /// <summary>
        /// Reporting Int32 makes converters treat the instance as its integer; most conversions
        /// below go through the boxed int's own IConvertible, with its range checks, so ToByte of 5
        /// gives 5.
        /// </summary>
        TypeCode IConvertible.GetTypeCode() => TypeCode.Int32;
        private IConvertible Value => IntegerValue;
        bool IConvertible.ToBoolean(IFormatProvider provider) => Value.ToBoolean(provider);
        byte IConvertible.ToByte(IFormatProvider provider) => Value.ToByte(provider);
        char IConvertible.ToChar(IFormatProvider provider) => Value.ToChar(provider);
        DateTime IConvertible.ToDateTime(IFormatProvider provider) => Value.ToDateTime(provider);
        decimal IConvertible.ToDecimal(IFormatProvider provider) => Value.ToDecimal(provider);
        double IConvertible.ToDouble(IFormatProvider provider) => Value.ToDouble(provider);
        short IConvertible.ToInt16(IFormatProvider provider) => Value.ToInt16(provider);
        int IConvertible.ToInt32(IFormatProvider provider) => IntegerValue;
        long IConvertible.ToInt64(IFormatProvider provider) => IntegerValue;
        sbyte IConvertible.ToSByte(IFormatProvider provider) => Value.ToSByte(provider);
        float IConvertible.ToSingle(IFormatProvider provider) => Value.ToSingle(provider);
        /// <summary>
        /// Gives the digits, such as "3", not FullName as the ordinary ToString does.
        /// </summary>
        string IConvertible.ToString(IFormatProvider provider) => IntegerValue.ToString(provider);
        object IConvertible.ToType(Type conversionType, IFormatProvider provider) => Value.ToType(conversionType, provider);
        ushort IConvertible.ToUInt16(IFormatProvider provider) => Value.ToUInt16(provider);
        uint IConvertible.ToUInt32(IFormatProvider provider) => Value.ToUInt32(provider);
        ulong IConvertible.ToUInt64(IFormatProvider provider) => Value.ToUInt64(provider);
    }
}
