/*
 * Stored insolvency statuses of an activity, plus an extension that maps each one to a Dutch label
 * for display.
 */
namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// Insolvency status of an activity (ActivitiesInsolvencyStatus). Canceled is never stored: it
    /// stands for a cancelled activity in reports.
    /// </summary>
    public enum ActivityInsolvencyStatus
    {
        /// <summary>
        /// Shown as "open".
        /// </summary>
        None = 0,
        ReflectionDrafted = 1,
        Requested = 2,
        Declared = 3,
        Case_Available = 4,
        Budget_Extra = 5,
        Canceled = 6,
    }

    public static class ActivityInsolvencyStatusExtensions
    {
        /// <summary>
        /// Any number outside 0 through 6, cast into the enum, falls to default; for example,
        /// (ActivityInsolvencyStatus)9 gives "onbekend".
        /// </summary>
        public static string ActivityInsolvencyStatusToString(this ActivityInsolvencyStatus status)
        {
            switch (status)
            {
                case ActivityInsolvencyStatus.None:
                    return "open";
                case ActivityInsolvencyStatus.ReflectionDrafted:
                    return "op verslag";
                case ActivityInsolvencyStatus.Requested:
                    return "verzocht";
                case ActivityInsolvencyStatus.Declared:
                    return "gedeclareerd";
                case ActivityInsolvencyStatus.Case_Available:
                    return "ten laste van boedel";
                case ActivityInsolvencyStatus.Budget_Extra:
                    return "pro deo";
                case ActivityInsolvencyStatus.Canceled:
                    // Canceled still gets a label even though it is never stored, so reports can
                    // name it.
                    return "geannuleerd";
                default:
                    return "onbekend";
            }
        }
    }
}
