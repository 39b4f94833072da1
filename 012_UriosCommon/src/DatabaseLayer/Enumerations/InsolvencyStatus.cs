namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// Named stages of <see cref="ActivityInsolvencyStatus"/> used in comparisons and filters.
    /// </summary>
    public static class InsolvencyStatus
    {
        public const ActivityInsolvencyStatus Registered = ActivityInsolvencyStatus.None;
        public const ActivityInsolvencyStatus Requested = ActivityInsolvencyStatus.Requested;
        public const ActivityInsolvencyStatus ToBeBilledFromEstate = ActivityInsolvencyStatus.Case_Available;
        public const ActivityInsolvencyStatus ToBeBilledProDeo = ActivityInsolvencyStatus.Budget_Extra;
    }
}
