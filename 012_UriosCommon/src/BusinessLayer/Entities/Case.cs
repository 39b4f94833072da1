/*
 * Maps a case to its Cases row and keeps its parties, the CaseForClient links, in an in-memory
 * list loaded on first use. ReadFields and WriteFields copy each property to and from its column,
 * and ReadFields also drops the loaded parties so the next access reads them again. AddParty,
 * UpdateClientRelationship and RemoveClientRelationship change only that list and each party's
 * DataStatus; Save then writes the case and deletes or saves every changed link inside
 * Transactions.Run. Employee, Company and Category are built from their ids and cached until the
 * id changes. A client's fixed fee is the case fee, or else the fee policy default, times that
 * client's shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// A case (dossier), table Cases, with its parties: the relations linked to it in CaseForClient,
    /// each in a role and paying a share. Parties are added, changed and removed in memory and
    /// written with the case by Save.
    /// </summary>
    public partial class Case : BusinessObject, IClientOrCase
    {
        /// <summary>
        /// One helper shared by all cases; the tag methods below call it at once with this case's
        /// Id, outside the pending party changes and Save.
        /// </summary>
        private static readonly TagLinks _tagLinks = new TagLinks("CaseTags", "Case");

        public const string TableName = "Cases";

        /// <summary>
        /// Null until Parties is first read; Save uses that null to skip party work when the
        /// parties were never loaded, so nothing can have changed.
        /// </summary>
        private List<ClientRelationship> _parties;
        private Employee _employee;
        private Company _company;
        private CaseCategory _category;

        public Case()
        {
            // A fresh id is set at once, so parties added before the first save already carry this
            // case's id.
            Id = Guid.NewGuid();
        }

        public Case(Guid id) : base(id) { }

        public string Number { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public CaseType CaseType { get; set; } = CaseType.Standard;
        /// <summary>One of CasePhase, or the number of a phase the office added (above Archived).</summary>
        public CasePhaseValue CasePhase { get; set; } = DatabaseLayer.Enumerations.CasePhase.Active;
        public DateTime CreationDate { get; set; } = DateTime.Today;
        public string ArchiveNumber { get; set; } = string.Empty;
        public string ProsecutionNumber { get; set; } = string.Empty;
        public string ProcedureNumber { get; set; } = string.Empty;
        public string InsolvencyNumber { get; set; } = string.Empty;
        public string Memo { get; set; } = string.Empty;
        /// <summary>The case owner (CasesDefaultLawyerGUID).</summary>
        public Guid EmployeeId { get; set; }
        public Guid CompanyId { get; set; }
        public Guid CategoryId { get; set; }
        public Guid FeePolicyId { get; set; }
        /// <summary>Fixed price or subscription amount agreed for this case; zero uses the fee policy's.</summary>
        public decimal FixedFee { get; set; }
        public Trivalent IsProDeo { get; set; } = Trivalent.Unknown;
        public bool BillSeparately { get; set; }
        public bool ShowForPeriodBilling { get; set; }
        public bool Wwft { get; set; }
        public DateTime StartDateSubscription { get; set; } = NorlaniaTypeConverter.DateUnknown;
        public string DocumentsFolder { get; set; } = string.Empty;
        public string Court { get; set; } = string.Empty;
        public string RechterCommissaris { get; set; } = string.Empty;
        public DateTime DateOfVerdict { get; set; } = NorlaniaTypeConverter.DateUnknown;
        public decimal BoedelActief { get; set; }
        public decimal BeschikbaarBoedelactief { get; set; }
        public decimal BoedelFactor { get; set; } = 1m;

        protected override string Table => TableName;
        protected override bool SoftDelete => true;

        /// <summary>
        /// For Name "Smit" and Number "A-17" this gives "Smit (A-17)"; a blank or whitespace Number
        /// gives just "Smit".
        /// </summary>
        public string NameAndNumber => string.IsNullOrWhiteSpace(Number) ? Name : Name + " (" + Number + ")";

        public override string ToString() => NameAndNumber;

        /// <summary>
        /// Returns null for an empty id, the cached object while its Id still matches, and
        /// otherwise a new Employee for the current id, which replaces the cache; Company and
        /// Category below work the same way.
        /// </summary>
        public Employee Employee => EmployeeId == Guid.Empty ? null : _employee != null && _employee.Id == EmployeeId ? _employee : (_employee = new Employee(EmployeeId));

        public Company Company => CompanyId == Guid.Empty ? null : _company != null && _company.Id == CompanyId ? _company : (_company = new Company(CompanyId));

        public CaseCategory Category => CategoryId == Guid.Empty ? null : _category != null && _category.Id == CategoryId ? _category : (_category = new CaseCategory(CategoryId));

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            Number = cmd.GetString("CasesNumber");
            Name = cmd.GetString("CasesName");
            CaseType = (CaseType)cmd.GetInteger("CasesType");
            // Assigned from the raw integer, as SetPhase does, so phase numbers the office added
            // are kept as read.
            CasePhase = cmd.GetInteger("CasesPhase");
            CreationDate = cmd.GetDateTime("CasesCreationDate");
            ArchiveNumber = cmd.GetString("CasesArchiveNumber");
            ProsecutionNumber = cmd.GetString("CasesProsecutionNumber");
            ProcedureNumber = cmd.GetString("CasesProcedureNumber");
            InsolvencyNumber = cmd.GetString("CasesInsolvencyNumber");
            Memo = cmd.GetString("CasesMemo");
            EmployeeId = cmd.GetGuid("CasesDefaultLawyerGUID");
            CompanyId = cmd.GetGuid("CasesCompanyGUID");
            CategoryId = cmd.GetGuid("CasesCategaryGUID");
            FeePolicyId = cmd.GetGuid("CasesFeePolicyGUID");
            FixedFee = cmd.GetDecimal("CasesFixedfee");
            IsProDeo = cmd.GetTrivalent("CasesIsProDeo");
            BillSeparately = cmd.GetBoolean("CasesBillSeparately");
            ShowForPeriodBilling = cmd.GetBoolean("CasesShowForPeriodBilling");
            Wwft = cmd.GetBoolean("CasesWwft");
            StartDateSubscription = cmd.GetDateTime("CasesStartDateSubscription");
            DocumentsFolder = cmd.GetString("CasesDocumentsFolder");
            Court = cmd.GetString("CasesCourt");
            RechterCommissaris = cmd.GetString("CasesRechterCommissaris");
            DateOfVerdict = cmd.GetDateTime("CasesVerdictDate");
            BoedelActief = cmd.GetDecimal("CasesBoedelActief");
            BeschikbaarBoedelactief = cmd.GetDecimal("CasesBeschikbaarBoedelactief");
            BoedelFactor = cmd.GetDecimal("CasesBoedelFactor");
            // Reading the row again discards any unsaved party changes; the next use of Parties
            // reloads them from CaseForClient.
            _parties = null;
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue("CasesNumber", DbValue.Text(Number));
            cmd.AddValue("CasesName", DbValue.Text(Name));
            cmd.AddValue("CasesType", (int)CaseType);
            cmd.AddValue("CasesPhase", (int)CasePhase);
            cmd.AddValue("CasesCreationDate", DbValue.Of(CreationDate));
            cmd.AddValue("CasesArchiveNumber", DbValue.Text(ArchiveNumber));
            cmd.AddValue("CasesProsecutionNumber", DbValue.Text(ProsecutionNumber));
            cmd.AddValue("CasesProcedureNumber", DbValue.Text(ProcedureNumber));
            cmd.AddValue("CasesInsolvencyNumber", DbValue.Text(InsolvencyNumber));
            cmd.AddValue("CasesMemo", DbValue.Text(Memo));
            cmd.AddValue("CasesDefaultLawyerGUID", DbValue.Of(EmployeeId));
            cmd.AddValue("CasesCompanyGUID", DbValue.Of(CompanyId));
            cmd.AddValue("CasesCategaryGUID", DbValue.Of(CategoryId));
            cmd.AddValue("CasesFeePolicyGUID", DbValue.Of(FeePolicyId));
            cmd.AddValue("CasesFixedfee", FixedFee);
            cmd.AddValue("CasesIsProDeo", IsProDeo);
            cmd.AddValue("CasesBillSeparately", BillSeparately);
            cmd.AddValue("CasesShowForPeriodBilling", ShowForPeriodBilling);
            cmd.AddValue("CasesWwft", Wwft);
            cmd.AddValue("CasesStartDateSubscription", DbValue.Of(StartDateSubscription));
            cmd.AddValue("CasesDocumentsFolder", DbValue.Text(DocumentsFolder));
            cmd.AddValue("CasesCourt", DbValue.Text(Court));
            cmd.AddValue("CasesRechterCommissaris", DbValue.Text(RechterCommissaris));
            cmd.AddValue("CasesVerdictDate", DbValue.Of(DateOfVerdict));
            cmd.AddValue("CasesBoedelActief", BoedelActief);
            cmd.AddValue("CasesBeschikbaarBoedelactief", BeschikbaarBoedelactief);
            cmd.AddValue("CasesBoedelFactor", BoedelFactor);
        }

        /// <summary>
        /// Fetched again by ExtraField.GetValues on each access; nothing is cached here.
        /// </summary>
        public IDictionary<ExtraField, string> ExtraFieldValues => ExtraField.GetValues(TableName, Id);

        public IEnumerable<Tag> GetAllTags() => _tagLinks.GetAll(Id);

        public void AddTag(Tag tag) => _tagLinks.Add(Id, tag);

        public void RemoveTag(Tag tag) => _tagLinks.Remove(Id, tag);

        #region Parties

        /// <summary>A party of the case: the relation and its CaseForClient row.</summary>
        public class ClientRelationship : IClientRelationship
        {
            /// <summary>
            /// Internal, so only this assembly creates parties and sets their status.
            /// </summary>
            internal ClientRelationship(CaseClient relationship, DataStatus status)
            {
                Relationship = relationship;
                Status = status;
            }

            public CaseClient Relationship { get; }

            /// <summary>New, Modified or Deleted until the case is saved; then Unchanged.</summary>
            public DataStatus Status { get; internal set; }

            public Client Client => Relationship.Client;
        }

        private List<ClientRelationship> Parties
        {
            get
            {
                // Loads once per read of the case; later calls get the same list, with its pending
                // changes.
                if (_parties == null)
                {
                    var rows = new CaseClientList();
                    // A case not yet saved has no link rows to query, so it starts with no
                    // parties.
                    if (!IsNew)
                        rows.ReadList(new CaseClientRelationshipFilter { CaseId = Id });
                    _parties = rows.Select(row => new ClientRelationship(row, DataStatus.Unchanged)).ToList();
                }
                return _parties;
            }
        }

        /// <summary>Every party, including those removed since the case was read (Status Deleted).</summary>
        public ICollection<IClientRelationship> GetAllPartyRelationships() => Parties.ToList<IClientRelationship>();

        /// <summary>The parties that pay a share of the case.</summary>
        public ICollection<IClientRelationship> GetPayableRelationships()
        {
            // Parties marked Deleted and those with a zero share are left out: with shares 0.6 and
            // 0.4 and a counterparty at 0, two parties are returned.
            return Parties.Where(party => party.Status != DataStatus.Deleted && party.Relationship.Percentage > 0).ToList<IClientRelationship>();
        }

        public IClientRelationship GetClientRelationshipByRelationshipId(Guid relationshipId)
        {
            // Searches every party, Deleted ones included; an unknown id gives null.
            return Parties.FirstOrDefault(party => party.Relationship.RelationshipId == relationshipId);
        }

        /// <summary>Sum of the shares of the parties that are not removed; one when the costs are fully divided.</summary>
        public decimal CaseForClientPercentageSum => Parties.Where(party => party.Status != DataStatus.Deleted).Sum(party => party.Relationship.Percentage);

        /// <summary>Links a relation to the case in a role; returns the id of the new link.</summary>
        public Guid AddParty(Guid clientId, decimal percentage, Trivalent isProDeo, int roleNumber, string yourReference = "", Guid contactPersonId = default(Guid))
        {
            // CaseClient's constructor sets a new Id, so the RelationshipId returned below is
            // known before anything is saved.
            var relationship = new CaseClient
            {
                CaseId = Id,
                ClientId = clientId,
                Percentage = percentage,
                IsProDeo = isProDeo,
                RoleNumber = roleNumber,
                YourReference = yourReference ?? string.Empty,
                ContactPersonId = contactPersonId
            };
            // Added as New; Save inserts it with the case.
            Parties.Add(new ClientRelationship(relationship, DataStatus.New));
            return relationship.RelationshipId;
        }

        /// <summary>
        /// Changes a link made by AddParty or read with the case. A client or contact person object
        /// given is used as is instead of being read again.
        /// </summary>
        public void UpdateClientRelationship(Guid relationshipId, Guid clientId, decimal percentage, Trivalent isProDeo, int roleNumber, string yourReference, Guid contactPersonId, Client client = null, ContactPerson contactPerson = null)
        {
            // The cast holds because Parties only ever holds ClientRelationship objects.
            var party = (ClientRelationship)GetClientRelationshipByRelationshipId(relationshipId);
            if (party == null)
                throw new ArgumentException("Deze relatie is niet aan het dossier gekoppeld.", nameof(relationshipId));
            CaseClient relationship = party.Relationship;
            relationship.ClientId = clientId;
            relationship.Percentage = percentage;
            relationship.IsProDeo = isProDeo;
            relationship.RoleNumber = roleNumber;
            relationship.YourReference = yourReference ?? string.Empty;
            relationship.ContactPersonId = contactPersonId;
            // A given client is kept only when it matches the new clientId; otherwise
            // CaseClient.Client builds a fresh Client from ClientId on its next read.
            if (client != null && client.Id == clientId)
                relationship.Client = client;
            if (contactPerson != null && contactPerson.Id == contactPersonId)
                relationship.ContactPerson = contactPerson;
            // Only Unchanged becomes Modified: a New link stays New and is still written, and a
            // Deleted link stays Deleted and is still removed on Save.
            if (party.Status == DataStatus.Unchanged)
                party.Status = DataStatus.Modified;
        }

        /// <summary>Unlinks a relation; a link not yet saved is simply dropped.</summary>
        public void RemoveClientRelationship(Guid relationshipId)
        {
            var party = (ClientRelationship)GetClientRelationshipByRelationshipId(relationshipId);
            if (party == null)
                return;
            // An unsaved link has no row, so dropping it from the list is enough; a saved one is
            // only marked, and Save deletes its row and then removes it.
            if (party.Status == DataStatus.New)
                Parties.Remove(party);
            else
                party.Status = DataStatus.Deleted;
        }

        #endregion

        /// <summary>Saves the case and its parties in one transaction.</summary>
        public override void Save()
        {
            // The case row is written before the links, so they can refer to it.
            Transactions.Run(() =>
            {
                base.Save();
                if (_parties != null)
                {
                    // Loops over a copy because deleted parties are removed from _parties during
                    // the loop.
                    foreach (ClientRelationship party in _parties.ToList())
                    {
                        // Set on every link, read ones included, so each row written refers to
                        // this case's Id.
                        party.Relationship.CaseId = Id;
                        if (party.Status == DataStatus.Deleted)
                        {
                            party.Relationship.Delete();
                            _parties.Remove(party);
                        }
                        else if (party.Status != DataStatus.Unchanged)
                        {
                            // New and Modified links both go through Save on the link; which
                            // insert or update follows is left to that call.
                            party.Relationship.Save();
                        }
                        // Resets every party still in the list, so a second Save writes nothing
                        // more unless something changes again.
                        party.Status = DataStatus.Unchanged;
                    }
                }
            });
        }

        /// <summary>Sets the phase (see CasePhase) and saves the case, with whatever else was changed on it.</summary>
        public void SetPhase(int phase)
        {
            // Saving here also writes every other pending change to the case and its parties.
            CasePhase = phase;
            Save();
        }

        /// <summary>The fixed fee agreed for the case, or else the default amount of its fee policy.</summary>
        public decimal GetBillableFixedFee()
        {
            // Only a positive fee counts; zero or a negative amount falls back to the fee policy.
            if (FixedFee > 0)
                return FixedFee;
            return FeePolicyDefaultAmount();
        }

        private decimal FeePolicyDefaultAmount()
        {
            // Without a fee policy the amount is zero and no query runs.
            if (FeePolicyId == Guid.Empty)
                return 0m;
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "FeePolicies";
                cmd.AddField("FeePoliciesDefaultAmount");
                cmd.Where.AddWhere("FeePoliciesGUID", FeePolicyId);
                return cmd.ReadScalarAsDecimal();
            }
        }

        /// <summary>The part of the billable fixed fee that one client pays, by its share in the case.</summary>
        public decimal GetBillableFixedFeeForClient(Guid clientId)
        {
            // Adds up all of the client's links that are not removed, since a client can hold
            // several roles: links of 0.25 and 0.25 give 0.5, and a client that is no party gives
            // 0.
            decimal share = Parties.Where(party => party.Status != DataStatus.Deleted && party.Relationship.ClientId == clientId).Sum(party => party.Relationship.Percentage);
            // Math.Round with two decimals rounds a midpoint to the even cent: a fee of 300.25 at
            // share 0.5 is 150.125, which gives 150.12.
            return Math.Round(GetBillableFixedFee() * share, 2);
        }

        /// <summary>Clears the documents folder of the given cases, or of every case when null.</summary>
        public static void SetDocumentFoldersEmpty(ICollection<Guid> caseIds)
        {
            using (IDbUpdateCommand cmd = DataCommandFactory.Instance.GetUpdateDataCommand())
            {
                cmd.TableName = TableName;
                cmd.AddValue("CasesDocumentsFolder", string.Empty);
                // The last-modified time is set to local time on every row touched.
                cmd.AddValue("CasesLastModifiedTime", DateTime.Now);
                // Null adds no condition, so the update reaches every row of Cases.
                if (caseIds != null)
                {
                    // An empty collection returns before Execute, so nothing is changed.
                    if (caseIds.Count == 0)
                        return;
                    cmd.Where.AddWhere("CasesGUID", caseIds.ToList());
                }
                cmd.Execute();
            }
        }
    }
}
