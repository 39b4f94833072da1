namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects the Wwft checks of one relation; an empty id selects all.</summary>
    public class ClientIdentificationFilter : ClientRowsFilter
    {
        public ClientIdentificationFilter() : base("ClientIdentificationsClientGUID") { }
    }
}
