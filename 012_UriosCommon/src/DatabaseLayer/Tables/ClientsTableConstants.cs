namespace UriosCommon.DatabaseLayer.Tables
{
    /// <summary>Names of the Clients table and the columns the reports read.</summary>
    public static class ClientsTableConstants
    {
        public const string TableName = "Clients";
        public const string GUIDColumnName = "ClientsGUID";
        public const string CompanyNameColumName = "ClientsCompanyName";
        public const string FirstnameColumnName = "ClientsFirstName";
        public const string LastnameColumName = "ClientsLastname";
    }
}
