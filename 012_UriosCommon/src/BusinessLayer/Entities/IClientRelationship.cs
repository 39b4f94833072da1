using Norlania.BusinessLogic;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A relation as party of a case: the relation and its link to the case.</summary>
    public interface IClientRelationship
    {
        Client Client { get; }
        CaseClient Relationship { get; }
        DataStatus Status { get; }
    }
}
