using System;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// The link of a relation to a case (table CaseForClient): its role, the share of the costs it
    /// pays (a fraction of one), whether it has legal aid, its own reference and the contact person
    /// the case is handled with.
    /// </summary>
    public class CaseClient : BusinessObject, IObjectClient
    {
        private Client _client;
        private ContactPerson _contactPerson;
        private Role _role;

        public CaseClient()
        {
            Id = Guid.NewGuid();
        }

        public CaseClient(Guid id) : base(id) { }

        public Guid RelationshipId => Id;
        public Guid CaseId { get; set; }
        public Guid ClientId { get; set; }
        public Guid ContactPersonId { get; set; }
        /// <summary>Number of the role; 0 is the client.</summary>
        public int RoleNumber { get; set; }
        public decimal Percentage { get; set; }
        public Trivalent IsProDeo { get; set; } = Trivalent.Unknown;
        public string YourReference { get; set; } = string.Empty;

        protected override string Table => "CaseForClient";
        protected override bool SoftDelete => true;

        public Client Client
        {
            get => ClientId == Guid.Empty ? null : _client != null && _client.Id == ClientId ? _client : (_client = new Client(ClientId));
            internal set => _client = value;
        }

        public ContactPerson ContactPerson
        {
            get => ContactPersonId == Guid.Empty ? null : _contactPerson != null && _contactPerson.Id == ContactPersonId ? _contactPerson : (_contactPerson = new ContactPerson(ContactPersonId));
            internal set => _contactPerson = value;
        }

        /// <summary>The role of this number; a number without a role row gives a role with that number only.</summary>
        public Role Role
        {
            get
            {
                if (_role == null || _role.Number != RoleNumber)
                    _role = Role.GetByNumber(RoleNumber) ?? new Role { Number = RoleNumber };
                return _role;
            }
        }

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            CaseId = cmd.GetGuid("CaseForClientCaseGUID");
            ClientId = cmd.GetGuid("CaseForClientClientGUID");
            ContactPersonId = cmd.GetGuid("CaseForClientContactPersonGUID");
            RoleNumber = cmd.GetInteger("CaseForClientRole");
            Percentage = cmd.GetDecimal("CaseForClientPercentage");
            IsProDeo = cmd.GetTrivalent("CaseForClientProDeo");
            YourReference = cmd.GetString("CaseForClientYourReference");
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue("CaseForClientCaseGUID", CaseId);
            cmd.AddValue("CaseForClientClientGUID", DbValue.Of(ClientId));
            cmd.AddValue("CaseForClientContactPersonGUID", DbValue.Of(ContactPersonId));
            cmd.AddValue("CaseForClientRole", RoleNumber);
            cmd.AddValue("CaseForClientPercentage", Percentage);
            cmd.AddValue("CaseForClientProDeo", IsProDeo);
            cmd.AddValue("CaseForClientYourReference", DbValue.Text(YourReference));
        }

        /// <summary>The first link of the client to the case, or null when it is not a party of it.</summary>
        public static CaseClient GetCaseClient(Guid caseId, Guid clientId)
        {
            var links = new CaseClientList();
            links.ReadList(new CaseClientRelationshipFilter { CaseId = caseId, ClientId = clientId });
            return links.Count == 0 ? null : links[0];
        }
    }
}
