namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>The deadline abbreviations that are not deleted, by code.</summary>
    public class DeadlineAbbreviationList : EntityList<DeadlineAbbreviation>
    {
        public DeadlineAbbreviationList() : base("DeadlineAbbreviations", true, "DeadlineAbbreviationsCode") { }
    }
}
