/*
 * Pairs a contact value with the name of its contact person as an immutable value that compares
 * equal by both strings, so duplicates can be detected and the pair shown as text.
 */
using System;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A phone number or e-mail address with the name of the contact person it belongs to; empty for the relation's own.</summary>
    public class ContactInformationWithContactPerson : IEquatable<ContactInformationWithContactPerson>
    {
        public ContactInformationWithContactPerson(string contactInformation, string contactPersonName)
        {
            // Nulls become empty strings, so Equals, GetHashCode and ToString never meet a null,
            // and a null name equals an empty one.
            ContactInformation = contactInformation ?? string.Empty;
            ContactPersonName = contactPersonName ?? string.Empty;
        }

        public string ContactInformation { get; }
        public string ContactPersonName { get; }

        public bool Equals(ContactInformationWithContactPerson other)
        {
            return other != null && ContactInformation == other.ContactInformation && ContactPersonName == other.ContactPersonName;
        }

        public override bool Equals(object obj) => Equals(obj as ContactInformationWithContactPerson);

        public override int GetHashCode() => ContactInformation.GetHashCode() ^ ContactPersonName.GetHashCode();

        public override string ToString()
        {
            // With no person name only the value is shown; otherwise "value (name)".
            return string.IsNullOrEmpty(ContactPersonName) ? ContactInformation : ContactInformation + " (" + ContactPersonName + ")";
        }
    }
}
