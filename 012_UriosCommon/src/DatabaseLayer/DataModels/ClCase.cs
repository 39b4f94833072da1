namespace UriosCommon.DatabaseLayer.DataModels
{
    /// <summary>Table and column names of Cases as the activity readers use them.</summary>
    public static class ClCase
    {
        public const string TABLENAME = "Cases";
        public const string GUID = "CasesGUID";
        public const string CASESNUMBER = "CasesNumber";
        public const string CASESNAME = "CasesName";
        public const string CASESTYPE = "CasesType";
        public const string CASESPHASE = "CasesPhase";
    }
}
