namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>The office's own case phases, ordered by number.</summary>
    public class PhaseList : EntityList<Phase>
    {
        public PhaseList() : base("Phases", true, "PhasesNumber") { }
    }
}
