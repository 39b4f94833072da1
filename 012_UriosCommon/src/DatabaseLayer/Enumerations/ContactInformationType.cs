namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// Kind of a contact information row, stored as a byte.
    /// </summary>
    public enum ContactInformationType : byte
    {
        Phone = 0,
        Mobile = 1,
        Email = 2,
    }
}
