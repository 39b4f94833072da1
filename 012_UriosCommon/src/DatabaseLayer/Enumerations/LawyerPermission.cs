/*
 * Five stored rights levels, numbered 0 to 4, followed by alias names that each reuse one of those
 * numbers.
 */
namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// User rights level of an employee. A stored -1 is read as all rights. The aliases are other
    /// names used for the same level.
    /// </summary>
    public enum LawyerPermission
    {
        /// <summary>
        /// These numbers are what the database holds, so renumbering a level changes how every
        /// stored employee row is read.
        /// </summary>
        AllRights = 0,
        ActivitiesDisbursementsAndFullAgenda = 1,
        OnlyActivities = 2,
        ActivitiesDisbursementsAndFullAgendaAndViewAllHours = 3,
        AllPermissionOwnInvoicesReminders = 4,

        /// <summary>
        /// Each alias is the same number as its level, so comparisons treat them alike; a switch
        /// cannot list an alias and its level as separate cases, and ToString of a shared value may
        /// give any of its names.
        /// </summary>
        Full = AllRights,
        FullyAllowed = AllRights,
        Admin = AllRights,
        Administrator = AllRights,
        UberAdmin = AllRights,
        Beheerder = AllRights,
        Edit = AllRights,
        LimitedInsight = AllRights,
        Lawyer = ActivitiesDisbursementsAndFullAgenda,
        Regular = ActivitiesDisbursementsAndFullAgenda,
        Parttime = ActivitiesDisbursementsAndFullAgenda,
        UserOnly = OnlyActivities,
        LawyerAssistant = OnlyActivities,
        Trainee = OnlyActivities,
        Employee = OnlyActivities,
        Advocaat = OnlyActivities,
        Supervisor = ActivitiesDisbursementsAndFullAgendaAndViewAllHours,
        Secretariaat = ActivitiesDisbursementsAndFullAgendaAndViewAllHours,
        GEBRUIKER = ActivitiesDisbursementsAndFullAgendaAndViewAllHours,
        Artsrechtsjurist = ActivitiesDisbursementsAndFullAgendaAndViewAllHours,
        Fysiotherapeut = ActivitiesDisbursementsAndFullAgendaAndViewAllHours,
        MiddelbareManagement = ActivitiesDisbursementsAndFullAgendaAndViewAllHours,
        OnlyOwnCases = AllPermissionOwnInvoicesReminders,
        CRUD = AllPermissionOwnInvoicesReminders,
        AllCases = AllPermissionOwnInvoicesReminders,
        Student = AllPermissionOwnInvoicesReminders,
        Ownlines = AllPermissionOwnInvoicesReminders,
    }
}
