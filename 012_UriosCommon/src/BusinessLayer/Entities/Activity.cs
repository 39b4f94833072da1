/*
 * Maps one row of Activities onto an entity, adding employee, duration, factor and travel fields
 * to what the shared base reads and writes. The employee is loaded lazily and cached until its id
 * changes. Validate and DeleteValidation extend the base checks. Save gives a new entry the next
 * day order for its employee and date before the base writes the row.
 */
using System;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// A time entry (tijdregel, table Activities): minutes spent by an employee on a case, billed at
    /// Factor times the duration. Within a day, entries keep the order in which they were entered.
    /// </summary>
    public class Activity : ActivityOrDisbursement<ActivityClient>, IActivity
    {
        /// <summary>Stands for "no activity", e.g. the first activity of a case without any.</summary>
        public static readonly Activity Undefined = new Activity();

        private Guid _employeeId;
        private Employee _employee;

        public Activity() { }

        public Activity(Guid id) : base(id) { }

        protected override string Table => "Activities";
        protected override string Noun => "tijdregel";
        protected override TagLinks Tags => TagLinksOfActivities;

        private static readonly TagLinks TagLinksOfActivities = new TagLinks("ActivityTags", "Activity");

        public Guid EmployeeId
        {
            get { return _employeeId; }
            set
            {
                // Only a real change of id drops the cached employee, so setting the same id again
                // keeps it.
                if (value != _employeeId) _employee = null;
                _employeeId = value;
            }
        }

        /// <summary>
        /// An empty id gives null; otherwise the first read builds the Employee and later reads
        /// reuse it.
        /// </summary>
        public Employee Employee => _employeeId == Guid.Empty ? null : _employee ?? (_employee = new Employee(_employeeId));

        public int Duration { get; set; }
        /// <summary>
        /// Defaults to 1.0 so a new entry bills its whole duration. BillableDuration multiplies and
        /// rounds halves away from zero: 50 minutes at 1.25 is 62.5, which gives 63.
        /// </summary>
        public decimal Factor { get; set; } = 1.0M;
        public Guid TijdschrijfgroepId { get; set; }
        public string Memo { get; set; } = string.Empty;
        public string Destination { get; set; } = string.Empty;
        public int Distance { get; set; }
        public int DayOrder { get; set; }
        public ActivityInsolvencyStatus InsolvencyStatus { get; set; }

        /// <summary>The billable minutes: the duration times the factor, rounded to whole minutes.</summary>
        public int BillableDuration => (int)Math.Round(Duration * Factor, MidpointRounding.AwayFromZero);

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            base.ReadFields(cmd);
            // Writes the field rather than the property and clears the cache explicitly, so
            // rereading a row never keeps the employee of the previous id.
            _employeeId = cmd.GetGuid("ActivitiesLawyerGUID");
            _employee = null;
            Duration = cmd.GetInteger("ActivitiesDuration");
            Factor = cmd.GetDecimal("ActivitiesRateFactor");
            TijdschrijfgroepId = cmd.GetGuid("ActivitiesTijdschrijfgroepGUID");
            Memo = cmd.GetString("ActivitiesMemo");
            Destination = cmd.GetString("ActivitiesDestination");
            Distance = cmd.GetInteger("ActivitiesDistance");
            DayOrder = cmd.GetInteger("ActivitiesDayOrder");
            InsolvencyStatus = (ActivityInsolvencyStatus)cmd.GetInteger("ActivitiesInsolvencyStatus");
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            base.WriteFields(cmd);
            cmd.AddValue("ActivitiesLawyerGUID", EmployeeId);
            cmd.AddValue("ActivitiesDuration", Duration);
            cmd.AddValue("ActivitiesRateFactor", Factor);
            // An empty group is stored as NULL, while the employee id is written as is; Validate
            // refuses an empty employee id.
            cmd.AddValue("ActivitiesTijdschrijfgroepGUID", TijdschrijfgroepId == Guid.Empty ? (object)null : TijdschrijfgroepId);
            cmd.AddValue("ActivitiesMemo", Memo);
            cmd.AddValue("ActivitiesDestination", Destination);
            cmd.AddValue("ActivitiesDistance", Distance);
            cmd.AddValue("ActivitiesDayOrder", DayOrder);
            cmd.AddValue("ActivitiesInsolvencyStatus", (int)InsolvencyStatus);
        }

        public override DataValidation Validate()
        {
            var validation = base.Validate();
            if (EmployeeId == Guid.Empty)
                validation.AddMessage("U heeft geen medewerker geselecteerd.", DataValidationEnumeration.Error);
            // A zero duration is a warning, not an error, and a zero factor passes; only negative
            // values are errors.
            if (Duration < 0)
                validation.AddMessage("De tijdsduur kan niet negatief zijn.", DataValidationEnumeration.Error);
            else if (Duration == 0)
                validation.AddMessage("U heeft geen tijdsduur ingegeven.", DataValidationEnumeration.Warning);
            if (Factor < 0)
                validation.AddMessage("De factor kan niet negatief zijn.", DataValidationEnumeration.Error);
            return validation;
        }

        /// <summary>A new entry goes last of its employee's entries of that day.</summary>
        public override void Save()
        {
            // Only a new entry is numbered, so an update keeps its DayOrder even if its employee
            // or date changed. The maximum is taken over non-deleted entries of the same employee
            // on the same calendar day, so orders 1, 2 and 3 give 4. If the last entry has been
            // deleted, its number is handed out again.
            if (IsNew)
            {
                using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
                {
                    cmd.TableName = "Activities";
                    cmd.AddMax("ActivitiesDayOrder");
                    cmd.Where.AddWhere("ActivitiesLawyerGUID", EmployeeId);
                    cmd.Where.AddWhere("ActivitiesDate", Date.Date);
                    cmd.Where.AddWhere("ActivitiesIsDeleted", false);
                    DayOrder = cmd.ReadScalarAsInteger() + 1;
                }
            }
            base.Save();
        }

        /// <summary>
        /// Besides billed entries, insolvency entries that already went past registration (asked
        /// for, declared) can't be deleted.
        /// </summary>
        public override DataValidation DeleteValidation()
        {
            // The check applies only to an unbilled entry on an insolvency case whose status is
            // ordered above None. A null Case skips it, and billed entries fall through to the
            // base check.
            if (!IsBilled && InsolvencyStatus > ActivityInsolvencyStatus.None && Case?.CaseType == CaseType.Insolvency)
            {
                var validation = new DataValidation();
                validation.AddMessage("Voor deze tijdregel is al salaris verzocht; hij kan daarom niet worden verwijderd.", DataValidationEnumeration.Error);
                return validation;
            }
            return base.DeleteValidation();
        }

        /// <summary>
        /// Builds an Activity from the id alone and deletes it through the instance method.
        /// </summary>
        public static void Delete(Guid id) => new Activity(id).Delete();
    }
}
