namespace UriosCommon.BusinessLayer
{
    public partial class Configuration
    {
        /// <summary>
        /// Whether billable time is a factor on the duration or entered as a time of its own
        /// (setting ActivityBillableTimeUnit).
        /// </summary>
        public enum TimeBillableUnit
        {
            Factor = 0,
            Time = 1,

            Duration = Factor,
            Minute = Factor,
            BillableTime = Time,
            Billable = Time,
            BilableTimeAndFactor = Time,
            DurationFactor = Time,
        }
    }
}
