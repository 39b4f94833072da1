/*
 * Holds a relation's contact person as a row of ContactPersons, with its own contact rows and its
 * links to the relation's cases. Name parts, sex and the owning relation are read and written
 * field by field through the base class. Contact information is loaded lazily into a ContactRows
 * on first use and written after the person row on Save. Case links are read from CaseForClient
 * directly, while changes to them are only recorded by SaveCasesForClient and applied by the next
 * Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// A contact person of a relation (table ContactPersons), with contact information of its own;
    /// a case party of the relation can be handled through one of them (CaseForClientContactPersonGUID).
    /// </summary>
    public class ContactPerson : BusinessObject
    {
        /// <summary>
        /// Null until contact information is first touched or handed in by SetContacts; ReadFields
        /// resets it so reloaded data is read afresh.
        /// </summary>
        private ContactRows _contactRows;
        /// <summary>
        /// Pending case ids from SaveCasesForClient; null means no case-link change is waiting for
        /// Save.
        /// </summary>
        private List<Guid> _caseIdsToLink;
        private Guid _caseLinkClientId;

        public ContactPerson()
        {
            // A new person gets its id at once, so contact rows added before the first Save
            // already carry it.
            Id = Guid.NewGuid();
        }

        public ContactPerson(Guid id) : base(id) { }

        public Guid ClientId { get; set; }
        public string BusinessUnit { get; set; } = string.Empty;
        public string Initials { get; set; } = string.Empty;
        public string FirstName { get; set; } = string.Empty;
        public string CallName { get; set; } = string.Empty;
        public string SurnamePrefix { get; set; } = string.Empty;
        public string Surname { get; set; } = string.Empty;
        public int Sex { get; set; }

        protected override string Table => "ContactPersons";
        protected override bool SoftDelete => true;

        public Gender Gender => Gender.GetByDbValue(Sex);

        public bool IsMale
        {
            get => Sex == Gender.Male.DbValue;
            set => Sex = Gender.Male.Tick(Sex, value);
        }

        public bool IsFemale
        {
            get => Sex == Gender.Female.DbValue;
            set => Sex = Gender.Female.Tick(Sex, value);
        }

        public bool UnknownGender
        {
            // True for any Sex value other than the male and female ones, not only for the unknown
            // one.
            get => !IsMale && !IsFemale;
            set => Sex = Gender.Unknown.Tick(Sex, value);
        }

        /// <summary>Call name (or initials, or first name), prefix and surname.</summary>
        public string FullNameWithoutBusinessUnit => StringTools.JoinSkipEmpty(" ", PersonName.Given(CallName, Initials, FirstName), SurnamePrefix, Surname);

        /// <summary>"Name (business unit)", or whichever of the two is filled in.</summary>
        public string FullName
        {
            get
            {
                string name = FullNameWithoutBusinessUnit;
                // A unit that is blank or whitespace only leaves just the name, which may itself
                // be empty.
                if (string.IsNullOrWhiteSpace(BusinessUnit))
                    return name;
                return string.IsNullOrWhiteSpace(name) ? BusinessUnit : name + " (" + BusinessUnit + ")";
            }
        }

        public override string ToString() => FullName;

        /// <summary>
        /// An unsaved person has no stored rows, so the list starts empty without a query; a saved
        /// one reads its rows by ContactInformationContactPersonGUID.
        /// </summary>
        private ContactRows ContactRows => _contactRows ?? (_contactRows = new ContactRows("ContactInformationContactPersonGUID", Id, !IsNew));

        public IEnumerable<Client.Contact> GetAllContact() => ContactRows.All;

        internal void SetContacts(IEnumerable<Client.Contact> contacts)
        {
            // Takes rows read in bulk by ContactRows.ReadMany, so many persons need not run one
            // query each; any unsaved changes in the old rows are discarded.
            _contactRows = new ContactRows("ContactInformationContactPersonGUID", Id, contacts);
        }

        public Guid AddContact(ContactInformationTypeEnumeration type, string value) => ContactRows.Add(type, value);

        public void UpdateContact(Guid id, ContactInformationTypeEnumeration type, string value) => ContactRows.Update(id, type, value);

        public void RemoveContact(Guid id) => ContactRows.Remove(id);

        /// <summary>
        /// Blank values are skipped, and the list is a snapshot taken now.
        /// </summary>
        public IEnumerable<string> GetAllEmailAddresses() => ContactRows.OfTypes(ContactInformationTypeEnumeration.Email).ToList();

        /// <summary>
        /// Unlike GetAllEmailAddresses this is a lazy query over the live rows, evaluated only when
        /// enumerated.
        /// </summary>
        internal IEnumerable<string> ContactOfTypes(params ContactInformationTypeEnumeration[] types) => ContactRows.OfTypes(types);

        /// <summary>The cases in which the relation is handled through this contact person.</summary>
        public IEnumerable<Guid> GetCaseIdsForClient(Guid clientId)
        {
            // Reads the stored links only; ids given to SaveCasesForClient show up here after the
            // next Save.
            var caseIds = new List<Guid>();
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "CaseForClient";
                cmd.AddField("CaseForClientCaseGUID");
                cmd.Where.AddWhere("CaseForClientClientGUID", clientId);
                cmd.Where.AddWhere("CaseForClientContactPersonGUID", Id);
                cmd.Where.AddWhere("CaseForClientIsDeleted", false);
                cmd.Execute();
                while (cmd.Read())
                    caseIds.Add(cmd.GetGuid("CaseForClientCaseGUID"));
            }
            return caseIds;
        }

        /// <summary>
        /// On the next Save, the relation is handled through this contact person in exactly these of
        /// its cases: links to other cases that name this person lose it.
        /// </summary>
        public void SaveCasesForClient(Guid clientId, List<Guid> caseIds)
        {
            _caseLinkClientId = clientId;
            // The list is copied, so later changes to the caller's list do not affect the save;
            // null is taken as an empty list.
            _caseIdsToLink = caseIds?.ToList() ?? new List<Guid>();
        }

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            ClientId = cmd.GetGuid("ContactPersonsClientGUID");
            BusinessUnit = cmd.GetString("ContactPersonsBusinessUnit");
            Initials = cmd.GetString("ContactPersonsInitials");
            FirstName = cmd.GetString("ContactPersonsFirstName");
            CallName = cmd.GetString("ContactPersonsCallName");
            SurnamePrefix = cmd.GetString("ContactPersonsLastnamePrefix");
            Surname = cmd.GetString("ContactPersonsLastname");
            Sex = cmd.GetInteger("ContactPersonsSex");
            // Drops cached contact rows so the next access reads them for the reloaded person.
            _contactRows = null;
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue("ContactPersonsClientGUID", DbValue.Of(ClientId));
            cmd.AddValue("ContactPersonsBusinessUnit", DbValue.Text(BusinessUnit));
            cmd.AddValue("ContactPersonsInitials", DbValue.Text(Initials));
            cmd.AddValue("ContactPersonsFirstName", DbValue.Text(FirstName));
            cmd.AddValue("ContactPersonsCallName", DbValue.Text(CallName));
            cmd.AddValue("ContactPersonsLastnamePrefix", DbValue.Text(SurnamePrefix));
            cmd.AddValue("ContactPersonsLastname", DbValue.Text(Surname));
            cmd.AddValue("ContactPersonsSex", Sex);
        }

        public override DataValidation Validate()
        {
            DataValidation validation = base.Validate();
            // A person needs at least a surname or a business unit; both blank gives an error.
            if (string.IsNullOrWhiteSpace(Surname) && string.IsNullOrWhiteSpace(BusinessUnit))
                validation.AddMessage("Voer tenminste een afdelingsnaam of achternaam in.", DataValidationEnumeration.Error);
            return validation;
        }

        public override void Save()
        {
            // The person row is written first, then its contact rows under Id, then the case
            // links; contact rows that were never loaded are left untouched.
            base.Save();
            _contactRows?.Save(Id);
            if (_caseIdsToLink != null)
            {
                // First links this person to the chosen cases, then clears it from the relation's
                // other cases that still name it. Example: linked to A and B with B and C chosen,
                // B and C get this person and A loses it. The pending ids are then dropped so a
                // second Save does not repeat the updates.
                SetCaseLinks(_caseLinkClientId, _caseIdsToLink, Id, true);
                SetCaseLinks(_caseLinkClientId, _caseIdsToLink, null, false);
                _caseIdsToLink = null;
            }
        }

        /// <summary>Sets the contact person of the relation's links to the given cases, or clears it from its other links.</summary>
        private void SetCaseLinks(Guid clientId, List<Guid> caseIds, object contactPersonId, bool inCases)
        {
            // With no chosen cases there is nothing to set, so only the clearing call runs a
            // query.
            if (inCases && caseIds.Count == 0)
                return;
            using (IDbUpdateCommand cmd = DataCommandFactory.Instance.GetUpdateDataCommand())
            {
                cmd.TableName = "CaseForClient";
                // contactPersonId is this Id when setting and null when clearing.
                cmd.AddValue("CaseForClientContactPersonGUID", contactPersonId);
                cmd.AddValue("CaseForClientLastModifiedTime", DateTime.Now);
                cmd.Where.AddWhere("CaseForClientClientGUID", clientId);
                cmd.Where.AddWhere("CaseForClientIsDeleted", false);
                if (inCases)
                {
                    cmd.Where.AddWhere("CaseForClientCaseGUID", caseIds);
                }
                else
                {
                    // Clearing touches only links that name this person and lie outside the chosen
                    // cases, so links held by other contact persons stay as they are.
                    cmd.Where.AddWhere("CaseForClientContactPersonGUID", Id);
                    cmd.Where.AddWhere("CaseForClientCaseGUID", caseIds, DbFieldComparer.NotEqual);
                }
                cmd.Execute();
            }
        }
    }
}
