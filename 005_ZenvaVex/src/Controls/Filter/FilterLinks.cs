/*
 * Concrete filter links, each built on FilterLink, EnumFilterLink or GuidFilterLink by supplying
 * its menu choices, its default and, where the base does not supply them, how its value becomes a
 * saved state string and back. The typed properties (CasePhase, EmployeeId, ...) set the value
 * through FilterValue and raise nothing, so a tab can preset several filters and query once. Only
 * a menu choice, a dialog item or SetFilterState goes through Choose and raises FilterChanged.
 * Record filters read their lists lazily from business lists or the database. The case and period
 * filters add a menu item that opens a dialog and passes its result to Choose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Norlania.DataAccess.DataCommands;
using Norlania.GUI;
using Norlania.Library;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Controls.Filter
{
    internal class CasePhaseFilter : EnumFilterLink<CasePhase>
    {
        /// <summary>
        /// Default saved state string; EnumFilterLink.FromState reads it back as a plain number
        /// cast to CasePhase.
        /// </summary>
        public const string DEFAULT_STATE = "-1";

        public CasePhaseFilter() : base("Fase", CasePhase.Any) { }

        /// <summary>
        /// Setting this changes the shown text but raises no FilterChanged, like every typed
        /// property in this file.
        /// </summary>
        public CasePhase CasePhase
        {
            get => FilterValue;
            set => FilterValue = value;
        }

        protected override CasePhase DefaultValue => CasePhase.Any;

        /// <summary>
        /// A new dictionary is built on every call, from both the menu and ValueText; the entries
        /// are written in menu order, with the "all" entry first.
        /// </summary>
        protected override IEnumerable<KeyValuePair<CasePhase, string>> GetChoices() => new Dictionary<CasePhase, string>
        {
            { CasePhase.Any, All }, { CasePhase.Active, "actief" }, { CasePhase.OnHold, "gesloten" }, { CasePhase.Archived, "gearchiveerd" }
        };
    }

    /// <summary>The kind of case; pro deo is an ordinary case with its pro deo mark set.</summary>
    internal class CaseSortFilter : FilterLink<Tuple<CaseType, Trivalent>>
    {
        /// <summary>
        /// Default state in the "type;proDeo" form that ToState writes; FromState falls back to
        /// AllKinds for anything it cannot split and parse.
        /// </summary>
        public const string DEFAULT_STATE = "-1;2";

        /// <summary>
        /// The "all" key, a type cast from -1 paired with Trivalent.Unknown; it is the initial
        /// value and the fallback of FromState.
        /// </summary>
        private static readonly Tuple<CaseType, Trivalent> AllKinds = Tuple.Create((CaseType)(-1), Trivalent.Unknown);

        public CaseSortFilter() : base("Soort", AllKinds) { }

        /// <summary>
        /// Tuples are immutable, so each setter builds a new pair that keeps the other part; e.g.
        /// setting CaseType to Insolvency while ProDeoExactValue is True gives (Insolvency, True),
        /// which matches no menu choice, so the text shows "(alle)".
        /// </summary>
        public CaseType CaseType
        {
            get => FilterValue.Item1;
            set => FilterValue = Tuple.Create(value, FilterValue.Item2);
        }

        public Trivalent ProDeoExactValue
        {
            get => FilterValue.Item2;
            set => FilterValue = Tuple.Create(FilterValue.Item1, value);
        }

        protected override IEnumerable<KeyValuePair<Tuple<CaseType, Trivalent>, string>> GetChoices()
        {
            // Pro deo is not a type of its own: "gewoon, geen pro deo" and "pro deo" are both
            // CaseType.Standard and differ only in the second item, while plain "gewoon" leaves it
            // Unknown so pro deo is not filtered.
            var choices = new List<KeyValuePair<Tuple<CaseType, Trivalent>, string>> { Choice(AllKinds.Item1, Trivalent.Unknown, All), Choice(CaseType.Standard, Trivalent.Unknown, "gewoon") };
            // Module switches in Configuration decide which choices appear, and they are read
            // again each time the list is rebuilt.
            if (Configuration.Instance.ModuleProDeo)
            {
                choices.Add(Choice(CaseType.Standard, Trivalent.False, "gewoon, geen pro deo"));
                choices.Add(Choice(CaseType.Standard, Trivalent.True, "pro deo"));
            }
            if (Configuration.Instance.ModuleInsolvency) choices.Add(Choice(CaseType.Insolvency, Trivalent.Unknown, "insolventie"));
            if (Configuration.Instance.ModuleTrialLawyer) choices.Add(Choice(CaseType.Procuratie, Trivalent.Unknown, "procuratie"));
            if (Configuration.Instance.ModuleIncasso) choices.Add(Choice(CaseType.Incasso, Trivalent.Unknown, "incasso"));
            choices.Add(Choice(CaseType.Internal, Trivalent.Unknown, "intern"));
            return choices;
        }

        private static KeyValuePair<Tuple<CaseType, Trivalent>, string> Choice(CaseType type, Trivalent proDeo, string text) =>
            new KeyValuePair<Tuple<CaseType, Trivalent>, string>(Tuple.Create(type, proDeo), text);

        /// <summary>
        /// Writes both enum numbers joined by ';' so that FromState can split them back.
        /// </summary>
        protected override string ToState(Tuple<CaseType, Trivalent> value) => (int)value.Item1 + ";" + (int)value.Item2;

        protected override Tuple<CaseType, Trivalent> FromState(string state)
        {
            string[] parts = (state ?? string.Empty).Split(';');
            // Needs exactly two parts, an int type and a byte pro deo number; a null state becomes
            // an empty string and, like any other malformed text, yields AllKinds.
            if (parts.Length == 2 && int.TryParse(parts[0], out int type) && byte.TryParse(parts[1], out byte proDeo))
                return Tuple.Create((CaseType)type, (Trivalent)proDeo);
            return AllKinds;
        }
    }

    /// <summary>
    /// Yes/no/all filter whose fallback default is whatever value it was constructed with.
    /// </summary>
    internal abstract class TrivalentFilterLink : EnumFilterLink<Trivalent>
    {
        private readonly Trivalent _default;

        protected TrivalentFilterLink(string caption, Trivalent value) : base(caption, value)
        {
            // Kept so that FromState can return the starting value when a saved state is not a
            // number.
            _default = value;
        }

        protected override Trivalent DefaultValue => _default;

        protected override IEnumerable<KeyValuePair<Trivalent, string>> GetChoices() => new Dictionary<Trivalent, string>
        {
            { Trivalent.Unknown, All }, { Trivalent.True, "ja" }, { Trivalent.False, "nee" }
        };
    }

    internal class IsCanceledFilterLink : TrivalentFilterLink
    {
        /// <summary>
        /// Saved state of the default; a state that is not a number falls back to False, the
        /// constructor value, through TrivalentFilterLink.
        /// </summary>
        public const string DEFAULT_STATE = "0";

        /// <summary>
        /// Starts at False rather than at the "all" choice Unknown, unlike IsFinishedFilterLink.
        /// </summary>
        public IsCanceledFilterLink() : base("Geannuleerd", Trivalent.False) { }

        public Trivalent IsCanceled
        {
            get => FilterValue;
            set => FilterValue = value;
        }
    }

    internal class IsFinishedFilterLink : TrivalentFilterLink
    {
        public IsFinishedFilterLink() : base("Afgerond", Trivalent.Unknown) { }

        public Trivalent IsFinished
        {
            get => FilterValue;
            set => FilterValue = value;
        }
    }

    internal class IsBilledFilterLink : EnumFilterLink<NoPartialYes>
    {
        /// <summary>
        /// Starts at Partial, shown as "nee of gedeeltelijk", which is also the fallback for a
        /// state that is not a number.
        /// </summary>
        public IsBilledFilterLink() : base("Gedeclareerd", NoPartialYes.Partial) { }

        public NoPartialYes Value
        {
            get => FilterValue;
            set => FilterValue = value;
        }

        /// <summary>
        /// Same as the Value setter: it shows the value and raises no FilterChanged.
        /// </summary>
        public void SetFilterValue(NoPartialYes value) => FilterValue = value;

        protected override NoPartialYes DefaultValue => NoPartialYes.Partial;

        protected override IEnumerable<KeyValuePair<NoPartialYes, string>> GetChoices() => new Dictionary<NoPartialYes, string>
        {
            { NoPartialYes.All, All }, { NoPartialYes.No, "nee" }, { NoPartialYes.Partial, "nee of gedeeltelijk" }, { NoPartialYes.Yes, "ja" }
        };
    }

    internal class DeadlineSortFilter : EnumFilterLink<AgendaType>
    {
        /// <summary>
        /// -1 cast to AgendaType is the key of the "all" choice, the initial value and the fallback
        /// of FromState.
        /// </summary>
        public DeadlineSortFilter() : base("Soort", (AgendaType)(-1)) { }

        public AgendaType DeadlineType
        {
            get => FilterValue;
            set => FilterValue = value;
        }

        protected override AgendaType DefaultValue => (AgendaType)(-1);

        protected override IEnumerable<KeyValuePair<AgendaType, string>> GetChoices() => new Dictionary<AgendaType, string>
        {
            { (AgendaType)(-1), All }, { AgendaType.Appointment, "afspraak" }, { AgendaType.Deadline, "termijn" }, { AgendaType.Unknown, "overig" }
        };
    }

    /// <summary>The fee policy type of the cases; null is all.</summary>
    internal class RateTypeFilterLink : FilterLink<FeePolicyType>
    {
        /// <summary>
        /// null stands for all; the static Equals used by FilterLink compares null keys without
        /// throwing.
        /// </summary>
        public RateTypeFilterLink() : base("Tariefsoort", null) { }

        public FeePolicyType RateType
        {
            get => FilterValue;
            set => FilterValue = value;
        }

        /// <summary>
        /// Database values 0 through 5 are offered after the null "all" entry, each built with
        /// FeePolicyType.GetByDbValue and labelled with its FullName.
        /// </summary>
        protected override IEnumerable<KeyValuePair<FeePolicyType, string>> GetChoices() =>
            new[] { new KeyValuePair<FeePolicyType, string>(null, All) }.Concat(
                Enumerable.Range(0, 6).Select(FeePolicyType.GetByDbValue).Select(type => new KeyValuePair<FeePolicyType, string>(type, type.FullName)));

        /// <summary>
        /// null is saved as "-1", any other type as its IntegerValue.
        /// </summary>
        protected override string ToState(FeePolicyType value) => value == null ? "-1" : value.IntegerValue.ToString();

        /// <summary>
        /// Only 0 to 5, the range offered in the menu, is read back; anything else, "-1" included,
        /// gives null (all).
        /// </summary>
        protected override FeePolicyType FromState(string state) =>
            int.TryParse(state, out int value) && value >= 0 && value < 6 ? FeePolicyType.GetByDbValue(value) : null;
    }

    internal class EmployeeFilterLink : GuidFilterLink
    {
        /// <summary>
        /// A null caption falls back to "Medewerker".
        /// </summary>
        public EmployeeFilterLink(string caption) : base(caption ?? "Medewerker") { }

        public Guid EmployeeId
        {
            get => FilterValue;
            set => FilterValue = value;
        }

        public void SetFilterValue(Guid id) => FilterValue = id;

        /// <summary>
        /// Only active employees are offered; GuidFilterLink reads them on first use and again each
        /// time the menu opens.
        /// </summary>
        protected override Dictionary<Guid, string> ReadRecords()
        {
            var employees = new EmployeeList();
            employees.ReadActiveEmployees();
            return Records(employees);
        }
    }

    internal class CompanyFilterLink : GuidFilterLink
    {
        public CompanyFilterLink() : base("Bedrijf") { }

        public Guid CompanyId
        {
            get => FilterValue;
            set => FilterValue = value;
        }

        protected override Dictionary<Guid, string> ReadRecords()
        {
            // ReadAll loads every company; Records turns the list into id and name pairs.
            var companies = new CompanyList();
            companies.ReadAll();
            return Records(companies);
        }
    }

    internal class CaseCategoryFilterLink : GuidFilterLink
    {
        public CaseCategoryFilterLink() : base("Categorie") { }

        public Guid CategoryId
        {
            get => FilterValue;
            set => FilterValue = value;
        }

        protected override Dictionary<Guid, string> ReadRecords()
        {
            var categories = new CaseCategoryList();
            categories.ReadAll();
            return Records(categories);
        }
    }

    internal class TijdschrijfgroepFilterLink : GuidFilterLink
    {
        public TijdschrijfgroepFilterLink() : base("Tijdschrijfgroep") { }

        public Guid TijdschrijfgroepId
        {
            get => FilterValue;
            set => FilterValue = value;
        }

        protected override Dictionary<Guid, string> ReadRecords()
        {
            var groups = new TijdschrijfgroepList();
            groups.ReadAll();
            return Records(groups);
        }

        /// <summary>
        /// Besides Guid.Empty, which GuidFilterLink already shows as "(alle)",
        /// ActivityFilter.AllTijdschrijfgroepenFilterId is shown as "(alle)" too.
        /// </summary>
        protected override string ValueText(Guid value) => value == ActivityFilter.AllTijdschrijfgroepenFilterId ? All : base.ValueText(value);
    }

    internal class FeePolicyFilterLink : GuidFilterLink
    {
        public FeePolicyFilterLink() : base("Tariefbeleid") { }

        public Guid FeePolicyId
        {
            get => FilterValue;
            set => FilterValue = value;
        }

        protected override Dictionary<Guid, string> ReadRecords()
        {
            // Reads id and name straight from the FeePolicies table, skipping rows marked as
            // deleted.
            var policies = new Dictionary<Guid, string>();
            // The using block disposes the command once the rows are read, also when Execute or
            // Read throws.
            using (IDbSelectCommand select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = "FeePolicies";
                select.AddField("FeePoliciesGUID");
                select.AddField("FeePoliciesName");
                select.Where.AddWhere("FeePoliciesIsDeleted", false);
                select.Execute();
                // The indexer stores each row, so a repeated GUID keeps the last name read instead
                // of throwing.
                while (select.Read())
                    policies[select.GetGuid("FeePoliciesGUID")] = select.GetString("FeePoliciesName");
            }
            return policies;
        }
    }

    /// <summary>A label (tag) of the tab's kind of data.</summary>
    internal class TagFilterLink : GuidFilterLink
    {
        private readonly string _objectName;

        public TagFilterLink(string objectName) : base("Label")
        {
            _objectName = objectName;
        }

        public Guid TagId
        {
            get => FilterValue;
            set => FilterValue = value;
        }

        /// <summary>
        /// Tags are read for the object name given to the constructor, keyed by Id with Code as
        /// text; ToDictionary throws if two tags share an Id.
        /// </summary>
        protected override Dictionary<Guid, string> ReadRecords() =>
            TagList.GetAvailableTagsForObject(_objectName).ToDictionary(tag => tag.Id, tag => tag.Code);
    }

    /// <summary>One case, picked in the case pick form among the cases of the phase set.</summary>
    internal class CaseFilterLink : GuidFilterLink
    {
        public CaseFilterLink() : base("Dossier") { }

        public Guid CaseId
        {
            get => FilterValue;
            set => FilterValue = value;
        }

        /// <summary>The phase of the cases offered.</summary>
        public CasePhase CasePhase { get; set; } = CasePhase.Any;

        /// <summary>
        /// No records are read, so the menu holds only the "(alle)" entry plus "Kies dossier..."
        /// and a case is picked in the form instead.
        /// </summary>
        protected override Dictionary<Guid, string> ReadRecords() => new Dictionary<Guid, string>();

        /// <summary>
        /// Because the choices are empty, a chosen case's name is looked up directly, with one
        /// CaseList read filtered on its id each time the text is updated; if no case is found, the
        /// text is "(alle)" while the id is kept.
        /// </summary>
        protected override string ValueText(Guid value)
        {
            if (value == Guid.Empty) return All;
            var cases = new CaseList();
            cases.ReadList(new CaseFilter { CaseId = value });
            return cases.Count == 0 ? All : cases.GetCoupleDataDictionary().Values.First();
        }

        protected override void AddMenuItems(ContextMenu menu)
        {
            menu.MenuItems.Add(new MenuItem("Kies dossier...", (sender, e) =>
            {
                // Opens at the mouse pointer and offers only cases of the CasePhase set on this
                // link.
                var form = new SelectCaseMiniForm(CasePhase) { StartPosition = FormStartPosition.Manual, Location = Cursor.Position };
                form.ShowDialog();
                // Closing the form without a pick leaves CaseId at Guid.Empty, so nothing changes
                // and no event is raised.
                if (form.CaseId != Guid.Empty) Choose(form.CaseId);
            }));
        }
    }

    /// <summary>A period: a range relative to today (this month, last week, ...) or two chosen dates.</summary>
    internal class DateFilterLink : FilterLink<Tuple<DateTime, DateTime>>
    {
        public const string DEFAULT_STATE = "0";

        /// <summary>
        /// The "no period" value: both dates are unknown, which ValueText shows as "(alle)" and
        /// Active reports as false.
        /// </summary>
        private static readonly Tuple<DateTime, DateTime> NoPeriod = Tuple.Create(NorlaniaTypeConverter.DateUnknown, NorlaniaTypeConverter.DateUnknown);

        public DateFilterLink(string caption) : base(caption, NoPeriod) { }

        /// <summary>
        /// True when either bound is set, so a range open on one side still counts as active.
        /// </summary>
        public bool Active => !NorlaniaTypeConverter.IsDateUnknown(From) || !NorlaniaTypeConverter.IsDateUnknown(To);

        public DateTime From => FilterValue.Item1;

        public DateTime To => FilterValue.Item2;

        public void SetFilterValue(DateTime from, DateTime to) => FilterValue = Tuple.Create(from, to);

        /// <summary>
        /// One choice per RelativeDateSelections value, with its dates computed from today at the
        /// moment of the call; Default gets the "(alle)" text and the others their lowercased
        /// captions.
        /// </summary>
        protected override IEnumerable<KeyValuePair<Tuple<DateTime, DateTime>, string>> GetChoices() =>
            Enum.GetValues(typeof(RelativeDateSelections)).Cast<RelativeDateSelections>()
                .Select(selection => new KeyValuePair<Tuple<DateTime, DateTime>, string>(Period(selection),
                    selection == RelativeDateSelections.Default ? All : DataItemOptionAttribute.GetCaption(selection).ToLower()));

        protected override string ValueText(Tuple<DateTime, DateTime> value)
        {
            if (NorlaniaTypeConverter.IsDateUnknown(value.Item1) && NorlaniaTypeConverter.IsDateUnknown(value.Item2)) return All;
            // A range equal to one of today's relative choices gets that choice's name; any other
            // range is shown as "from - to" in short Dutch dates.
            string named = GetChoices().Where(choice => Equals(choice.Key, value)).Select(choice => choice.Value).FirstOrDefault();
            return named ?? value.Item1.ToShortDutchDate() + " - " + value.Item2.ToShortDutchDate();
        }

        protected override void AddMenuItems(ContextMenu menu)
        {
            menu.MenuItems.Add(new MenuItem("Periode kiezen...", (sender, e) =>
            {
                var from = new InputBox { ValueType = FlatTextBoxType.Date, Question = "Vanaf welke datum?" };
                // Cancelling either question leaves the filter unchanged and raises nothing.
                if (from.ShowDialog() != DialogResult.OK) return;
                var to = new InputBox { ValueType = FlatTextBoxType.Date, Question = "Tot en met welke datum?" };
                if (to.ShowDialog() != DialogResult.OK) return;
                // The two answers are cast to DateTime and taken as the user's choice, which
                // raises FilterChanged.
                Choose(Tuple.Create((DateTime)from.Value, (DateTime)to.Value));
            }));
        }

        /// <summary>The state is the number of a relative range (so it moves on with today), or the ticks of two chosen dates.</summary>
        protected override string ToState(Tuple<DateTime, DateTime> value)
        {
            // A value equal to today's dates of a relative choice is saved as that choice's
            // number, so it moves with the date when read later; a hand-picked range that happens
            // to equal, say, this month is saved the same way, and NoPeriod is saved as Default.
            foreach (RelativeDateSelections selection in Enum.GetValues(typeof(RelativeDateSelections)))
                if (Equals(Period(selection), value)) return ((int)selection).ToString();
            // Otherwise both dates are saved as ticks joined by ';'.
            return value.Item1.Ticks + ";" + value.Item2.Ticks;
        }

        protected override Tuple<DateTime, DateTime> FromState(string state)
        {
            // Two tick numbers give the exact dates back; a single number of a defined
            // RelativeDateSelections value is recomputed against today; anything else, null
            // included, gives NoPeriod.
            string[] parts = (state ?? string.Empty).Split(';');
            if (parts.Length == 2 && long.TryParse(parts[0], out long from) && long.TryParse(parts[1], out long to))
                return Tuple.Create(new DateTime(from), new DateTime(to));
            return int.TryParse(state, out int number) && Enum.IsDefined(typeof(RelativeDateSelections), number)
                ? Period((RelativeDateSelections)number) : NoPeriod;
        }

        /// <summary>The dates of a range relative to today; Default is no period.</summary>
        public static Tuple<DateTime, DateTime> Period(RelativeDateSelections selection)
        {
            DateTime today = DateTime.Today;
            // DayOfWeek counts Sunday as 0, so (day + 6) % 7 is the number of days since Monday: a
            // Wednesday (3) gives 9 % 7 = 2 and a Sunday (0) gives 6, so weeks start on Monday.
            DateTime monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            DateTime firstOfMonth = new DateTime(today.Year, today.Month, 1);
            switch (selection)
            {
                case RelativeDateSelections.ThisYear: return Tuple.Create(new DateTime(today.Year, 1, 1), new DateTime(today.Year, 12, 31));
                case RelativeDateSelections.LastYear: return Tuple.Create(new DateTime(today.Year - 1, 1, 1), new DateTime(today.Year - 1, 12, 31));
                // The last day is the first of the next month minus one day; in February that is 1
                // March minus one, so 28 or 29 February.
                case RelativeDateSelections.ThisMonth: return Tuple.Create(firstOfMonth, firstOfMonth.AddMonths(1).AddDays(-1));
                // The previous month ends the day before the first of this month.
                case RelativeDateSelections.LastMonth: return Tuple.Create(firstOfMonth.AddMonths(-1), firstOfMonth.AddDays(-1));
                case RelativeDateSelections.NextMonth: return Tuple.Create(firstOfMonth.AddMonths(1), firstOfMonth.AddMonths(2).AddDays(-1));
                // Weeks run Monday through Sunday: this week is monday to monday + 6, last week is
                // the seven days before, next week is monday + 7 to monday + 13.
                case RelativeDateSelections.ThisWeek: return Tuple.Create(monday, monday.AddDays(6));
                case RelativeDateSelections.LastWeek: return Tuple.Create(monday.AddDays(-7), monday.AddDays(-1));
                case RelativeDateSelections.NextWeek: return Tuple.Create(monday.AddDays(7), monday.AddDays(13));
                case RelativeDateSelections.Today: return Tuple.Create(today, today);
                case RelativeDateSelections.Yesterday: return Tuple.Create(today.AddDays(-1), today.AddDays(-1));
                case RelativeDateSelections.Tomorrow: return Tuple.Create(today.AddDays(1), today.AddDays(1));
                // Default and any value not listed give NoPeriod.
                default: return NoPeriod;
            }
        }
    }
}
