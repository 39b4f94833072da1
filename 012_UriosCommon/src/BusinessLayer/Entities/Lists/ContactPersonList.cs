namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Contact persons that are not deleted, by business unit and surname.</summary>
    public class ContactPersonList : EntityList<ContactPerson>
    {
        public ContactPersonList() : base("ContactPersons", true, "ContactPersonsBusinessUnit", "ContactPersonsLastname") { }
    }
}
