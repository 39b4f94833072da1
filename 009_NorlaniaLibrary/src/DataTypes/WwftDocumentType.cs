namespace Norlania.Library.DataTypes
{
    /// <summary>Identity document kept for a client under the WWFT (Dutch anti-money-laundering act).</summary>
    public enum WwftDocumentType : byte
    {
        Passport = 0,
        DriversLicense = 1,
        IdentificationCard = 2,
        CocStatement = 3,
        CoArticles = 4,
    }
}
