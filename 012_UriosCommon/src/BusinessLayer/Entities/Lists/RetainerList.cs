namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Retainers that are not deleted, by date.</summary>
    public class RetainerList : EntityList<Retainer>
    {
        public RetainerList() : base("Retainers", true, "RetainersDate") { }
    }
}
