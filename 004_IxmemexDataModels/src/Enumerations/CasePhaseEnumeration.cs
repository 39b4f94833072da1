using UriosCommon.DatabaseLayer.Enumerations;

namespace Ixmemex.DataModels.Enumerations
{
    /// <summary>The built-in case phases under their older names.</summary>
    public static class CasePhaseEnumeration
    {
        public const CasePhase Active = CasePhase.Active;
        public const CasePhase OnHold = CasePhase.OnHold;
        public const CasePhase Archive = CasePhase.Archived;
    }
}
