namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A client's share in a disbursement (table DisbursementForClient).</summary>
    public class DisbursementClient : ItemClient
    {
        protected override string Table => "DisbursementForClient";
        protected override string ItemName => "Disbursement";
    }
}
