namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Hour alarms that are not deleted, by start date.</summary>
    public class HourAlarmList : EntityList<HourAlarm>
    {
        public HourAlarmList() : base("TimeReminders", true, "TimeRemindersStartDate") { }
    }
}
