namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// Kind of relation (ClientsType). Default means no type stored yet.
    /// </summary>
    public enum ClientType
    {
        Default = 0,
        PrivatePerson = 1,
        OneContactPerson = 2,
        ManyContactPersons = 3,
        ContactPerson = 4,

        Person = PrivatePerson,
        NatuurlijkPersoon = PrivatePerson,
        Company = OneContactPerson,
        Organization = OneContactPerson,
        RechtspersoonMetDirecteur = OneContactPerson,
        RechtspersoonMetContactpersoon = ManyContactPersons,
        Association = ManyContactPersons,
        CONTACTPERSON = ContactPerson,
    }
}
