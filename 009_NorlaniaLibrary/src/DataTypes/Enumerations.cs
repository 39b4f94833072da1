using System;

namespace Norlania.Library.DataTypes
{
    /// <summary>Yes, no or not known; as a filter value Unknown means "no restriction".</summary>
    public enum Trivalent : byte
    {
        False = 0,
        No = False,
        Disabled = False,
        InConceptAsNo = False,
        True = 1,
        Yes = True,
        Positive = True,
        Unknown = 2,
        Unset = Unknown,
        Indeterminate = Unknown,
        Both = Unknown,
        Any = Unknown,
    }

    /// <summary>Set of accepted states (No, Partial, Yes); None/Undefined and All mean "no restriction".</summary>
    [Flags]
    public enum NoPartialYes
    {
        Undefined = 0,
        No = 1,
        Partial = 2,
        Yes = 4,
        PartialOrNo = No | Partial,
        NoAsPartialMatch = No | Partial,
        All = No | Partial | Yes,
        Any = All,
        Indifferent = All,
    }

    /// <summary>Kind of a stored contact detail (column ContactInformationType).</summary>
    public enum ContactInformationTypeEnumeration : byte
    {
        Phone = 0,
        Telephone = Phone,
        Telefoon = Phone,
        Mobile = 1,
        CellularPhone = Mobile,
        Gsm = Mobile,
        Fax = 2,
        Telefax = Fax,
        Email = 3,
        EmailAddress = Email,
    }

    /// <summary>Languages of letters, invoices and settings texts.</summary>
    public enum Language
    {
        DontCare = 0,
        DutchNetherlands = 1,
        Dutch = DutchNetherlands,
        nl = DutchNetherlands,
        NL = DutchNetherlands,
        nl_nl = DutchNetherlands,
        EnglishUnitedKingdom = 2,
        GermanGermany = 3,
        FrenchFrance = 4,
    }

    /// <summary>Describes one Language value: its culture (RFC 4646) and its Dutch name.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LanguageAttribute : Attribute
    {
        public LanguageAttribute(string rfc4646, string dutchName)
        {
            RFC4646 = rfc4646;
            DutchName = dutchName;
        }

        public string RFC4646 { get; }
        public string DutchName { get; }
    }
}
