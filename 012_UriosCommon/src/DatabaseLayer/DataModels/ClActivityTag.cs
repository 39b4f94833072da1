namespace UriosCommon.DatabaseLayer.DataModels
{
    /// <summary>Table and column names of ActivityTags, the labels set on activities.</summary>
    public static class ClActivityTag
    {
        public const string TABLENAME = "ActivityTags";
        public const string GUID = "ActivityTagsGUID";
        public const string ACTIVITYGUID = "ActivityTagsActivityGUID";
        public const string TAGGUID = "ActivityTagsTagGUID";
        public const string ISDELETED = "ActivityTagsIsDeleted";
    }
}
