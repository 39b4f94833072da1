namespace UriosCommon.BusinessLayer
{
    public partial class Configuration
    {
        /// <summary>
        /// Whether employees work in each other's cases (setting Collaboration, default 2).
        /// </summary>
        public enum Collaboration
        {
            No = 0,
            Yes = 1,
            YesWarnIfWorkingTogetherInEachOthersCases = 2,
            YesWorkingTogetherHappensOften = 3,

            Solo = No,
            OnlyDossiersBetweenEmployees = No,
            Collaborative = YesWarnIfWorkingTogetherInEachOthersCases,
            Full = YesWorkingTogetherHappensOften,
        }
    }
}
