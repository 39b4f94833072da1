namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A client's share in an activity (table ActivityForClient).</summary>
    public class ActivityClient : ItemClient
    {
        protected override string Table => "ActivityForClient";
        protected override string ItemName => "Activity";
    }
}
