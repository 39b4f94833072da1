namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Wwft checks of relations that are not deleted, by kind and date.</summary>
    public class ClientIdentificationList : EntityList<ClientIdentification>
    {
        public ClientIdentificationList() : base("ClientIdentifications", true, "ClientIdentificationsType", "ClientIdentificationsDate") { }
    }
}
