/*
 * A fixed set of reminder kinds built as class instances instead of an enum. Each kind stores an
 * integer for the database, and GetByDbValue maps that integer back. Setting names are built by
 * appending the kind's suffix, e.g. "ReminderAdministrativeCosts" + "Second". For None, the money
 * and flag properties return false or 0 without reading settings.
 */
using System.Linq;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;

namespace UriosCommon.DatabaseLayer.ValueTypes
{
    /// <summary>
    /// Kind of reminder (RemindersType, InvoicesLastReminderType). What a reminder adds and its
    /// sentences come from the office settings ending in First, Second or Last.
    /// </summary>
    public sealed class ReminderType
    {
        public static readonly ReminderType None = new ReminderType(0, string.Empty, "geen herinnering", "geen herinnering");
        public static readonly ReminderType FirstReminder = new ReminderType(1, "First", "1e herinnering", "eerste herinnering");
        public static readonly ReminderType SecondReminder = new ReminderType(2, "Second", "2e herinnering", "tweede herinnering");
        public static readonly ReminderType FinalReminder = new ReminderType(3, "Last", "aanmaning", "laatste herinnering");

        /// <summary>
        /// GetByDbValue searches only this array, so any new instance must also be listed here.
        /// </summary>
        private static readonly ReminderType[] All = { None, FirstReminder, SecondReminder, FinalReminder };

        private readonly string _settingSuffix;

        /// <summary>
        /// A private constructor means these four are the only instances, so the reference
        /// comparisons against None below are reliable.
        /// </summary>
        private ReminderType(int dbValue, string settingSuffix, string shortName, string longName)
        {
            DbValue = dbValue;
            _settingSuffix = settingSuffix;
            ShortName = shortName;
            LongName = longName;
        }

        public int DbValue { get; }
        public string ShortName { get; }
        public string LongName { get; }

        /// <summary>
        /// For SecondReminder this reads the boolean setting "ReminderLegalInterestSecond", which
        /// is false when absent.
        /// </summary>
        public bool AddLegalInterest => this != None && Configuration.Instance.GetSettingAsBoolean("ReminderLegalInterest" + _settingSuffix, false);

        public bool AddLegalCollectionCost => this != None && Configuration.Instance.GetSettingAsBoolean("ReminderLegalCollectionCost" + _settingSuffix, false);

        /// <summary>
        /// Kinds other than None read e.g. "ReminderAdministrativeCostsLast" and default to 0 when
        /// that setting is absent.
        /// </summary>
        public decimal AdministrativeCosts => this == None ? 0M : Configuration.Instance.GetSettingAsDecimal("ReminderAdministrativeCosts" + _settingSuffix, 0M);

        public string GetIntroductionSentence(Language language)
        {
            // None has an empty suffix, so for it this reads the setting named just
            // "ReminderIntroduction"; GetClosingSentence does the same.
            return Configuration.Instance.GetSettingAsLanguageString("ReminderIntroduction" + _settingSuffix, language);
        }

        public string GetClosingSentence(Language language)
        {
            return Configuration.Instance.GetSettingAsLanguageString("ReminderClosing" + _settingSuffix, language);
        }

        /// <summary>Values without a reminder kind, such as 0 for an invoice never reminded, give <see cref="None"/>.</summary>
        public static ReminderType GetByDbValue(int value)
        {
            // 2 gives SecondReminder; 0, 7 or -1 give None.
            return All.FirstOrDefault(type => type.DbValue == value) ?? None;
        }

        /// <summary>
        /// Wherever the object is turned into text, it shows the long Dutch name, e.g. "tweede
        /// herinnering".
        /// </summary>
        public override string ToString() => LongName;
    }
}
