/*
 * Filters on invoices, built on EnumFilterLink: the kind of invoice line, the payment state, and
 * debit or credit. Each supplies its menu texts and the default that EnumFilterLink falls back to
 * when a saved state is not a number.
 */
using System.Collections.Generic;
using Norlania.Library.DataTypes;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Controls.Filter
{
    /// <summary>Invoices with a line of one kind (fee, fixed price, retainer, disbursements, legal aid...), or all.</summary>
    internal class InvoiceTypeFilter : EnumFilterLink<int>
    {
        /// <summary>
        /// Key of the "all" choice, kept as a plain int because the filter's value type is int
        /// rather than LineType.
        /// </summary>
        private const int AllTypes = -1;

        public InvoiceTypeFilter() : base("Soort", AllTypes) { }

        /// <summary>
        /// -1 maps to null, meaning no line type filter; any other stored number is cast to
        /// LineType.
        /// </summary>
        public LineType? LineType => FilterValue == AllTypes ? (LineType?)null : (LineType)FilterValue;

        protected override int DefaultValue => AllTypes;

        protected override IEnumerable<KeyValuePair<int, string>> GetChoices() => new Dictionary<int, string>
        {
            { AllTypes, All }, { (int)UriosCommon.DatabaseLayer.Enumerations.LineType.Fee, "honorarium" },
            { (int)UriosCommon.DatabaseLayer.Enumerations.LineType.Retainer, "voorschot" },
            { (int)UriosCommon.DatabaseLayer.Enumerations.LineType.Disbursement, "verschotten" },
            { (int)UriosCommon.DatabaseLayer.Enumerations.LineType.CouncilOfLegalAidPart, "toevoeging" },
            { (int)UriosCommon.DatabaseLayer.Enumerations.LineType.ClientContribution, "eigen bijdrage" },
            { (int)UriosCommon.DatabaseLayer.Enumerations.LineType.SuccessionFee, "opvolgingsvergoeding" }
        };
    }

    /// <summary>Paid, partly paid, unpaid or all invoices.</summary>
    internal class IsPaidFilterLink : EnumFilterLink<NoPartialYes>
    {
        /// <summary>
        /// Starts at All, unlike IsBilledFilterLink, which starts at Partial.
        /// </summary>
        public IsPaidFilterLink() : base("Betaald", NoPartialYes.All) { }

        public NoPartialYes Value
        {
            get => FilterValue;
            set => FilterValue = value;
        }

        protected override NoPartialYes DefaultValue => NoPartialYes.All;

        /// <summary>
        /// Unlike IsBilledFilterLink, "gedeeltelijk" alone is Partial here, and the combined "nee
        /// of gedeeltelijk" choice is PartialOrNo.
        /// </summary>
        protected override IEnumerable<KeyValuePair<NoPartialYes, string>> GetChoices() => new Dictionary<NoPartialYes, string>
        {
            { NoPartialYes.All, All }, { NoPartialYes.No, "nee" }, { NoPartialYes.Partial, "gedeeltelijk" },
            { NoPartialYes.PartialOrNo, "nee of gedeeltelijk" }, { NoPartialYes.Yes, "ja" }
        };
    }

    /// <summary>Debit invoices, credit invoices or both.</summary>
    internal class IsDebetFilterLink : EnumFilterLink<Trivalent>
    {
        public IsDebetFilterLink() : base("Debet/credit", Trivalent.Unknown) { }

        /// <summary>
        /// Read-only: the value changes only through the menu or a saved state, and both of these
        /// raise FilterChanged.
        /// </summary>
        public Trivalent IsDebet => FilterValue;

        protected override Trivalent DefaultValue => Trivalent.Unknown;

        protected override IEnumerable<KeyValuePair<Trivalent, string>> GetChoices() => new Dictionary<Trivalent, string>
        {
            { Trivalent.Unknown, All }, { Trivalent.True, "debet" }, { Trivalent.False, "credit" }
        };
    }
}
