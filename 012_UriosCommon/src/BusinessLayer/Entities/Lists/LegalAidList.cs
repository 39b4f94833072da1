namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Legal aids ordered by application date.</summary>
    public class LegalAidList : EntityList<LegalAid>
    {
        public LegalAidList() : base("LegalAid", true, "LegalAidApplicationDate") { }
    }
}
