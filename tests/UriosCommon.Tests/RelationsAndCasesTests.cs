/*
 * Tests clients (relations) and cases against the shared test database: saving and reading parties
 * with shares and roles, case filters, archive and debtor numbering, merging relations, the grid
 * controllers for relations, cases, contact persons and incasso claims, the contact-information
 * reader, stored files, reading a saved e-mail and client validation. Most tests build their data
 * with two helpers: NewPerson saves a private-person client, and NewCase saves a case with its
 * parties before it returns. Tests that change an office setting restore it in a finally block,
 * because that setting persists in the shared database for every later test.
 */
using System;
using System.Linq;
using Ixmemex.DataControllers.CaseControllers;
using Ixmemex.DataControllers.FileControllers;
using Ixmemex.DataControllers.IncassoClaimControllers;
using Ixmemex.DataModels.IncassoClaimModels;
using Ixmemex.DataControllers.RelationControllers;
using Ixmemex.DataModels;
using Ixmemex.DataModels.CaseModels;
using Ixmemex.DataModels.RelationModels;
using Norlania.BusinessLogic;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.DataQueryReaders;
using UriosCommon.DatabaseLayer.Enumerations;
using Xunit;

namespace UriosCommon.Tests
{
    [Collection("Database")]
    public class RelationsAndCasesTests
    {
        public RelationsAndCasesTests(DatabaseFixture db) { }

        /// <summary>
        /// The optional e-mail address is added before Save, so it is stored together with the
        /// client.
        /// </summary>
        private static Client NewPerson(string surname, string email = null)
        {
            var client = new Client { Type = ClientType.PrivatePerson, Initials = "J.", Surname = surname, StreetName = "Dorpsstraat", StreetNumber = "1", PostalCode = "1234 AB", City = "Utrecht" };
            if (email != null)
                client.AddContact(ContactInformationTypeEnumeration.Email, email);
            client.Save();
            return client;
        }

        private static Case NewCase(string name, params (Client client, int role, decimal share)[] parties)
        {
            var c = new Case { Name = name, Number = "D-" + name };
            foreach (var party in parties)
                c.AddParty(party.client.Id, party.share, Trivalent.False, party.role, "ref " + party.client.Surname);
            c.Save();
            return c;
        }

        [Fact]
        public void CaseWithSeveralClientsAndRolesIsSavedAndReadBack()
        {
            Client first = NewPerson("Bakker");
            Client second = NewPerson("Visser");
            Client opponent = NewPerson("Smit");
            // The shares of the two clients, 0.6 and 0.4, sum to the 1 asserted below. The
            // opponent's share is 0.
            Case c = NewCase("Huurgeschil", (first, 0, 0.6m), (second, 0, 0.4m), (opponent, 1, 0m));

            var read = new Case(c.Id);
            var parties = read.GetAllPartyRelationships().ToList();
            Assert.Equal(3, parties.Count);
            Assert.Equal(1m, read.CaseForClientPercentageSum);
            Assert.Equal("Wederpartij", parties.Single(p => p.Client.Id == opponent.Id).Relationship.Role.Name);
            // Only the two clients count as payable, not the opponent.
            Assert.Equal(2, read.GetPayableRelationships().Count);
            Assert.Equal("ref Visser", CaseClient.GetCaseClient(c.Id, second.Id).YourReference);

            Guid secondLink = parties.Single(p => p.Client.Id == second.Id).Relationship.RelationshipId;
            // Keeps the share at 0.4 but changes pro deo to True and the reference to "nieuw". The
            // Save call below persists both this change and the removal on the next line.
            read.UpdateClientRelationship(secondLink, second.Id, 0.4m, Trivalent.True, 0, "nieuw", Guid.Empty);
            read.RemoveClientRelationship(parties.Single(p => p.Client.Id == opponent.Id).Relationship.RelationshipId);
            read.Save();

            var again = new Case(c.Id);
            Assert.Equal(2, again.GetAllPartyRelationships().Count());
            CaseClient updated = again.GetClientRelationshipByRelationshipId(secondLink).Relationship;
            Assert.Equal(Trivalent.True, updated.IsProDeo);
            Assert.Equal("nieuw", updated.YourReference);
            Assert.Contains(new Client(first.Id).GetAllCaseRelationships(), r => r.Case.Id == c.Id && r.Relationship.Percentage == 0.6m);
            // After the removal the opponent is linked to no case at all.
            Assert.Empty(new Client(opponent.Id).GetAllCaseRelationships());
        }

        [Fact]
        public void CaseFilterOnClientAndPhaseUsesCaseColumnsOnly()
        {
            Client client = NewPerson("Mulder");
            Case open = NewCase("Arbeidszaak", (client, 0, 1m));
            Case archived = NewCase("Oude zaak", (client, 0, 1m));
            archived.SetPhase((int)CasePhase.Archived);

            var cases = new CaseList();
            // NotArchived leaves out the archived case, even though both cases belong to the same
            // client.
            cases.ReadList(new CaseFilter { ClientId = client.Id, NotArchived = true });
            Assert.Equal(new[] { open.Id }, cases.Select(x => x.Id));
            Assert.True(new Case(archived.Id).CasePhase == CasePhase.Archived);
        }

        [Fact]
        public void ArchiveNumbersByCodeCountOnAndANumberInUseIsRefused()
        {
            Case first = NewCase("Archief een");
            Case second = NewCase("Archief twee");
            var date = new DateTime(2031, 5, 1);

            // Archive numbers are the year followed by a four-digit counter, so the first number
            // for 2031 is "2031-0001".
            string number = NumberGenerator.Instance.GenerateNewArchiveNumber(date, Guid.Empty, Guid.Empty);
            Assert.Equal("2031-0001", number);
            Assert.True(NumberGenerator.Instance.ClaimArchiveNumber(number, first.Id));
            // Claiming again for the same case succeeds, but a different case is refused.
            Assert.True(NumberGenerator.Instance.ClaimArchiveNumber(number, first.Id));
            Assert.False(NumberGenerator.Instance.ClaimArchiveNumber(number, second.Id));
            // After a claim the generator moves on to the next counter.
            Assert.Equal("2031-0002", NumberGenerator.Instance.GenerateNewArchiveNumber(date, Guid.Empty, Guid.Empty));
            // A blank number can never be claimed.
            Assert.False(NumberGenerator.Instance.ClaimArchiveNumber(" ", second.Id));

            first.ArchiveNumber = number;
            first.SetPhase((int)CasePhase.Archived);
            // Once the registered numbers are reset, the number kept on the first case, which is
            // archived with it, must still cause the refusal.
            NumberGenerator.Instance.ResetRegisteredNumbers();
            Assert.False(NumberGenerator.Instance.ClaimArchiveNumber(number, second.Id));
        }

        [Fact]
        public void MergingTwoRelationsMovesCasesContactsAndPersons()
        {
            Client keep = NewPerson("Jong", "jong@example.nl");
            // Both relations share one e-mail address, so after the merge RemoveContactDuplicates
            // must leave a single copy.
            Client merged = NewPerson("Jong", "jong@example.nl");
            merged.AddContact(ContactInformationTypeEnumeration.Telephone, "030-1234567");
            merged.AddExtraAddress("", "Postbus", "12", "3500 AA", "Utrecht", "", true);
            merged.ContactPersons.Add(new ContactPerson { Surname = "Assistent" });
            merged.Save();
            Case c = NewCase("Erfenis", (merged, 0, 1m));

            // The order matters: Merge moves the cases, contacts, addresses and contact persons
            // first, and only then is the merged relation deleted.
            keep.Merge(merged.Id);
            merged.Delete();
            keep.RemoveContactDuplicates();

            var read = new Client(keep.Id);
            Assert.Equal(new[] { c.Id }, read.GetAllCaseRelationships().Select(r => r.Case.Id));
            Assert.Single(read.GetEmailAddresses());
            Assert.Contains("030-1234567", read.GetAllPhoneAndMobileNumbers());
            Assert.True(read.GetMailingAddress().IsMailingAddress);
            Assert.Equal("Assistent", read.ContactPersons.Single().Surname);
            var all = new ClientList();
            all.ReadList(new ClientFilter { ClientIds = new[] { keep.Id, merged.Id } });
            // Asking for both ids returns only the kept relation, which shows the merged one is
            // gone.
            Assert.Equal(new[] { keep.Id }, all.Select(x => x.Id));
        }

        [Fact]
        public void RelationGridShowsNamesAddressesContactsAndFiltersOnCases()
        {
            var company = new Client { Type = ClientType.ManyContactPersons, CompanyName = "Bouw BV", City = "Delft", Number = "7001" };
            company.AddContact(ContactInformationTypeEnumeration.Email, "info@bouw.example");
            company.ContactPersons.Add(new ContactPerson { Surname = "Dekker", CallName = "Piet" });
            company.Save();
            Client person = NewPerson("Willems");
            Case c = NewCase("Bouwgeschil", (company, 1, 0m));

            var controller = new RelationGridController { Config = LocalConfig.Instance };
            // The grid model is keyed by client id, so each line is looked up with TryGetValue.
            var model = (GridDataModel)controller.GetDataModel(new ClientFilter { ClientIds = new[] { company.Id, person.Id } });
            Assert.True(model.TryGetValue(company.Id, out RelationGridLineDataModel line));
            Assert.Equal("Bouw BV", line.Name);
            Assert.Equal("info@bouw.example", line.EmailAddressesString);
            // Contact-person names are shown with the call name first.
            Assert.Contains("Piet Dekker", line.ContactPersonNames);
            Assert.Equal(2, model.Count);

            // Role number 1 together with the case id keeps only the company, which is the
            // opponent in that case, and drops the person, who has no role in it.
            var withRole = (GridDataModel)controller.GetDataModel(new ClientFilter { ClientIds = new[] { company.Id, person.Id }, RoleNumber = 1, CaseId = c.Id });
            Assert.Equal(new[] { company.Id }, withRole.GetAllLines<RelationGridLineDataModel>().Select(l => l.Id));
        }

        [Fact]
        public void CaseGridShowsPartiesAndEscrowOfFilteredCases()
        {
            Client client = NewPerson("Peters");
            Case c = NewCase("Schadeclaim", (client, 0, 1m));
            c.ProsecutionNumber = "12/345";
            c.Save();

            var controller = new CaseGridController { Config = LocalConfig.Instance };
            var model = (GridDataModel)controller.GetDataModel(new CaseFilter { ClientId = client.Id });
            CaseGridLineDataModel line = model.GetAllLines<CaseGridLineDataModel>().Single();
            Assert.Equal(c.Id, line.Id);
            Assert.Contains("Peters", line.PartyNames);
            // The prosecution number appears among the other numbers with the prefix "parket: ".
            Assert.Contains("parket: 12/345", line.OtherNumbers);
            // A case without escrow shows no escrow total at all, rather than zero.
            Assert.Null(line.EscrowTotal);
        }

        [Fact]
        public void ReaderGivesRelationsWithContactPersonsAndTheirEmailAddresses()
        {
            var company = new Client { Type = ClientType.ManyContactPersons, CompanyName = "Handel BV" };
            var person = new ContactPerson { Surname = "Kok", Initials = "A." };
            // The e-mail address belongs to the contact person, not to the company, so the reader
            // must link the two.
            person.AddContact(ContactInformationTypeEnumeration.Email, "kok@handel.example");
            company.ContactPersons.Add(person);
            company.Save();

            Client read = ClientWithContactInformationReader.ReadQuery(new ClientFilter { ClientIds = new[] { company.Id } }).Single();
            var email = read.GetAllEmailAddressesWithContactPerson().Single();
            Assert.Equal("kok@handel.example", email.ContactInformation);
            // The contact-person name is built from the initials followed by the surname.
            Assert.Equal("A. Kok", email.ContactPersonName);
            Assert.Equal(person.Id, read.GetAllContactInfo().Single().ContactPersonId);
        }

        [Fact]
        public void DebtorNumbersAreGivenPerMonth()
        {
            try
            {
                // With monthly numbering, a debtor number is the year and month followed by a
                // three-digit counter: 3 February 2030 gives 203002001.
                Configuration.Instance.SetOfficeSetting("ClientsNumberMethod", (int)Configuration.NumberMethod.MonthlyIncreaseNumbering);
                string number = NumberGenerator.Instance.GenerateNewClientNumber(new DateTime(2030, 2, 3));
                Assert.Equal("203002001", number);
                var client = new Client { Type = ClientType.PrivatePerson, Surname = "Eerste", Number = number };
                client.Save();
                // The counter continues from the saved client's number within the same month, so
                // the day does not matter.
                Assert.Equal("203002002", NumberGenerator.Instance.GenerateNewClientNumber(new DateTime(2030, 2, 28)));
                Assert.True(ClientLogic.CheckDebtorCode(client));
            }
            finally
            {
                Configuration.Instance.SetOfficeSetting("ClientsNumberMethod", (int)Configuration.NumberMethod.None);
            }
        }

        [Fact]
        public void ContactPersonGridShowsPersonsWithTheirCasesAndLabelsShowOnCaseLines()
        {
            var company = new Client { Type = ClientType.Organization, CompanyName = "Zorg BV" };
            var person = new ContactPerson { Surname = "Hendriks", CallName = "Els", BusinessUnit = "Juridische zaken" };
            person.AddContact(ContactInformationTypeEnumeration.Telephone, "010-7654321");
            company.ContactPersons.Add(person);
            company.Save();
            Case c = NewCase("Zorgcontract", (company, 0, 1m));
            // The cases are linked per client, and person.Save stores the link, as the read-back
            // from a fresh instance checks.
            person.SaveCasesForClient(company.Id, new System.Collections.Generic.List<Guid> { c.Id });
            person.Save();
            Assert.Equal(new[] { c.Id }, new ContactPerson(person.Id).GetCaseIdsForClient(company.Id));

            var persons = (GridDataModel)new ContactPersonGridController { Config = LocalConfig.Instance }.GetDataModel(new ContactPersonFilter { ClientId = company.Id });
            ContactPersonGridLineDataModel line = persons.GetAllLines<ContactPersonGridLineDataModel>().Single();
            // The line reads "surname, call name (business unit)".
            Assert.Equal("Hendriks, Els (Juridische zaken)", line.BusinessUnitAndPersonName);
            Assert.Equal("010-7654321", line.PhoneNumbersString);
            // Each case is shown as its name followed by its number in brackets. NewCase sets that
            // number to "D-" plus the name.
            Assert.Equal("Zorgcontract (D-Zorgcontract)", line.CasesString);

            var tag = new Tag { Code = "SPOED", Color = 255, AvailableForCases = true };
            tag.Save();
            c.AddTag(tag);
            // Adding the same tag twice still shows one label on the case line.
            c.AddTag(tag);
            var cases = (GridDataModel)new CaseGridController { Config = LocalConfig.Instance }.GetDataModel(new CaseFilter { CaseId = c.Id, TagId = tag.Id });
            Assert.Equal("SPOED", cases.GetAllLines<CaseGridLineDataModel>().Single().Labels.Single().Code);
        }

        [Fact]
        public void IncassoClaimsOfACaseShowWithTheirClient()
        {
            Client debtor = NewPerson("Schuldenaar");
            // The debtor is linked with role 3.
            Case c = NewCase("Incasso", (debtor, 3, 0m));
            var claim = new IncassoClaim { CaseId = c.Id, ClientId = debtor.Id, InvoiceNumber = "F-17", Amount = 250m, IsPaid = Trivalent.No };
            Assert.Equal(DataValidationEnumeration.Valid, claim.Validate().Validation);
            claim.Save();
            // A claim with no invoice number and no amount does not validate.
            Assert.Equal(DataValidationEnumeration.Error, new IncassoClaim { CaseId = c.Id, ClientId = debtor.Id }.Validate().Validation);

            var model = (GridDataModel)new IncassoClaimGridController { Config = LocalConfig.Instance }.GetDataModel(new IncassoClaimFilter { CaseId = c.Id });
            IncassoClaimDataModel line = model.GetAllLines<IncassoClaimDataModel>().Single();
            Assert.Equal(250m, line.IncassoClaimAmount);
            Assert.Equal("Deels voldaan", line.IncassoClaimIsPaidDisplayValue);
            // The client is shown as surname, then initials.
            Assert.Equal("Schuldenaar, J.", line.GetClientLastNameFirstName);
        }

        [Fact]
        public void FilesAreStoredByKeyAndReplacedInPlace()
        {
            var files = new FileController();
            // A random key keeps the row apart from files that other runs stored.
            string key = "Template_" + Guid.NewGuid();
            var first = files.InsertOrUpdateFileContent(key, new byte[] { 1, 2, 3 });
            var second = files.InsertOrUpdateFileContent(key, new byte[] { 4 });
            // A second write under the same key updates the existing row instead of adding one.
            Assert.Equal(first.Id, second.Id);
            Assert.Equal(new byte[] { 4 }, files.GetModel(key).FileContent);
            files.DeleteFileContent(key);
            Assert.Null(files.GetModel(key));
        }

        [Fact]
        public void SavedEmailShowsSubjectSenderAndRecipients()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".eml");
            System.IO.File.WriteAllText(file, "From: =?utf-8?q?J=C3=A9_Jansen?= <je@example.nl>\r\nTo: piet@example.nl\r\nSubject: Dagvaarding\r\n\r\nTekst\r\n");
            try
            {
                // The extension is passed without a dot and in capitals.
                Assert.True(MessageReader.IsSupportedExtension("EML"));
                Assert.False(MessageReader.IsSupportedExtension("DOCX"));
                MessageReaderInfo info = MessageReader.GetMessageReaderInfo(file);
                Assert.Equal("Dagvaarding", info.Subject);
                Assert.Contains("Jé Jansen", info.From);
                Assert.Contains("piet@example.nl", info.To);
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        [Fact]
        public void ValidationAsksForTheNameOfThePersonOrCompany()
        {
            // A private person needs a surname. For a client with one contact person, a surname
            // alone is not enough and a company name is needed.
            Assert.Equal(DataValidationEnumeration.Error, new Client { Type = ClientType.PrivatePerson }.Validate().Validation);
            Assert.Equal(DataValidationEnumeration.Error, new Client { Type = ClientType.OneContactPerson, Surname = "X" }.Validate().Validation);
            Assert.Equal(DataValidationEnumeration.Valid, new Client { Type = ClientType.OneContactPerson, CompanyName = "X BV" }.Validate().Validation);
            Assert.False(MailTools.ValidateEmailAddress("geen adres"));
        }
    }
}
