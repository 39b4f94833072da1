namespace UriosCommon.DatabaseLayer.DataModels
{
    /// <summary>Table and column names of Tijdschrijfgroepen, the time-registration groups of insolvency cases.</summary>
    public static class ClTijdschrijfgroep
    {
        public const string TABLENAME = "Tijdschrijfgroepen";
        public const string GUID = "TijdschrijfgroepenGUID";
        public const string TIJDSCHRIJFGROEPENABBREVIATION = "TijdschrijfgroepenAbbreviation";
        public const string TIJDSCHRIJFGROEPENNAME = "TijdschrijfgroepenName";
        public const string TIJDSCHRIJFGROEPENISDELETED = "TijdschrijfgroepenIsDeleted";
    }
}
