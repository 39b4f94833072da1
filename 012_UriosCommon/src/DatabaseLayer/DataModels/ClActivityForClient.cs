namespace UriosCommon.DatabaseLayer.DataModels
{
    /// <summary>Table and column names of ActivityForClient, the share of each client in an activity.</summary>
    public static class ClActivityForClient
    {
        public const string TABLENAME = "ActivityForClient";
        public const string GUID = "ActivityForClientGUID";
        public const string ACTIVITYGUID = "ActivityForClientActivityGUID";
        public const string CLIENTGUID = "ActivityForClientClientGUID";
        public const string PERCENTAGE = "ActivityForClientPercentage";
        public const string ISBILLED = "ActivityForClientIsBilled";
        public const string ISDELETED = "ActivityForClientIsDeleted";
    }
}
