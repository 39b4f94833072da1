namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Links of relations to cases (CaseForClient), by role.</summary>
    public class CaseClientList : EntityList<CaseClient>
    {
        public CaseClientList() : base("CaseForClient", true, "CaseForClientRole") { }
    }
}
