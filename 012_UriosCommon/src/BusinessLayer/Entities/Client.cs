/*
 * Keeps one row of the Clients table in memory, with the child rows that hang off it: extra
 * addresses, Wwft documents, contact information and contact persons. ReadFields and WriteFields
 * map the scalar properties to Clients columns. Each child collection is loaded lazily on first
 * access and skips the query for a new relation. Edits to addresses and documents are tracked per
 * item by a DataStatus, and removals are tracked in separate id lists. Save runs everything in one
 * Transactions.Run call: it converts the names when the type changed, writes the base row, then
 * writes the loaded child collections. ReadFields drops the caches, so a re-read relation loads
 * its children again.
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
    /// A relation (table Clients): a person, or an organisation with one or more contact persons.
    /// Its contact information, extra addresses and Wwft documents are changed in memory and written
    /// with the relation by Save.
    /// </summary>
    public partial class Client : BusinessObject, IClientOrCase, IAddress
    {
        /// <summary>
        /// Static, so one instance serves every relation; each tag call passes this relation's Id.
        /// </summary>
        private static readonly TagLinks _tagLinks = new TagLinks("ClientTags", "Client");

        /// <summary>
        /// Used as Table for the base class and as the key under which ExtraFieldValues looks up
        /// extra field values.
        /// </summary>
        public const string TableName = "Clients";

        /// <summary>
        /// Null until ContactRows is first used or SetContactsAndPersons fills it; Save skips
        /// contact information while it is null.
        /// </summary>
        private ContactRows _contactRows;
        /// <summary>
        /// Null until ExtraAddresses is first read; ReadFields sets it back to null so the next
        /// access reloads it.
        /// </summary>
        private List<ExtraAddress> _extraAddresses;
        /// <summary>
        /// Keys of stored addresses removed since the last save; SaveExtraAddresses soft-deletes
        /// them and then clears the list. Addresses that were never stored are not recorded here.
        /// </summary>
        private readonly List<Guid> _removedExtraAddresses = new List<Guid>();
        /// <summary>
        /// Null until WwftDocuments is first read; ReadFields resets it like the other caches.
        /// </summary>
        private List<WwftDocument> _wwftDocuments;
        /// <summary>
        /// Keys of stored documents removed since the last save, soft-deleted and cleared by
        /// SaveWwftDocuments.
        /// </summary>
        private readonly List<Guid> _removedWwftDocuments = new List<Guid>();
        /// <summary>
        /// Null means not loaded; Save then leaves the contact persons alone.
        /// </summary>
        private List<ContactPerson> _contactPersons;
        /// <summary>
        /// An explicitly entered address head; when it is blank, AddressHead builds the head from
        /// the names instead.
        /// </summary>
        private string _addressHead = string.Empty;

        public Client()
        {
            // The key is made here so that child rows added before the first save, such as extra
            // addresses and contact persons, can already carry it.
            Id = Guid.NewGuid();
        }

        public Client(Guid id) : base(id) { }

        public virtual string Number { get; set; } = string.Empty;
        public ClientType Type { get; set; } = ClientType.Default;
        /// <summary>The type the relation had when it was read; Save converts its names when the type changes.</summary>
        public ClientType PreviousType { get; set; } = ClientType.Default;
        public virtual string CompanyName { get; set; } = string.Empty;
        public virtual string CompanyPrefix { get; set; } = string.Empty;
        public string Initials { get; set; } = string.Empty;
        public virtual string FirstName { get; set; } = string.Empty;
        public string CallName { get; set; } = string.Empty;
        public string LastNamePrefix { get; set; } = string.Empty;
        public virtual string Surname { get; set; } = string.Empty;
        /// <summary>
        /// Another name for Surname; both read and write the same value.
        /// </summary>
        public string LastName { get => Surname; set => Surname = value; }
        /// <summary>ClientsSex: see Gender.</summary>
        public int Sex { get; set; }
        /// <summary>
        /// Defaults to the library's unknown-date value, which ConvertType also puts back when it
        /// drops a person's data.
        /// </summary>
        public DateTime BirthDate { get; set; } = NorlaniaTypeConverter.DateUnknown;
        public string SocialSecurityNumber { get; set; } = string.Empty;
        public string AlienNumber { get; set; } = string.Empty;
        public virtual string StreetName { get; set; } = string.Empty;
        public virtual string StreetNumber { get; set; } = string.Empty;
        public virtual string PostalCode { get; set; } = string.Empty;
        public virtual string City { get; set; } = string.Empty;
        public string State { get; set; } = string.Empty;
        public string Country { get; set; } = string.Empty;
        public string TradeRegisterNumber { get; set; } = string.Empty;
        public virtual string VatNumber { get; set; } = string.Empty;
        public string OinNumber { get; set; } = string.Empty;
        public Guid CategoryId { get; set; }
        public string Memo { get; set; } = string.Empty;
        public virtual Language Language { get; set; } = Language.DontCare;
        public bool NoVat { get; set; }
        public bool OutsideEU { get; set; }
        public virtual bool SendPdfInvoice { get; set; }
        public bool UseEconnect { get; set; }
        public bool UseLedes { get; set; }
        public virtual string BillingEmailAddress { get; set; } = string.Empty;
        public virtual string BillingCCEmailAddress { get; set; } = string.Empty;
        public virtual string BillingBCCEmailAddress { get; set; } = string.Empty;
        public string EconnectRecipient { get; set; } = string.Empty;

        protected override string Table => TableName;
        protected override bool SoftDelete => true;

        /// <summary>
        /// Explicit interface member, so the country formatter sees StreetNumber under the name
        /// IAddress uses.
        /// </summary>
        string IAddress.HouseNumber => StreetNumber;

        #region Names

        /// <summary>
        /// Sex is the stored number; Gender maps it both ways through GetByDbValue and DbValue.
        /// </summary>
        public virtual Gender Gender { get => Gender.GetByDbValue(Sex); set => Sex = value.DbValue; }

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
            // True for any Sex value other than the male and female ones, including numbers that
            // match neither.
            get => !IsMale && !IsFemale;
            set => Sex = Gender.Unknown.Tick(Sex, value);
        }

        /// <summary>An organisation with a company name; a person, or one without a name, is not.</summary>
        public bool IsCompany => Type != ClientType.PrivatePerson && !string.IsNullOrWhiteSpace(CompanyName);

        /// <summary>
        /// Used by FullName and LastNameFirstName, and by FormalName when Initials is blank.
        /// </summary>
        private string GivenName => PersonName.Given(CallName, Initials, FirstName);

        /// <summary>The person's name: call name (or initials), prefix and surname.</summary>
        public string FullName => StringTools.JoinSkipEmpty(" ", GivenName, LastNamePrefix, Surname);

        /// <summary>The name as written in letters: initials, prefix and surname.</summary>
        public string FormalName => StringTools.JoinSkipEmpty(" ", !string.IsNullOrWhiteSpace(Initials) ? Initials : GivenName, LastNamePrefix, Surname);

        /// <summary>
        /// The company prefix comes before the name, joined with a single space.
        /// </summary>
        public string CompanyFullName => StringTools.JoinSkipEmpty(" ", CompanyPrefix, CompanyName);

        /// <summary>
        /// Uses the organisation name only when IsCompany holds. A relation that is not a private
        /// person but has a blank company name falls back to the person's name.
        /// </summary>
        public string CompanyOrPersonFullName => IsCompany ? CompanyFullName : FullName;

        /// <summary>
        /// For example, Surname "Vries" with prefix "de" gives "Vries, de".
        /// </summary>
        public string LastNameCommaPrefix => StringTools.JoinSkipEmpty(", ", Surname, LastNamePrefix);

        /// <summary>"Company, prefix" for an organisation, else "Surname, prefix, call name".</summary>
        public string LastNameFirstName => IsCompany ? StringTools.JoinSkipEmpty(", ", CompanyName, CompanyPrefix) : StringTools.JoinSkipEmpty(", ", Surname, LastNamePrefix, GivenName);

        /// <summary>The opening of a letter: "Geachte heer De Vries", "Geachte mevrouw De Vries" or "Geachte heer/mevrouw".</summary>
        public string SalutationFemaleMale
        {
            get
            {
                // The prefix is capitalised because it follows the title in the greeting, so "de"
                // and "Vries" become "De Vries". The ?? guards against a null prefix.
                string surname = StringTools.JoinSkipEmpty(" ", StringTools.CapitalizeFirstLetter(LastNamePrefix ?? string.Empty), Surname);
                if (IsMale)
                    return StringTools.JoinSkipEmpty(" ", "Geachte heer", surname);
                if (IsFemale)
                    return StringTools.JoinSkipEmpty(" ", "Geachte mevrouw", surname);
                // With neither gender set, the greeting uses both titles, and the surname is added
                // only when there is one.
                return string.IsNullOrWhiteSpace(surname) ? "Geachte heer/mevrouw" : "Geachte heer/mevrouw " + surname;
            }
        }

        /// <summary>The relation's name with its contact persons, one per line.</summary>
        public string GetCompanyNameWithManyContacts()
        {
            // Every type other than ManyContactPersons gets the company name and the person's name
            // on two lines when it is a company, otherwise just the person's name.
            if (Type != ClientType.ManyContactPersons)
                return IsCompany ? StringTools.JoinSkipEmpty(Environment.NewLine, CompanyFullName, FullName) : FullName;
            // The company name comes first, then each contact person's FullName, one per line.
            // This JoinSkipEmpty overload takes the sequence first and the separator second.
            return StringTools.JoinSkipEmpty(ContactPersons.Select(person => person.FullName).Prepend(CompanyFullName), Environment.NewLine);
        }

        /// <summary>
        /// The relation once for each of its contact persons, named as that person (name and gender), for mailings to
        /// all contact persons; a relation without contact persons is itself.
        /// </summary>
        public IEnumerable<Client> PerContactPerson()
        {
            // Returns the relation itself, not a copy.
            if (ContactPersons.Count == 0)
                return new[] { this };
            return ContactPersons.Select(person =>
            {
                // MemberwiseClone is shallow, so each copy shares the cached child lists and the
                // removed-id lists with the original. Only the name fields and Sex are replaced.
                // Because Select is lazy, new copies are made each time the result is enumerated.
                var named = (Client)MemberwiseClone();
                named.Initials = person.Initials;
                named.FirstName = person.FirstName;
                named.CallName = person.CallName;
                named.LastNamePrefix = person.SurnamePrefix;
                named.Surname = person.Surname;
                named.Sex = person.Sex;
                return named;
            });
        }

        public string CompanyNamePersonNameAndAddress => StringTools.JoinSkipEmpty(", ", CompanyFullName, FullName, StringTools.JoinSkipEmpty(" ", StreetName, StreetNumber), City);

        /// <summary>
        /// Lists therefore show a relation as "Company, prefix" or "Surname, prefix, given name".
        /// </summary>
        public override string ToString() => LastNameFirstName;

        #endregion

        #region Address

        /// <summary>The first lines of the address (name, for the attention of); by default the relation's name.</summary>
        public string AddressHead
        {
            // A non-blank stored head wins. Otherwise an organisation gets its company name and
            // FormalName on two lines, and a person gets FormalName alone.
            get => !string.IsNullOrWhiteSpace(_addressHead) ? _addressHead : IsCompany ? StringTools.JoinSkipEmpty(Environment.NewLine, CompanyFullName, FormalName) : FormalName;
            // Null is stored as empty, so the getter falls back to the derived head.
            set => _addressHead = value ?? string.Empty;
        }

        /// <summary>Street, postal code and city (and country abroad), one per line.</summary>
        public string FormattedAddress => CountryLogic.GetCountry(Country).FormatAddress(this);

        /// <summary>
        /// The head lines come first and the formatted address follows, all separated by newlines.
        /// </summary>
        public string FullAddress => StringTools.JoinSkipEmpty(Environment.NewLine, AddressHead, FormattedAddress);

        /// <summary>The relation's own address and its extra addresses, at most maxLines lines.</summary>
        public string AllAddressesEnumeration(int maxLines = int.MaxValue)
        {
            // The own address is split into its lines and empty lines are dropped. Each extra
            // address adds one comma-joined line, unless that line is empty. This first access
            // loads the extra addresses.
            IEnumerable<string> lines = FormattedAddress.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                .Concat(GetAllExtraAddress().SelectMany(address => address.FullAddressOneLine.Length > 0 ? new[] { address.FullAddressOneLine } : new string[0]));
            // A maxLines of zero or less gives an empty string. For example, maxLines 2 with a
            // three-line own address keeps the first two lines and no extra addresses.
            return string.Join(Environment.NewLine, lines.Take(Math.Max(0, maxLines)));
        }

        /// <summary>An extra address of the relation (table ExtraAddresses), possibly its mailing address.</summary>
        public class ExtraAddress : IAddress
        {
            /// <summary>
            /// New, Modified or Unchanged; SaveExtraAddresses uses it to choose between insert,
            /// update or skipping the address.
            /// </summary>
            internal DataStatus Status;

            public Guid Id { get; internal set; }
            public string AddressHead { get; set; } = string.Empty;
            public string StreetName { get; set; } = string.Empty;
            public string StreetNumber { get; set; } = string.Empty;
            public string PostalCode { get; set; } = string.Empty;
            public string City { get; set; } = string.Empty;
            public string State { get; set; } = string.Empty;
            public string Country { get; set; } = string.Empty;
            public bool IsMailingAddress { get; set; }

            /// <summary>
            /// These two members present the street fields under the names IAddress uses.
            /// </summary>
            public string HouseNumber => StreetNumber;
            public string Street => StreetName;

            public string FormattedAddress => CountryLogic.GetCountry(Country).FormatAddress(this);
            /// <summary>
            /// For example, a two-line formatted address "Street 1" and "1234 AB City" becomes
            /// "Street 1, 1234 AB City".
            /// </summary>
            public string FullAddressOneLine => FormattedAddress.Replace(Environment.NewLine, ", ");
        }

        public IEnumerable<ExtraAddress> GetAllExtraAddress() => ExtraAddresses;

        /// <summary>The mailing address; the relation's own address when it has none.</summary>
        public ExtraAddress GetMailingAddress()
        {
            // Takes the first extra address flagged as the mailing address. With none, it returns
            // a new ExtraAddress copied from the relation's own fields. That copy has an empty Id
            // and is not in the list, so editing it changes nothing that is saved.
            return ExtraAddresses.FirstOrDefault(address => address.IsMailingAddress)
                   ?? new ExtraAddress { AddressHead = AddressHead, StreetName = StreetName, StreetNumber = StreetNumber, PostalCode = PostalCode, City = City, State = State, Country = Country };
        }

        private List<ExtraAddress> ExtraAddresses
        {
            get
            {
                // Loaded only once. Later calls return the same list, including in-memory
                // additions and removals.
                if (_extraAddresses == null)
                {
                    _extraAddresses = new List<ExtraAddress>();
                    // A new relation has no stored rows, so the query is skipped and the list
                    // starts empty.
                    if (!IsNew)
                    {
                        using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
                        {
                            cmd.TableName = "ExtraAddresses";
                            cmd.AddField("ExtraAddresses.*");
                            cmd.Where.AddWhere("ExtraAddressesClientGUID", Id);
                            // Soft-deleted rows, as written by MarkDeleted, are left out.
                            cmd.Where.AddWhere("ExtraAddressesIsDeleted", false);
                            cmd.AddOrderByField("ExtraAddressesIsMailingAddress", false);
                            cmd.Execute();
                            while (cmd.Read())
                            {
                                // Loaded rows start as Unchanged, so Save skips them until they
                                // are edited.
                                _extraAddresses.Add(new ExtraAddress
                                {
                                    Id = cmd.GetGuid("ExtraAddressesGUID"),
                                    AddressHead = cmd.GetString("ExtraAddressesAddressHead"),
                                    StreetName = cmd.GetString("ExtraAddressesAddress"),
                                    StreetNumber = cmd.GetString("ExtraAddressesHouseNumber"),
                                    PostalCode = cmd.GetString("ExtraAddressesPostalCode"),
                                    City = cmd.GetString("ExtraAddressesCity"),
                                    State = cmd.GetString("ExtraAddressesState"),
                                    Country = cmd.GetString("ExtraAddressesCountry"),
                                    IsMailingAddress = cmd.GetBoolean("ExtraAddressesIsMailingAddress"),
                                    Status = DataStatus.Unchanged
                                });
                            }
                        }
                    }
                }
                return _extraAddresses;
            }
        }

        public Guid AddExtraAddress(string addressHead, string streetName, string streetNumber, string postalCode, string city, string country, bool isMailingAddress)
        {
            // Status New makes Save insert the address. It also means that removing it before a
            // save needs no delete.
            var address = new ExtraAddress { Id = Guid.NewGuid(), Status = DataStatus.New };
            SetExtraAddress(address, addressHead, streetName, streetNumber, postalCode, city, country, isMailingAddress);
            // Going through ExtraAddresses loads the stored addresses first, so the list holds
            // both the stored and the new ones.
            ExtraAddresses.Add(address);
            return address.Id;
        }

        public void UpdateExtraAddress(Guid id, string addressHead, string streetName, string streetNumber, string postalCode, string city, string country, bool isMailingAddress)
        {
            // An unknown id is ignored without an error.
            ExtraAddress address = ExtraAddresses.FirstOrDefault(a => a.Id == id);
            if (address == null)
                return;
            SetExtraAddress(address, addressHead, streetName, streetNumber, postalCode, city, country, isMailingAddress);
            // A New address stays New so it is still inserted; only an Unchanged one becomes
            // Modified and gets updated.
            if (address.Status == DataStatus.Unchanged)
                address.Status = DataStatus.Modified;
        }

        private static void SetExtraAddress(ExtraAddress address, string addressHead, string streetName, string streetNumber, string postalCode, string city, string country, bool isMailingAddress)
        {
            // Null arguments are stored as empty strings.
            address.AddressHead = addressHead ?? string.Empty;
            address.StreetName = streetName ?? string.Empty;
            address.StreetNumber = streetNumber ?? string.Empty;
            address.PostalCode = postalCode ?? string.Empty;
            address.City = city ?? string.Empty;
            address.Country = country ?? string.Empty;
            address.IsMailingAddress = isMailingAddress;
        }

        public void RemoveExtraAddress(Guid id)
        {
            ExtraAddress address = ExtraAddresses.FirstOrDefault(a => a.Id == id);
            if (address == null)
                return;
            // An address that was never stored is simply dropped. A stored one has its key
            // recorded so that Save soft-deletes it.
            ExtraAddresses.Remove(address);
            if (address.Status != DataStatus.New)
                _removedExtraAddresses.Add(id);
        }

        #endregion

        #region Contact information

        /// <summary>A phone number, fax number or e-mail address (table ContactInformation).</summary>
        public class Contact
        {
            internal DataStatus Status;

            public Contact(Guid id, ContactInformationTypeEnumeration type, string value)
            {
                Id = id;
                Type = type;
                // A null value is stored as an empty string.
                Value = value ?? string.Empty;
            }

            public Guid Id { get; }
            /// <summary>The contact person the row is of; empty for the relation's own.</summary>
            public Guid ContactPersonId { get; internal set; }
            public ContactInformationTypeEnumeration Type { get; set; }
            public string Value { get; set; }

            public override string ToString() => Value;
        }

        /// <summary>
        /// Created on first use with the relation's key. It is kept until ReadFields,
        /// SetContactsAndPersons or RemoveContactDuplicates replaces it.
        /// </summary>
        private ContactRows ContactRows => _contactRows ?? (_contactRows = new ContactRows("ContactInformationClientGUID", Id, !IsNew));

        /// <summary>The relation's own contact information, phone numbers first.</summary>
        public IEnumerable<Contact> GetMainContactInfo() => ContactRows.All;

        /// <summary>The relation's own contact information and that of its contact persons.</summary>
        public ICollection<Contact> GetAllContactInfo() => ContactRows.All.Concat(ContactPersons.SelectMany(person => person.GetAllContact())).ToList();

        /// <summary>Sets contact information and contact persons read beforehand for many relations at once.</summary>
        internal void SetContactsAndPersons(IEnumerable<Contact> contacts, IEnumerable<ContactPerson> persons)
        {
            // Replaces any cached rows and persons, so contact edits not yet saved are discarded.
            _contactRows = new ContactRows("ContactInformationClientGUID", Id, contacts);
            _contactPersons = persons.ToList();
        }

        /// <summary>
        /// These three calls only change ContactRows in memory; the changes are written when Save
        /// calls ContactRows.Save.
        /// </summary>
        public Guid AddContact(ContactInformationTypeEnumeration type, string value) => ContactRows.Add(type, value);

        public void UpdateContact(Guid id, ContactInformationTypeEnumeration type, string value) => ContactRows.Update(id, type, value);

        public void RemoveContact(Guid id) => ContactRows.Remove(id);

        /// <summary>The relation's own e-mail addresses.</summary>
        public IEnumerable<string> GetEmailAddresses() => ContactRows.OfTypes(ContactInformationTypeEnumeration.Email).ToList();

        /// <summary>The e-mail addresses of the relation and of its contact persons.</summary>
        public IEnumerable<string> GetAllEmailAddresses() => GetAllEmailAddressesWithContactPerson().Select(email => email.ContactInformation).Distinct().ToList();

        /// <summary>The phone and mobile numbers of the relation and of its contact persons.</summary>
        public IEnumerable<string> GetAllPhoneAndMobileNumbers() => GetAllTelephoneNumbersWithContactPerson().Select(phone => phone.ContactInformation).Distinct().ToList();

        /// <summary>
        /// Whom eConnect delivers the relation's invoices to: the recipient entered, else the
        /// relation's OIN (scheme 0190) or KvK number (scheme 0106); empty when it has none.
        /// </summary>
        public string GetEconnectDocumentRecipient()
        {
            // The entered recipient wins. For example, with it blank and an OinNumber of " 123 ",
            // the result is "0190:123".
            if (!string.IsNullOrWhiteSpace(EconnectRecipient))
                return EconnectRecipient.Trim();
            if (!string.IsNullOrWhiteSpace(OinNumber))
                return "0190:" + OinNumber.Trim();
            // The KvK number is used only when both the recipient and the OIN are blank.
            if (!string.IsNullOrWhiteSpace(TradeRegisterNumber))
                return "0106:" + TradeRegisterNumber.Trim();
            return string.Empty;
        }

        /// <summary>
        /// The relation's own addresses come before those of its contact persons, so an own address
        /// is preferred when there is one.
        /// </summary>
        public string GetFirstEmailAddress() => GetAllEmailAddresses().FirstOrDefault() ?? string.Empty;

        public IEnumerable<ContactInformationWithContactPerson> GetAllEmailAddressesWithContactPerson()
        {
            return WithContactPersons(ContactInformationTypeEnumeration.Email);
        }

        public IEnumerable<ContactInformationWithContactPerson> GetAllTelephoneNumbersWithContactPerson()
        {
            return WithContactPersons(ContactInformationTypeEnumeration.Telephone, ContactInformationTypeEnumeration.Mobile);
        }

        private List<ContactInformationWithContactPerson> WithContactPersons(params ContactInformationTypeEnumeration[] types)
        {
            // The relation's own values come first with an empty person name, followed by each
            // contact person's values with FullNameWithoutBusinessUnit.
            var result = ContactRows.OfTypes(types).Select(value => new ContactInformationWithContactPerson(value, string.Empty)).ToList();
            foreach (ContactPerson person in ContactPersons)
                result.AddRange(person.ContactOfTypes(types).Select(value => new ContactInformationWithContactPerson(value, person.FullNameWithoutBusinessUnit)));
            return result;
        }

        /// <summary>Deletes the rows of the relation's own contact information that repeat an earlier one of the same kind.</summary>
        public void RemoveContactDuplicates()
        {
            // Dropping the cache makes the check run on freshly created rows, and any unsaved
            // contact edits are lost.
            _contactRows = null;
            var seen = new HashSet<string>();
            foreach (Contact contact in ContactRows.All.ToList())
            {
                if (!seen.Add(contact.Type + "|" + contact.Value.Trim().ToLowerInvariant()))
                    ContactRows.Remove(contact.Id);
            }
            // Written at once, outside Save and its transaction.
            ContactRows.Save(Id);
        }

        #endregion

        #region Wwft documents

        /// <summary>A copy of an identity document or extract kept for the Wwft (table WwftDocuments).</summary>
        public class WwftDocument
        {
            /// <summary>
            /// Drives SaveWwftDocuments in the same way Status does for extra addresses.
            /// </summary>
            internal DataStatus Status;

            public Guid Id { get; internal set; }
            public WwftDocumentType DocumentType { get; set; }
            public DateTime Date { get; set; } = NorlaniaTypeConverter.DateUnknown;
            public string FileName { get; set; } = string.Empty;
        }

        private List<WwftDocument> WwftDocuments
        {
            get
            {
                if (_wwftDocuments == null)
                {
                    _wwftDocuments = new List<WwftDocument>();
                    // Loaded once, and skipped for a new relation, just like ExtraAddresses.
                    if (!IsNew)
                    {
                        using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
                        {
                            cmd.TableName = "WwftDocuments";
                            cmd.AddField("WwftDocuments.*");
                            cmd.Where.AddWhere("WwftDocumentsClientGUID", Id);
                            // Soft-deleted documents are left out.
                            cmd.Where.AddWhere("WwftDocumentsIsDeleted", false);
                            cmd.AddOrderByField("WwftDocumentsType");
                            cmd.Execute();
                            while (cmd.Read())
                            {
                                // The type is stored as a byte and cast back to WwftDocumentType;
                                // SaveWwftDocuments writes it as a byte.
                                _wwftDocuments.Add(new WwftDocument
                                {
                                    Id = cmd.GetGuid("WwftDocumentsGUID"),
                                    DocumentType = (WwftDocumentType)cmd.GetByte("WwftDocumentsType"),
                                    Date = cmd.GetDateTime("WwftDocumentsDate"),
                                    FileName = cmd.GetString("WwftDocumentsFileName"),
                                    Status = DataStatus.Unchanged
                                });
                            }
                        }
                    }
                }
                return _wwftDocuments;
            }
        }

        public IEnumerable<WwftDocument> GetAllWwftDocument() => WwftDocuments;

        public Guid AddWwftDocument(WwftDocumentType documentType, DateTime date, string fileName)
        {
            // Inserted on the next Save; a null file name becomes empty.
            var document = new WwftDocument { Id = Guid.NewGuid(), DocumentType = documentType, Date = date, FileName = fileName ?? string.Empty, Status = DataStatus.New };
            WwftDocuments.Add(document);
            return document.Id;
        }

        public void UpdateWwftDocument(Guid id, WwftDocumentType documentType, DateTime date, string fileName)
        {
            WwftDocument document = WwftDocuments.FirstOrDefault(d => d.Id == id);
            if (document == null)
                return;
            document.DocumentType = documentType;
            document.Date = date;
            document.FileName = fileName ?? string.Empty;
            // Only an Unchanged document becomes Modified; a New one stays New and is still
            // inserted.
            if (document.Status == DataStatus.Unchanged)
                document.Status = DataStatus.Modified;
        }

        public void RemoveWwftDocument(Guid id)
        {
            WwftDocument document = WwftDocuments.FirstOrDefault(d => d.Id == id);
            if (document == null)
                return;
            WwftDocuments.Remove(document);
            // Only documents that were already stored are recorded for soft deletion on Save.
            if (document.Status != DataStatus.New)
                _removedWwftDocuments.Add(id);
        }

        #endregion

        #region Contact persons, cases, extra fields and labels

        /// <summary>The contact persons of the relation; new ones added here are saved with it.</summary>
        public List<ContactPerson> ContactPersons
        {
            get
            {
                // Loaded once and kept, starting empty for a new relation. The cached list itself
                // is returned, so removing a person from it does not delete that person; Save only
                // saves the persons still in the list.
                if (_contactPersons == null)
                {
                    var list = new ContactPersonList();
                    if (!IsNew)
                        list.ReadList(new ContactPersonFilter { ClientId = Id });
                    _contactPersons = list.ToList();
                }
                return _contactPersons;
            }
        }

        /// <summary>A case the relation is a party of, with its link.</summary>
        public class CaseRelationship
        {
            internal CaseRelationship(Case c, CaseClient relationship)
            {
                Case = c;
                Relationship = relationship;
            }

            public Case Case { get; }
            public CaseClient Relationship { get; }
        }

        /// <summary>Every link of the relation to a case that is not deleted, by case name.</summary>
        public ICollection<CaseRelationship> GetAllCaseRelationships()
        {
            var links = new CaseClientList();
            links.ReadList(new CaseClientRelationshipFilter { ClientId = Id });
            // With no links, the case query is skipped.
            if (links.Count == 0)
                return new List<CaseRelationship>();
            var cases = new CaseList();
            // All linked cases are read in one query, with duplicate case ids removed.
            cases.ReadList(new CaseFilter { CaseIds = links.Select(link => link.CaseId).Distinct().ToList() });
            // Links whose case the query did not return are dropped. There is one entry per link,
            // so two links to the same case give two entries.
            return links.Where(link => cases.Any(c => c.Id == link.CaseId))
                        .Select(link => new CaseRelationship(cases.First(c => c.Id == link.CaseId), link))
                        .OrderBy(relationship => relationship.Case.Name)
                        .ToList();
        }

        /// <summary>
        /// Calls ExtraField.GetValues on every access; this class keeps no copy of the result.
        /// </summary>
        public IDictionary<ExtraField, string> ExtraFieldValues => ExtraField.GetValues(TableName, Id);

        public IEnumerable<Tag> GetAllTags() => _tagLinks.GetAll(Id);

        public void AddTag(Tag tag) => _tagLinks.Add(Id, tag);

        public void RemoveTag(Tag tag) => _tagLinks.Remove(Id, tag);

        /// <summary>The codes of the relation's labels, comma separated.</summary>
        public string Tags => string.Join(", ", GetAllTags().Select(tag => tag.Code));

        #endregion

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            Number = cmd.GetString("ClientsNumber");
            Type = (ClientType)cmd.GetInteger("ClientsType");
            // The type as read becomes the baseline that Save compares against to decide whether
            // to call ConvertType.
            PreviousType = Type;
            CompanyName = cmd.GetString("ClientsCompanyName");
            CompanyPrefix = cmd.GetString("ClientsCompanyNamePrefix");
            Initials = cmd.GetString("ClientsInitials");
            FirstName = cmd.GetString("ClientsFirstName");
            CallName = cmd.GetString("ClientsCallName");
            LastNamePrefix = cmd.GetString("ClientsLastnamePrefix");
            Surname = cmd.GetString("ClientsLastname");
            Sex = cmd.GetInteger("ClientsSex");
            BirthDate = cmd.GetDateTime("ClientsBirthDate");
            SocialSecurityNumber = cmd.GetString("ClientsSocialSecurityNumber");
            AlienNumber = cmd.GetString("ClientsAlienNumber");
            // The raw stored value goes into the field, not through AddressHead, so a blank head
            // stays blank.
            _addressHead = cmd.GetString("ClientsAddressHead");
            StreetName = cmd.GetString("ClientsAddress");
            StreetNumber = cmd.GetString("ClientsHouseNumber");
            PostalCode = cmd.GetString("ClientsPostalCode");
            City = cmd.GetString("ClientsCity");
            State = cmd.GetString("ClientsState");
            Country = cmd.GetString("ClientsCountry");
            TradeRegisterNumber = cmd.GetString("ClientsTradeRegisterNumber");
            VatNumber = cmd.GetString("ClientsVatNumber");
            OinNumber = cmd.GetString("ClientsOinGovernmentNumber");
            CategoryId = cmd.GetGuid("ClientsCategaryGUID");
            Memo = cmd.GetString("ClientsMemo");
            Language = (Language)cmd.GetInteger("ClientsLanguage");
            NoVat = cmd.GetBoolean("ClientsNoVat");
            OutsideEU = cmd.GetBoolean("ClientsOutsideEU");
            SendPdfInvoice = cmd.GetBoolean("ClientsSendPdfInvoice");
            UseEconnect = cmd.GetBoolean("ClientsUseEconnect");
            UseLedes = cmd.GetBoolean("ClientsUseLedes");
            BillingEmailAddress = cmd.GetString("ClientsBillingEmailAddress");
            BillingCCEmailAddress = cmd.GetString("ClientsBillingCCEmailAddress");
            BillingBCCEmailAddress = cmd.GetString("ClientsBillingBCCEmailAddress");
            EconnectRecipient = cmd.GetString("ClientsEconnectRecipient");
            // Clearing the caches makes the children reload for the relation as just read.
            _contactRows = null;
            _extraAddresses = null;
            _wwftDocuments = null;
            _contactPersons = null;
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue("ClientsNumber", DbValue.Text(Number));
            cmd.AddValue("ClientsType", (int)Type);
            cmd.AddValue("ClientsCompanyName", DbValue.Text(CompanyName));
            cmd.AddValue("ClientsCompanyNamePrefix", DbValue.Text(CompanyPrefix));
            cmd.AddValue("ClientsInitials", DbValue.Text(Initials));
            cmd.AddValue("ClientsFirstName", DbValue.Text(FirstName));
            cmd.AddValue("ClientsCallName", DbValue.Text(CallName));
            cmd.AddValue("ClientsLastnamePrefix", DbValue.Text(LastNamePrefix));
            cmd.AddValue("ClientsLastname", DbValue.Text(Surname));
            cmd.AddValue("ClientsSex", Sex);
            cmd.AddValue("ClientsBirthDate", DbValue.Of(BirthDate));
            cmd.AddValue("ClientsSocialSecurityNumber", DbValue.Text(SocialSecurityNumber));
            cmd.AddValue("ClientsAlienNumber", DbValue.Text(AlienNumber));
            // The raw field is written, so the derived head is never stored in place of a blank
            // one.
            cmd.AddValue("ClientsAddressHead", _addressHead);
            cmd.AddValue("ClientsAddress", DbValue.Text(StreetName));
            cmd.AddValue("ClientsHouseNumber", DbValue.Text(StreetNumber));
            cmd.AddValue("ClientsPostalCode", DbValue.Text(PostalCode));
            cmd.AddValue("ClientsCity", DbValue.Text(City));
            cmd.AddValue("ClientsState", DbValue.Text(State));
            cmd.AddValue("ClientsCountry", DbValue.Text(Country));
            cmd.AddValue("ClientsTradeRegisterNumber", DbValue.Text(TradeRegisterNumber));
            cmd.AddValue("ClientsVatNumber", DbValue.Text(VatNumber));
            cmd.AddValue("ClientsOinGovernmentNumber", DbValue.Text(OinNumber));
            cmd.AddValue("ClientsCategaryGUID", DbValue.Of(CategoryId));
            cmd.AddValue("ClientsMemo", DbValue.Text(Memo));
            cmd.AddValue("ClientsLanguage", (int)Language);
            cmd.AddValue("ClientsNoVat", NoVat);
            cmd.AddValue("ClientsOutsideEU", OutsideEU);
            cmd.AddValue("ClientsSendPdfInvoice", SendPdfInvoice);
            cmd.AddValue("ClientsUseEconnect", UseEconnect);
            cmd.AddValue("ClientsUseLedes", UseLedes);
            cmd.AddValue("ClientsBillingEmailAddress", DbValue.Text(BillingEmailAddress));
            cmd.AddValue("ClientsBillingCCEmailAddress", DbValue.Text(BillingCCEmailAddress));
            cmd.AddValue("ClientsBillingBCCEmailAddress", DbValue.Text(BillingBCCEmailAddress));
            cmd.AddValue("ClientsEconnectRecipient", DbValue.Text(EconnectRecipient));
        }

        public override DataValidation Validate()
        {
            DataValidation validation = base.Validate();
            // A private person needs a surname, and the two organisation types need a company
            // name. The Default type needs neither.
            if (Type == ClientType.PrivatePerson && string.IsNullOrWhiteSpace(Surname))
                validation.AddMessage("U heeft geen achternaam opgegeven.");
            if ((Type == ClientType.OneContactPerson || Type == ClientType.ManyContactPersons) && string.IsNullOrWhiteSpace(CompanyName))
                validation.AddMessage("U heeft geen bedrijfsnaam opgegeven.");
            // Only billing addresses that are not blank are checked; each invalid one adds a
            // warning.
            foreach (string email in new[] { BillingEmailAddress, BillingCCEmailAddress, BillingBCCEmailAddress }.Where(e => !string.IsNullOrWhiteSpace(e)))
            {
                if (!MailTools.ValidateEmailAddress(email))
                    validation.AddMessage(string.Format("Het door u ingevoerde e-mailadres {0} is geen geldig e-mailadres.", email), DataValidationEnumeration.Warning);
            }
            return validation;
        }

        /// <summary>Saves the relation with its contact information, addresses, documents and contact persons in one transaction.</summary>
        public override void Save()
        {
            Transactions.Run(() =>
            {
                // Converts only a stored relation whose type as read was not Default and has since
                // changed. This runs before base.Save so that the name changes it makes are
                // written in the same row.
                if (!IsNew && PreviousType != ClientType.Default && PreviousType != Type)
                    ConvertType();
                base.Save();
                // Contact information is written only when it was loaded or set.
                _contactRows?.Save(Id);
                SaveExtraAddresses();
                SaveWwftDocuments();
                if (_contactPersons != null)
                {
                    foreach (ContactPerson person in _contactPersons)
                    {
                        // Setting ClientId each time gives contact persons added before the
                        // relation's first save the relation's key.
                        person.ClientId = Id;
                        person.Save();
                    }
                }
                // Moves the baseline forward, so a second Save does not convert again.
                PreviousType = Type;
            });
        }

        /// <summary>
        /// From an organisation with contact persons to a person or an organisation with one contact:
        /// the only contact person's name and contact information move to the relation. The other way
        /// round the relation's person name becomes a contact person, and its birth date, BSN and
        /// alien number are dropped.
        /// </summary>
        private void ConvertType()
        {
            // With two or more contact persons nothing moves, and the persons are kept.
            if (PreviousType == ClientType.ManyContactPersons && ContactPersons.Count == 1)
            {
                ContactPerson person = ContactPersons[0];
                // A surname already on the relation is kept, and the person's name is not copied
                // over it.
                if (string.IsNullOrWhiteSpace(Surname))
                {
                    Initials = person.Initials;
                    FirstName = person.FirstName;
                    CallName = person.CallName;
                    LastNamePrefix = person.SurnamePrefix;
                    Surname = person.Surname;
                    Sex = person.Sex;
                }
                // The person's contact information is added as new rows of the relation's own.
                foreach (Contact contact in person.GetAllContact())
                    AddContact(contact.Type, contact.Value);
                // Deleted at once, inside the running transaction. The cache is then cleared so
                // that Save does not save the deleted person again.
                person.Delete();
                _contactPersons.Clear();
            }
            else if (Type == ClientType.ManyContactPersons && PreviousType != ClientType.ManyContactPersons)
            {
                // A contact person is made only when there is a name to carry over.
                if (!string.IsNullOrWhiteSpace(Surname) || !string.IsNullOrWhiteSpace(FirstName))
                {
                    ContactPersons.Add(new ContactPerson
                    {
                        ClientId = Id,
                        Initials = Initials,
                        FirstName = FirstName,
                        CallName = CallName,
                        SurnamePrefix = LastNamePrefix,
                        Surname = Surname,
                        Sex = Sex
                    });
                }
                // The relation itself no longer holds a person, so its personal fields are
                // cleared.
                Initials = FirstName = CallName = LastNamePrefix = Surname = string.Empty;
                BirthDate = NorlaniaTypeConverter.DateUnknown;
                SocialSecurityNumber = AlienNumber = string.Empty;
            }
        }

        private void SaveExtraAddresses()
        {
            // Soft deletes run first, before any inserts or updates.
            foreach (Guid id in _removedExtraAddresses)
                MarkDeleted("ExtraAddresses", id);
            _removedExtraAddresses.Clear();
            // When the list was never loaded it cannot have been edited, so there is nothing more
            // to write.
            if (_extraAddresses == null)
                return;
            foreach (ExtraAddress address in _extraAddresses.Where(a => a.Status != DataStatus.Unchanged))
            {
                // A New address is inserted with its key; a Modified one is updated by its key.
                using (IDbInsertOrUpdateCommand cmd = Writer("ExtraAddresses", address.Id, address.Status == DataStatus.New))
                {
                    cmd.AddValue("ExtraAddressesClientGUID", Id);
                    cmd.AddValue("ExtraAddressesAddressHead", address.AddressHead);
                    cmd.AddValue("ExtraAddressesAddress", address.StreetName);
                    cmd.AddValue("ExtraAddressesHouseNumber", address.StreetNumber);
                    cmd.AddValue("ExtraAddressesPostalCode", address.PostalCode);
                    cmd.AddValue("ExtraAddressesCity", address.City);
                    cmd.AddValue("ExtraAddressesState", address.State);
                    cmd.AddValue("ExtraAddressesCountry", address.Country);
                    cmd.AddValue("ExtraAddressesIsMailingAddress", address.IsMailingAddress);
                    cmd.Execute();
                }
                // Reset so that the next Save skips this address until it is edited again.
                address.Status = DataStatus.Unchanged;
            }
        }

        private void SaveWwftDocuments()
        {
            foreach (Guid id in _removedWwftDocuments)
                MarkDeleted("WwftDocuments", id);
            _removedWwftDocuments.Clear();
            if (_wwftDocuments == null)
                return;
            foreach (WwftDocument document in _wwftDocuments.Where(d => d.Status != DataStatus.Unchanged))
            {
                // Same insert-or-update choice as for extra addresses.
                using (IDbInsertOrUpdateCommand cmd = Writer("WwftDocuments", document.Id, document.Status == DataStatus.New))
                {
                    cmd.AddValue("WwftDocumentsClientGUID", Id);
                    cmd.AddValue("WwftDocumentsType", (byte)document.DocumentType);
                    // DbValue.Of converts the date for storage, just as it does for BirthDate.
                    cmd.AddValue("WwftDocumentsDate", DbValue.Of(document.Date));
                    cmd.AddValue("WwftDocumentsFileName", document.FileName);
                    cmd.Execute();
                }
                document.Status = DataStatus.Unchanged;
            }
        }

        /// <summary>An insert (with the key) or update (of that key) of a row of a child table, with its modification time set.</summary>
        private static IDbInsertOrUpdateCommand Writer(string table, Guid id, bool insert)
        {
            // Column names are built from the table name, so "ExtraAddresses" gives
            // "ExtraAddressesGUID" and "ExtraAddressesLastModifiedTime". The caller disposes the
            // command.
            IDbInsertOrUpdateCommand cmd;
            if (insert)
            {
                cmd = DataCommandFactory.Instance.GetInsertDataCommand();
                cmd.AddValue(table + "GUID", id);
            }
            else
            {
                IDbUpdateCommand update = DataCommandFactory.Instance.GetUpdateDataCommand();
                update.Where.AddWhere(table + "GUID", id);
                cmd = update;
            }
            cmd.TableName = table;
            // Both inserts and updates get the local current time.
            cmd.AddValue(table + "LastModifiedTime", DateTime.Now);
            return cmd;
        }

        /// <summary>
        /// A soft delete: the row stays, with its IsDeleted flag set and its modification time
        /// updated, and the loaders leave it out.
        /// </summary>
        private static void MarkDeleted(string table, Guid id)
        {
            using (IDbUpdateCommand cmd = DataCommandFactory.Instance.GetUpdateDataCommand())
            {
                cmd.TableName = table;
                cmd.AddValue(table + "IsDeleted", true);
                cmd.AddValue(table + "LastModifiedTime", DateTime.Now);
                cmd.Where.AddWhere(table + "GUID", id);
                cmd.Execute();
            }
        }
    }
}
