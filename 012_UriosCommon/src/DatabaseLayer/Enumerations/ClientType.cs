namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// Kind of relation (ClientsType). Default means no type stored yet. A person and an organisation
    /// with one contact keep the person's name on the relation itself; an organisation with several
    /// contact persons (Organization, ContactPerson) keeps them in ContactPersons, and its case parties
    /// are named after the contact person.
    /// </summary>
    public enum ClientType
    {
        Default = 0,
        PrivatePerson = 1,
        OneContactPerson = 2,
        ManyContactPersons = 3,

        Person = PrivatePerson,
        NatuurlijkPersoon = PrivatePerson,
        Company = OneContactPerson,
        RechtspersoonMetDirecteur = OneContactPerson,
        Organization = ManyContactPersons,
        RechtspersoonMetContactpersoon = ManyContactPersons,
        Association = ManyContactPersons,
        ContactPerson = ManyContactPersons,
        CONTACTPERSON = ManyContactPersons,
    }
}
