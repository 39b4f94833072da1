/*
 * Constants for the Activities table and its column names, so queries name each column in one
 * place. Every column carries the table name as its prefix.
 */
namespace UriosCommon.DatabaseLayer.DataModels
{
    /// <summary>Table and column names of Activities (time entries).</summary>
    public static class ClActivity
    {
        public const string TABLENAME = "Activities";
        public const string GUID = "ActivitiesGUID";
        public const string ACTIVITIESCASEGUID = "ActivitiesCaseGUID";
        public const string ACTIVITIESLAWYERGUID = "ActivitiesLawyerGUID";
        /// <summary>
        /// Links the activity to a row of Tijdschrijfgroepen.
        /// </summary>
        public const string ACTIVITIESTIJDSCHRIJFGROEPGUID = "ActivitiesTijdschrijfgroepGUID";
        public const string ACTIVITIESDATE = "ActivitiesDate";
        public const string ACTIVITIESDESCRIPTION = "ActivitiesDescription";
        /// <summary>
        /// Summed as minutes by the case sum queries.
        /// </summary>
        public const string ACTIVITIESDURATION = "ActivitiesDuration";
        /// <summary>
        /// Multiplies the duration into billable minutes; for example, 60 minutes at factor 1.5
        /// counts as 90.
        /// </summary>
        public const string ACTIVITIESRATEFACTOR = "ActivitiesRateFactor";
        public const string ACTIVITIESISCANCELED = "ActivitiesIsCanceled";
        /// <summary>
        /// Used as 0 or 1 in arithmetic: (1-ActivitiesIsBilled) keeps only unbilled durations in a
        /// sum.
        /// </summary>
        public const string ACTIVITIESISBILLED = "ActivitiesIsBilled";
        public const string ACTIVITIESISDELETED = "ActivitiesIsDeleted";
        public const string ACTIVITIESDISTANCE = "ActivitiesDistance";
        public const string ACTIVITIESDESTINATION = "ActivitiesDestination";
        public const string ACTIVITIESMEMO = "ActivitiesMemo";
        public const string ACTIVITIESDAYORDER = "ActivitiesDayOrder";
        /// <summary>
        /// Holds the numbers of ActivityInsolvencyStatus.
        /// </summary>
        public const string ACTIVITIESINSOLVENCYSTATUS = "ActivitiesInsolvencyStatus";
    }
}
