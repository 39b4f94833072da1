namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// Built-in phases of a case (CasesPhase). Numbers above Archived are user-defined phases.
    /// Any (-1) stands for "no phase filter".
    /// </summary>
    public enum CasePhase
    {
        Any = -1,
        Active = 0,
        OnHold = 1,
        Archived = 2,

        All = Any,
        Open = Active,
        None = Active,
        Invoiceable = Active,
        Archive = Archived,
        Archief = Archived,
        Closed = Archived,
        Finished = Archived,
        Ready = Archived,
        Case = Archived,
    }
}
