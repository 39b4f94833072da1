namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects the contact persons of one relation; an empty id selects all.</summary>
    public class ContactPersonFilter : ClientRowsFilter
    {
        public ContactPersonFilter() : base("ContactPersonsClientGUID") { }
    }
}
