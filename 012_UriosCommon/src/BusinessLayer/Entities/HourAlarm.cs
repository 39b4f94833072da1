using System;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>An hour alarm of a case (table TimeReminders): a message once the hours or the net fees since StartDate pass a limit.</summary>
    public class HourAlarm : BusinessObject
    {
        public HourAlarm() { }

        public HourAlarm(Guid id) : base(id) { }

        protected override string Table => "TimeReminders";

        protected override bool SoftDelete => true;

        public Guid CaseId { get; set; }
        public string Message { get; set; } = string.Empty;
        /// <summary>The limit in hours; 0 when the alarm is on fees.</summary>
        public decimal Hours { get; set; }
        /// <summary>The limit in net fees; used when no hours are set.</summary>
        public decimal Salary { get; set; }
        public DateTime StartDate { get; set; } = NorlaniaTypeConverter.DateUnknown;
        public bool IsShown { get; set; }

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            CaseId = cmd.GetGuid("TimeRemindersCaseGUID");
            Message = cmd.GetString("TimeRemindersMessage");
            Hours = cmd.GetDecimal("TimeRemindersBeepHours");
            Salary = cmd.GetDecimal("TimeRemindersBeepSalary");
            StartDate = cmd.GetDateTime("TimeRemindersStartDate");
            IsShown = cmd.GetBoolean("TimeRemindersIsShown");
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue("TimeRemindersCaseGUID", CaseId);
            cmd.AddValue("TimeRemindersMessage", DbValue.Text(Message));
            cmd.AddValue("TimeRemindersBeepHours", Hours);
            cmd.AddValue("TimeRemindersBeepSalary", Salary);
            cmd.AddValue("TimeRemindersStartDate", DbValue.Of(StartDate));
            cmd.AddValue("TimeRemindersIsShown", IsShown);
        }
    }
}
