/*
 * Exercises SaveEmailViewModel against seeded client, contact and case rows and a throwaway folder
 * tree on disk. The constructor runs anew for each test. It builds a subfolder template and an
 * empty case folder under a unique temp root, points the shared office settings at them, wipes
 * five tables and inserts clients, contact data, four cases and their links. Each test then builds
 * the view model from mail items made by Mail and checks which cases the addresses match, how the
 * dropdown and file names are formed, and, in one test, what the host writes to disk. Dispose
 * removes the temp root again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MideNia.ViewModels;
using Microsoft.Office.Interop.Outlook;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.Tests;
using Xunit;

namespace MideNia.ViewModels.Tests
{
    /// <summary>
    /// The Outlook add-in's view model on a database with relations and cases. The host's part
    /// (OutlookAddInHost.Program.SaveToCaseFolder, the example host) is what the add-in does with the user's choice: save the mail and its
    /// attachments into the chosen subfolder of the case folder.
    /// </summary>
    [Collection("Database")]
    public class SaveEmailViewModelTests : IDisposable
    {
        /// <summary>
        /// A new Guid per test instance keeps tests from sharing folders; Dispose deletes this
        /// whole tree recursively.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "midenia_" + Guid.NewGuid().ToString("N"));
        private readonly string _caseFolder;
        private readonly Guid _jansenCase, _jansenArchivedCase, _bakkerCase;

        public SaveEmailViewModelTests(DatabaseFixture db)
        {
            // The template's three relative folders, "Correspondentie", its "E-mail" child and
            // "Processtukken", are what the view model later offers as Subfolders.
            string template = Path.Combine(_root, "Sjabloon");
            Directory.CreateDirectory(Path.Combine(template, "Correspondentie", "E-mail"));
            Directory.CreateDirectory(Path.Combine(template, "Processtukken"));
            _caseFolder = Path.Combine(_root, "Dossiers", "Jansen");
            Directory.CreateDirectory(_caseFolder);
            // These settings live on a shared singleton, so each constructor sets them again; the
            // last test blanks the root after this has run.
            Configuration.Instance.SetOfficeSetting("SubfolderRootFolder", template);
            Configuration.Instance.SetOfficeSetting("SubfolderEmailFolder", Path.Combine("Correspondentie", "E-mail"));

            // Link rows go before the clients, contact persons and cases they point to, and every
            // row from earlier tests is gone before seeding starts.
            foreach (string table in new[] { "CaseForClient", "Cases", "ContactInformation", "ContactPersons", "Clients" })
            {
                using (var delete = DataCommandFactory.Instance.GetDeleteDataCommand()) { delete.TableName = table; delete.Execute(); }
            }
            Guid jansen = Insert("Clients", ("Lastname", "Jansen"));
            Guid bakkerBv = Insert("Clients", ("CompanyName", "Bakker BV"));
            Guid deVries = Insert("Clients", ("Lastname", "De Vries"));
            Guid piet = Insert("ContactPersons", ("ClientGUID", bakkerBv), ("Lastname", "Pieters"));
            // Jansen is found by its email entry. De Vries's only live address is stored with the
            // phone type and its email entry is marked deleted, so neither of those matches in the
            // first test.
            Insert("ContactInformation", ("ClientGUID", jansen), ("Type", (byte)ContactInformationType.Email), ("Data", "j.jansen@example.nl"));
            Insert("ContactInformation", ("ClientGUID", deVries), ("Type", (byte)ContactInformationType.Phone), ("Data", "info@devries.nl"));
            // Bakker BV has no address of its own and is reached only through its contact person's
            // email entry.
            Insert("ContactInformation", ("ContactPersonGUID", piet), ("Type", (byte)ContactInformationType.Email), ("Data", "piet@bakker.nl"));
            Insert("ContactInformation", ("ClientGUID", deVries), ("Type", (byte)ContactInformationType.Email), ("Data", "devries@example.nl"), ("IsDeleted", true));

            // Only this case has a documents folder, which is where the save test expects files to
            // land.
            _jansenCase = Insert("Cases", ("Number", "2024-002"), ("Name", "Jansen / huur"), ("Phase", (int)CasePhase.Active), ("DocumentsFolder", _caseFolder));
            _jansenArchivedCase = Insert("Cases", ("Number", "2019-007"), ("Name", "Jansen / arbeid"), ("Phase", (int)CasePhase.Archived));
            _bakkerCase = Insert("Cases", ("Number", "2024-001"), ("Name", "Bakker BV / incasso"), ("Phase", (int)CasePhase.Active));
            Guid deVriesCase = Insert("Cases", ("Number", "2023-010"), ("Name", "De Vries / letsel"), ("Phase", (int)CasePhase.Active));
            Insert("CaseForClient", ("CaseGUID", _jansenCase), ("ClientGUID", jansen), ("Percentage", 100m));
            Insert("CaseForClient", ("CaseGUID", _jansenArchivedCase), ("ClientGUID", jansen), ("Percentage", 100m));
            // Linking the contact person on this case is what lets a mail to the contact person
            // find the Bakker case.
            Insert("CaseForClient", ("CaseGUID", _bakkerCase), ("ClientGUID", bakkerBv), ("ContactPersonGUID", piet), ("Percentage", 100m));
            Insert("CaseForClient", ("CaseGUID", deVriesCase), ("ClientGUID", deVries), ("Percentage", 100m));
        }

        public void Dispose() => Directory.Delete(_root, true);

        [Fact]
        public void FindsTheCasesOfTheSendersAndRecipientsAndHidesArchivedOnes()
        {
            // The sender differs from the stored address only in letter case and still finds both
            // Jansen cases.
            var mail = Mail("J.Jansen@example.nl", "Huurcontract");
            mail.Recipients.Add(new Recipient("piet@bakker.nl", "Piet", OlMailRecipientType.olCC));
            mail.Recipients.Add("devries@example.nl");
            mail.Recipients.Add("info@devries.nl");

            var viewModel = new SaveEmailViewModel(new List<MailItem> { mail });

            // Archived matches are in the list, sorted by name, but start hidden; only the two
            // active matches are visible.
            Assert.Equal(new[] { "Bakker BV / incasso", "Jansen / arbeid", "Jansen / huur" }, viewModel.CasesForEmails.Select(c => c.Name));
            Assert.Equal(new[] { _bakkerCase, _jansenCase }, viewModel.CasesForEmails.Where(c => c.IsVisible).Select(c => c.Value.Id));

            viewModel.ToggleArchived(true);
            Assert.All(viewModel.CasesForEmails, c => Assert.True(c.IsVisible));
            viewModel.ToggleArchived(false);
            Assert.False(viewModel.CasesForEmails.Single(c => c.Value.Id == _jansenArchivedCase).IsVisible);
        }

        [Fact]
        public void MailWithoutKnownAddressFindsNoCaseButTheDropdownListsAllOpenCasesByNumberThenByName()
        {
            // With no matching address, the dropdown still holds every non-archived case twice:
            // first as "number - name" sorted by number, then as "name [number]" sorted by name.
            var viewModel = new SaveEmailViewModel(new List<MailItem> { Mail("onbekend@example.com", "Vraag") });

            Assert.Empty(viewModel.CasesForEmails);
            Assert.True(viewModel.UseCaseNumbers);
            Assert.Equal(new[]
            {
                "2023-010 - De Vries / letsel", "2024-001 - Bakker BV / incasso", "2024-002 - Jansen / huur",
                "Bakker BV / incasso [2024-001]", "De Vries / letsel [2023-010]", "Jansen / huur [2024-002]",
            }, viewModel.CasesForDropdown.Select(c => c.Name));

            viewModel.ToggleArchived(true);
            // Showing archived cases adds the archived Jansen case in both forms, four cases times
            // two entries.
            Assert.Equal(8, viewModel.CasesForDropdown.Count);
            Assert.Contains("2019-007 - Jansen / arbeid", viewModel.CasesForDropdown.Select(c => c.Name));
        }

        [Fact]
        public void SavesOneMailAndItsAttachmentsIntoTheChosenSubfolderOfTheCaseFolder()
        {
            var mail = Mail("j.jansen@example.nl", "Huurcontract: concept?");
            mail.Attachments.Add(new Attachment("concept.docx", Encoding.UTF8.GetBytes("concept")));
            mail.Attachments.Add(new Attachment("bijlage.pdf", Encoding.UTF8.GetBytes("%PDF")));

            var viewModel = new SaveEmailViewModel(new List<MailItem> { mail });

            Assert.True(viewModel.OneEmailSelected);
            // The name is the received date and time to the minute, with "u" between hour and
            // minute, then the subject with ':' and '?' replaced by '_', then ".msg"; 14:07:31
            // gives "14u07".
            Assert.Equal("2024-03-05 14u07 Huurcontract_ concept_.msg", viewModel.FileName);
            string emailFolder = Path.Combine("Correspondentie", "E-mail");
            Assert.Equal(new[] { "Correspondentie", emailFolder, "Processtukken" }, viewModel.Subfolders.OrderBy(s => s, StringComparer.Ordinal));
            // The email folder is listed before its own parent folder.
            Assert.True(viewModel.Subfolders.IndexOf(emailFolder) < viewModel.Subfolders.IndexOf("Correspondentie"));
            // Every attachment starts in the configured email subfolder and its file name carries
            // the same time prefix as the mail.
            Assert.All(viewModel.Attachments, a => Assert.Equal(emailFolder, a.SelectedSubfolder));
            Assert.Equal("2024-03-05 14u07 concept.docx", viewModel.Attachments[0].Path);

            viewModel.SelectedCase = viewModel.CasesForEmails.Single(c => c.Value.Id == _jansenCase);
            viewModel.Attachments[1].SelectedSubfolder = "Processtukken";
            // The returned paths come in order: the mail, then each attachment in list order, each
            // under the case's documents folder plus its chosen subfolder.
            List<string> saved = OutlookAddInHost.Program.SaveToCaseFolder(viewModel, mail);

            string mailFolder = Path.Combine(_caseFolder, emailFolder);
            Assert.Equal(new[]
            {
                Path.Combine(mailFolder, "2024-03-05 14u07 Huurcontract_ concept_.msg"),
                Path.Combine(mailFolder, "2024-03-05 14u07 concept.docx"),
                Path.Combine(_caseFolder, "Processtukken", "2024-03-05 14u07 bijlage.pdf"),
            }, saved);
            // The saved message keeps the original subject, unlike its file name.
            Assert.Contains("Subject: Huurcontract: concept?", File.ReadAllText(saved[0]));
            Assert.Equal("%PDF", File.ReadAllText(saved[2]));
        }

        [Fact]
        public void WithoutRootFolderThereAreNoSubfoldersAndSeveralMailsGetNoFileName()
        {
            // Overrides the root set by the constructor; with it empty there is no base path and
            // so no subfolders.
            Configuration.Instance.SetOfficeSetting("SubfolderRootFolder", string.Empty);
            var viewModel = new SaveEmailViewModel(new List<MailItem> { Mail("a@example.nl", "een"), Mail("b@example.nl", "twee") });

            Assert.False(viewModel.HasBasePath);
            Assert.Empty(viewModel.Subfolders);
            // With two mails selected no single file name is proposed and FileName stays empty.
            Assert.False(viewModel.OneEmailSelected);
            Assert.Equal(string.Empty, viewModel.FileName);
        }

        /// <summary>
        /// Every mail has the same received time, 14:07:31, which yields the "14u07" part of the
        /// names asserted above.
        /// </summary>
        private static MailItem Mail(string from, string subject) => new MailItem
        {
            SenderEmailAddress = from,
            SenderName = from,
            Subject = subject,
            Body = "Zie bijlage.",
            ReceivedTime = new DateTime(2024, 3, 5, 14, 7, 31),
        };

        /// <summary>
        /// Column names are the table name followed by the field, so ("Lastname", …) on "Clients"
        /// writes ClientsLastname. The key column is the table name plus "GUID" and gets a fresh
        /// Guid, which is returned so later rows can link to it.
        /// </summary>
        private static Guid Insert(string table, params (string Field, object Value)[] values)
        {
            Guid id = Guid.NewGuid();
            using (var insert = DataCommandFactory.Instance.GetInsertDataCommand())
            {
                insert.TableName = table;
                insert.AddValue(table + "GUID", id);
                foreach (var value in values) insert.AddValue(table + value.Field, value.Value);
                insert.Execute();
            }
            return id;
        }
    }
}
