namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// How a letter or invoice was sent, as stored with it.
    /// </summary>
    public enum SendingMethodType
    {
        OP_PAPIER = 0,
        OPGESLAGEN_ALS_PDF = 1,
        PER_EMAIL = 2,
        PER_EMAIL_NAAR_ECONNECT = 3,
        PER_EMAIL_NAAR_TYMETRIX = 4,
    }
}
