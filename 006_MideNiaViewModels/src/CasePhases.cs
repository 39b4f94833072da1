using UriosCommon.DatabaseLayer.Enumerations;

namespace MideNia.ViewModels
{
    /// <summary>The built-in case phases (CasesPhase) under the add-in's names.</summary>
    public enum CasePhases
    {
        eActive = CasePhase.Active,
        eOnHold = CasePhase.OnHold,
        eArchive = CasePhase.Archived,
    }
}
