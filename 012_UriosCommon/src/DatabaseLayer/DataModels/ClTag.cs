/*
 * Constants for the Tags table and its column names, each prefixed with the table name.
 */
namespace UriosCommon.DatabaseLayer.DataModels
{
    /// <summary>Table and column names of Tags (labels).</summary>
    public static class ClTag
    {
        public const string TABLENAME = "Tags";
        public const string GUID = "TagsGUID";
        public const string TAGSCODE = "TagsCode";
        public const string TAGSCOLOR = "TagsColor";
        public const string TAGSISDELETED = "TagsIsDeleted";
    }
}
