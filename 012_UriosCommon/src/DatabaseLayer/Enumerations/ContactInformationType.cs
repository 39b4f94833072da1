namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// Kind of a contact information row (ContactInformationType, a byte); the same values as
    /// Norlania.Library's ContactInformationTypeEnumeration, which the forms store.
    /// </summary>
    public enum ContactInformationType : byte
    {
        Phone = 0,
        Mobile = 1,
        Fax = 2,
        Email = 3,
    }
}
