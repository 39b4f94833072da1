/*
 * Holds an agenda item row of Deadlines with date, optional start time, duration, type, texts and
 * links to a case and an employee. The Case and Employee objects are created lazily from their ids
 * and cached until the id changes or the row is reread. Date and start time are kept apart: only
 * the date part of Date and the time of day of StartTime are written. Tags go through one TagLinks
 * object shared by all items.
 */
using System;
using System.Collections.Generic;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// An agenda item (table Deadlines): an appointment or deadline of an employee, on a date with
    /// an optional start time and expected duration in minutes, optionally for a case.
    /// </summary>
    public class Deadline : BusinessObject, ITaggable
    {
        private Guid _caseId;
        private Guid _employeeId;
        private Case _case;
        private Employee _employee;

        /// <summary>
        /// One static instance for all agenda items, keyed by each item's Id.
        /// </summary>
        private static readonly TagLinks Tags = new TagLinks("DeadlineTags", "Deadline");

        public Deadline() { }

        public Deadline(Guid id) : base(id) { }

        protected override string Table => "Deadlines";
        protected override bool SoftDelete => true;

        public DateTime Date { get; set; } = DateTime.Today;

        /// <summary>The start time (its time of day counts); DateTime.MinValue when the item has none.</summary>
        public DateTime StartTime { get; set; } = DateTime.MinValue;

        public int ExpectedDuration { get; set; }
        public AgendaType Type { get; set; } = AgendaType.Unknown;
        public string Description { get; set; } = string.Empty;
        public string Memo { get; set; } = string.Empty;
        public bool IsFinished { get; set; }

        public Guid CaseId
        {
            get { return _caseId; }
            set
            {
                // A different id drops the cached object so Case builds one for the new id;
                // setting the same id keeps it.
                if (value != _caseId) _case = null;
                _caseId = value;
            }
        }

        public Guid EmployeeId
        {
            get { return _employeeId; }
            set
            {
                if (value != _employeeId) _employee = null;
                _employeeId = value;
            }
        }

        /// <summary>
        /// Null for an empty id; otherwise built on first access and reused.
        /// </summary>
        public Case Case => _caseId == Guid.Empty ? null : _case ?? (_case = new Case(_caseId));
        public Employee Employee => _employeeId == Guid.Empty ? null : _employee ?? (_employee = new Employee(_employeeId));

        /// <summary>
        /// A start time at exactly midnight counts as no start time, since its time of day is zero.
        /// </summary>
        public bool HasStartTime => StartTime.TimeOfDay.Ticks > 0;

        /// <summary>
        /// Example: a start time of 14:30 with ExpectedDuration 90 gives 16:00.
        /// </summary>
        public DateTime EndTime => StartTime.AddMinutes(ExpectedDuration);

        /// <summary>For lists: "di 3 jan 2023 14:30 Zitting", without a time when the item has none.</summary>
        public string DateTimeAndDescription =>
            StringTools.JoinSkipEmpty(" ", Date.ToShortDutchDate(), HasStartTime ? StartTime.ToString("HH:mm") : string.Empty, Description);

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            // Only the date part is kept, and the ids go to the fields rather than the setters, so
            // the caches are reset explicitly below.
            Date = cmd.GetDateTime("DeadlinesDate").Date;
            StartTime = cmd.GetDateTime("DeadlinesStartTime");
            ExpectedDuration = cmd.GetInteger("DeadlinesExpectedDuration");
            Type = (AgendaType)cmd.GetInteger("DeadlinesType");
            Description = cmd.GetString("DeadlinesDescription");
            Memo = cmd.GetString("DeadlinesMemo");
            IsFinished = cmd.GetBoolean("DeadlinesIsFinished");
            _caseId = cmd.GetGuid("DeadlinesCaseGUID");
            _employeeId = cmd.GetGuid("DeadlinesEmployeeGUID");
            _case = null;
            _employee = null;
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue("DeadlinesDate", Date.Date);
            // Only the time of day is stored, or null when there is none.
            cmd.AddValue("DeadlinesStartTime", HasStartTime ? (object)StartTime.TimeOfDay : null);
            cmd.AddValue("DeadlinesExpectedDuration", ExpectedDuration);
            cmd.AddValue("DeadlinesType", (int)Type);
            cmd.AddValue("DeadlinesDescription", Description);
            cmd.AddValue("DeadlinesMemo", Memo);
            cmd.AddValue("DeadlinesIsFinished", IsFinished);
            // Empty ids are stored as null.
            cmd.AddValue("DeadlinesCaseGUID", CaseId == Guid.Empty ? (object)null : CaseId);
            cmd.AddValue("DeadlinesEmployeeGUID", EmployeeId == Guid.Empty ? (object)null : EmployeeId);
            // Each write marks the row as not deleted.
            cmd.AddValue("DeadlinesIsDeleted", false);
        }

        public override DataValidation Validate()
        {
            var validation = base.Validate();
            // A date, a description and a non-negative duration are required.
            if (NorlaniaTypeConverter.IsDateUnknown(Date))
                validation.AddMessage("U heeft geen datum ingegeven.", DataValidationEnumeration.Error);
            if (string.IsNullOrWhiteSpace(Description))
                validation.AddMessage("U heeft geen omschrijving ingegeven.", DataValidationEnumeration.Error);
            if (ExpectedDuration < 0)
                validation.AddMessage("De verwachte tijdsduur kan niet negatief zijn.", DataValidationEnumeration.Error);
            return validation;
        }

        public DataValidation DeleteValidation()
        {
            // Asks a yes/no question before deleting, with ShowDoYouWantToContinueQuestion
            // switched off.
            var validation = new DataValidation { ShowDoYouWantToContinueQuestion = false };
            validation.AddMessage("Weet u zeker dat u het agenda-item '" + Description + "' wilt verwijderen?", DataValidationEnumeration.Question);
            return validation;
        }

        /// <summary>
        /// Deletes by id through a new instance; SoftDelete is true for this table.
        /// </summary>
        public static void Delete(Guid id) => new Deadline(id).Delete();

        public void AddTag(Tag tag) => Tags.Add(Id, tag);
        public void RemoveTag(Tag tag) => Tags.Remove(Id, tag);
        public IEnumerable<Tag> GetAllTags() => Tags.GetAll(Id);
    }
}
