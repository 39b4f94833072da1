namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>The activity abbreviations that are not deleted, by code.</summary>
    public class ActivityAbbreviationList : EntityList<ActivityAbbreviation>
    {
        public ActivityAbbreviationList() : base("ActivityAbbreviations", true, "ActivityAbbreviationsCode") { }
    }
}
