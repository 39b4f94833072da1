/*
 * Maps a case phase, given as a CasePhase or as its stored int, to a Dutch label.
 */
namespace UriosCommon.DatabaseLayer.Enumerations
{
    public static class CaseEnums
    {
        /// <summary>
        /// The int is cast without a check. User-defined phase numbers above Archived fall to
        /// default; for example, 3 gives "onbekend".
        /// </summary>
        public static string CasePhaseToString(int phase) => CasePhaseToString((CasePhase)phase);

        public static string CasePhaseToString(this CasePhase phase)
        {
            switch (phase)
            {
                case CasePhase.Any:
                    return "alle";
                case CasePhase.Active:
                    return "actief";
                case CasePhase.OnHold:
                    return "slapend";
                case CasePhase.Archived:
                    return "gearchiveerd";
                default:
                    return "onbekend";
            }
        }
    }
}
