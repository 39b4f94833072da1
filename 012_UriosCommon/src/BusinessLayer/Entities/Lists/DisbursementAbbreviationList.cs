namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>The disbursement abbreviations that are not deleted, by code.</summary>
    public class DisbursementAbbreviationList : EntityList<DisbursementAbbreviation>
    {
        public DisbursementAbbreviationList() : base("DisbursementAbbreviations", true, "DisbursementAbbreviationsCode") { }
    }
}
