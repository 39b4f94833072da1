/*
 * Drives the program's wizards, edit screens and commands against the shared database, then reads
 * the saved entities back to check what was stored. Each test first saves its own employee and
 * puts it on the shared MainForm instance. Dialogs raised during a click or command are answered
 * by Answering: a WinForms timer that keeps ticking while a modal loop pumps messages, so it can
 * close every modal form or fill an input box. Wizard subclasses expose the base class's
 * _wizardForm, and named private controls are reached through Field and All from Screens. Several
 * tests change office settings and set them back at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using Xunit;
using ZenvaVex.Commands;
using ZenvaVex.Controls;
using ZenvaVex.Forms;
using ZenvaVex.Forms.CaseGui;
using ZenvaVex.Forms.ClientGui;
using static ZenvaVex.Tests.Screens;

namespace ZenvaVex.Tests
{
    /// <summary>Relations and cases entered, archived, merged and written to through their screens and commands, on the database.</summary>
    [Collection("Database")]
    public class RelationsAndCasesTests
    {
        /// <summary>
        /// Saved per test instance; used as the case owner and as the expected EmployeeId of new
        /// cases.
        /// </summary>
        private readonly Employee _employee;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test saves a fresh employee with all
        /// rights.
        /// </summary>
        public RelationsAndCasesTests(DatabaseFixture db)
        {
            _employee = new Employee { FullName = "Jan Bakker", ShortName = "JB", UserRights = LawyerPermission.AllRights };
            _employee.Save();
            // MainForm.Instance outlives a single test, so the current employee and the writable
            // mode are set again each time.
            MainForm.Instance.Employee = _employee;
            MainForm.Instance.ReadOnlyMode = false;
        }

        /// <summary>
        /// Exists only to reach the wizard's form after StartWizard; the wizard's own behaviour is
        /// unchanged.
        /// </summary>
        private class OpenClientWizard : NewClientWizard
        {
            public WizardForm Form => _wizardForm;
        }

        private class OpenCaseWizard : NewCaseWizard
        {
            public WizardForm Form => _wizardForm;
        }

        /// <summary>Runs the action while a timer answers every modal dialog (OK, or the input box's value) and keeps the dialogs' captions.</summary>
        private static List<string> Answering(Action action, string inputValue = null)
        {
            // Captions are added in the order the timer finds the forms; a caller can count them
            // to know how many dialogs appeared.
            var dialogs = new List<string>();
            using (var timer = new Timer { Interval = 100 })
            {
                // The timer ticks on the UI thread even while action is blocked inside a modal
                // dialog, because ShowDialog keeps pumping messages; a tick with no modal form
                // open does nothing.
                timer.Tick += (sender, e) =>
                {
                    // ToList takes a snapshot, because closing a form changes
                    // Application.OpenForms while it is being enumerated.
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        dialogs.Add(open.Text);
                        // An input box gets inputValue in its first FlatTextBox and is confirmed
                        // with OK; with the default null the box is confirmed with that null text.
                        if (open is InputBox input)
                        {
                            All(input).OfType<FlatTextBox>().First().Text = inputValue;
                            All(input).OfType<Button>().First(b => b.Text.Trim() == "OK").PerformClick();
                        }
                        else
                        {
                            // Any other modal form is closed with Yes, which answers yes/no
                            // questions with yes and closes message boxes.
                            open.DialogResult = DialogResult.Yes;
                            open.Close();
                        }
                    }
                };
                timer.Start();
                // Runs synchronously; leaving the using block disposes the timer, so no dialog
                // opened later is answered.
                action();
            }
            return dialogs;
        }

        /// <summary>
        /// A minimal saved private person, used as a party or as a relation to merge.
        /// </summary>
        private static Client NewClient(string surname)
        {
            var client = new Client { Type = ClientType.PrivatePerson, Surname = surname, City = "Utrecht" };
            client.Save();
            return client;
        }

        /// <summary>
        /// CaseCommands' helpers are non-public static methods, so they are reached by reflection;
        /// Invoke returns the result boxed, which callers cast to bool.
        /// </summary>
        private static object CallCaseCommand(string name, params object[] arguments) =>
            typeof(CaseCommands).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, arguments);

        /// <summary>Enters a private person with the given name through the new-relation wizard, fills its address step and saves; returns the relation as read back.</summary>
        private static Client SaveRelationThroughWizard(string initials, string surname, Action<AddressPanel> fillAddresses)
        {
            // StartWizard creates the form, so Form is read only after it.
            var wizard = new OpenClientWizard();
            wizard.StartWizard();
            WizardForm form = wizard.Form;
            try
            {
                Application.DoEvents();
                // The wizard opens on the name step.
                var namePanel = (ClientPanel)form.CurrentPanel;
                Field<RadioButton>(namePanel, "_radioIsPrivatePerson").Checked = true;
                Field<FlatTextBox>(namePanel, "_textClientInitials").Text = initials;
                Field<FlatTextBox>(namePanel, "_textClientSurname").Text = surname;

                // FireNextClick moves to the address step, which fillAddresses then fills.
                form.FireNextClick();
                var addressPanel = (AddressPanel)form.CurrentPanel;
                Application.DoEvents();
                fillAddresses(addressPanel);

                // Saving may raise confirmation dialogs, so the click runs inside Answering.
                Answering(() => All(form).OfType<Button>().Single(b => b.Text.Trim() == "Opslaan").PerformClick());
            }
            finally
            {
                // Disposing in finally keeps a failed test from leaving its wizard among the open
                // forms that later tests search.
                form.Dispose();
            }

            // The new relation's id is not returned by the wizard, so it is found by surname;
            // Single throws if that surname was saved more than once.
            var clients = new ClientList();
            clients.ReadAll();
            // A new Client built from the id reads the stored values rather than the wizard's
            // copy.
            return new Client(clients.Single(c => c.Surname == surname).Id);
        }

        [Fact]
        public void ANewRelationEnteredThroughTheWizardPanelsIsSaved()
        {
            Client saved = SaveRelationThroughWizard("P.", "Wolters", addressPanel =>
            {
                ExtraAddressGroup billing = Field<ExtraAddressGroup>(addressPanel, "_billingAddressGroup");
                FlatTextBox[] texts = All(billing).OfType<FlatTextBox>().ToArray();
                // Index 0 of the billing group's text boxes is left untouched; indexes 1 to 4 take
                // street, number, postal code and city.
                texts[1].Text = "Oudegracht";
                texts[2].Text = "12";
                texts[3].Text = "3511 ab";
                texts[4].Text = "Utrecht";
            });

            Assert.Equal(ClientType.PrivatePerson, saved.Type);
            Assert.Equal("Oudegracht", saved.StreetName);
            // The postal code was typed in lower case and no country was typed, so these checks
            // cover the upper-casing and the NL default applied on the way to the database.
            Assert.Equal("3511 AB", saved.PostalCode);
            Assert.Equal("NL", saved.Country);
        }

        [Fact]
        public void AMailingAddressAddedAndRemovedAgainInTheWizardIsNotSaved()
        {
            Client saved = SaveRelationThroughWizard("Z.", "Zuidema", addressPanel =>
            {
                // Control.OnClick is protected; invoking it raises the link's Click as a mouse
                // click would.
                MethodInfo click = typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic);
                click.Invoke(Field<LinkLabel>(addressPanel, "_linkAddNewMailingAddress"), new object[] { EventArgs.Empty });
                // The add link creates exactly one mailing group, which the rest of the step fills
                // and then removes.
                ExtraAddressGroup mailing = All(addressPanel).OfType<ExtraAddressGroup>().Single(g => g.IsMailingAddress);
                FlatTextBox[] texts = All(mailing).OfType<FlatTextBox>().ToArray();
                texts[1].Text = "Postbus";
                texts[2].Text = "40";
                texts[4].Text = "Zwolle";
                // Removing the group after filling it must drop its values, so the saved relation
                // ends with no extra address.
                click.Invoke(All(mailing).OfType<LinkLabel>().Single(l => l.Text == "Verwijder adres"), new object[] { EventArgs.Empty });
            });

            Assert.Empty(saved.GetAllExtraAddress());
        }

        private class OpenContactPersonWizard : Forms.ContactPersonGui.NewContactPersonWizard
        {
            public OpenContactPersonWizard(Guid clientId) : base(clientId) { }

            public WizardForm Form => _wizardForm;
        }

        [Fact]
        public void ARelationChangedOnItsScreenIsSavedAndListsItsNewContactPerson()
        {
            // An organisation type that holds contact persons, required by the contact person
            // wizard below.
            var organisation = new Client { Type = ClientType.ManyContactPersons, CompanyName = "Stichting Ruimte" };
            organisation.Save();

            var wizard = new OpenContactPersonWizard(organisation.Id);
            wizard.StartWizard();
            try
            {
                Application.DoEvents();
                Field<FlatTextBox>(wizard.Form.CurrentPanel, "_textSurname").Text = "Dekker";
                Field<FlatTextBox>(wizard.Form.CurrentPanel, "_textInitials").Text = "M.";
                // Saved from the first step, with only surname and initials filled.
                Answering(() => All(wizard.Form).OfType<Button>().Single(b => b.Text.Trim() == "Opslaan").PerformClick());
            }
            finally
            {
                wizard.Form.Dispose();
            }

            // The edit screen is shown and the events pumped so its panels and the contact person
            // list are loaded before they are read.
            var edit = new EditClient(organisation.Id);
            try
            {
                edit.Show();
                Application.DoEvents();
                var persons = All(edit.Form).OfType<ContactPersonsPanel>().Single();
                // One person: the one the wizard just saved for this organisation.
                Assert.Equal(1, persons.PersonCount);
                // The first tab panel is the name panel holding the company name.
                var namePanel = (ClientPanel)edit.Form.Tab.Panels[0];
                Field<FlatTextBox>(namePanel, "_textCompanyName").Text = "Stichting Ruimte en Zo";
                Answering(() => All(edit.Form).OfType<Button>().Single(b => b.Text.Trim() == "Opslaan").PerformClick());
            }
            finally
            {
                edit.Form.Dispose();
            }
            // Both the renamed company and its contact person are read back from the database.
            var read = new Client(organisation.Id);
            Assert.Equal("Stichting Ruimte en Zo", read.CompanyName);
            Assert.Equal("Dekker", read.ContactPersons.Single().Surname);
        }

        [Fact]
        public void ContactDetailsTypedInTheContactPersonWizardAreSavedAfterGoingBackAStep()
        {
            var organisation = new Client { Type = ClientType.ManyContactPersons, CompanyName = "Stichting Haven" };
            organisation.Save();

            var wizard = new OpenContactPersonWizard(organisation.Id);
            wizard.StartWizard();
            try
            {
                Application.DoEvents();
                // Surname is typed on the first step, then Next moves to the contact details step.
                Field<FlatTextBox>(wizard.Form.CurrentPanel, "_textSurname").Text = "Smit";
                wizard.Form.FireNextClick();
                Application.DoEvents();
                // Index 6 of the detail value boxes takes the e-mail address.
                Field<FlatTextBox[]>(wizard.Form.CurrentPanel, "_detailValue")[6].Text = "a.smit@example.nl";
                // Going back a step and saving from there checks that values typed on a later step
                // survive the step change.
                Answering(() => All(wizard.Form).OfType<Button>().Single(b => b.Text.Trim() == "Vorige").PerformClick());
                Answering(() => All(wizard.Form).OfType<Button>().Single(b => b.Text.Trim() == "Opslaan").PerformClick());
            }
            finally
            {
                wizard.Form.Dispose();
            }

            ContactPerson saved = new Client(organisation.Id).ContactPersons.Single();
            Assert.Equal("Smit", saved.Surname);
            Assert.Contains("a.smit@example.nl", saved.GetAllContact().Select(c => c.Value));
        }

        [Fact]
        public void ANewCaseWithTwoRelationsInTheirRolesIsSaved()
        {
            Client client = NewClient("Meijer");
            Client opponent = NewClient("Kramer");
            var wizard = new OpenCaseWizard();
            wizard.StartWizard();
            WizardForm form = wizard.Form;
            try
            {
                Application.DoEvents();
                Field<FlatTextBox>(form.CurrentPanel, "_textCaseName").Text = "Meijer / Kramer";
                // The null-conditional skips setting the employee when the first panel has no
                // _searchEmployee field.
                Field<CoupleData>(form.CurrentPanel, "_searchEmployee")?.SetId(_employee.Id);
                form.FireNextClick();

                // The first party step gets the client in role 0; AddClientStep adds a second
                // party step for the opponent in role 2.
                SetParty((AddClientToCasePanel)form.CurrentPanel, client.Id, 0);
                SetParty(wizard.AddClientStep(), opponent.Id, 2);
                // Next is enabled only once both party steps are filled.
                Assert.True(form.NextButtonEnabled);

                bool saved = false;
                // Save may raise dialogs, so it runs inside Answering and its result is captured
                // for the assertion.
                Answering(() => saved = wizard.Save());
                Assert.True(saved);
            }
            finally
            {
                form.Dispose();
            }

            var read = new Case(wizard.Case.Id);
            Assert.Equal("Meijer / Kramer", read.Name);
            Assert.Equal(_employee.Id, read.EmployeeId);
            // The generated case number starts with the current year.
            Assert.StartsWith(DateTime.Today.Year.ToString(), read.Number);
            // Keyed by client id, so a party saved twice would make ToDictionary throw.
            var parties = read.GetAllPartyRelationships().ToDictionary(p => p.Client.Id, p => p.Relationship.RoleNumber);
            Assert.Equal(2, parties.Count);
            Assert.Equal(0, parties[client.Id]);
            Assert.Equal(2, parties[opponent.Id]);
        }

        [Fact]
        public void ANewInsolvencyGetsItsInsolvencyStep()
        {
            Client bankrupt = NewClient("Failliet");
            var wizard = new OpenCaseWizard();
            wizard.StartWizard();
            WizardForm form = wizard.Form;
            try
            {
                Application.DoEvents();
                Field<FlatTextBox>(form.CurrentPanel, "_textCaseName").Text = "Faillissement Failliet BV";
                // The case type is set before Next, so the next step is the insolvency step
                // instead of a party step.
                wizard.SetCaseType(CaseType.Insolvency);
                form.FireNextClick();
                var insolvency = Assert.IsType<InsolvencyPanel>(form.CurrentPanel);
                Field<Control>(insolvency, "_textRechtbank").Text = "Rechtbank Midden-Nederland";
                form.FireNextClick();
                AddClientToCasePanel party = Assert.IsType<AddClientToCasePanel>(form.CurrentPanel);
                SetParty(party, bankrupt.Id, 0);
                // After the insolvency step the party step marks itself as an insolvency party.
                Assert.True(party.IsInsolventie);
                bool saved = false;
                Answering(() => saved = wizard.Save());
                Assert.True(saved);
            }
            finally
            {
                form.Dispose();
            }
            var read = new Case(wizard.Case.Id);
            Assert.Equal(CaseType.Insolvency, read.CaseType);
            Assert.Equal("Rechtbank Midden-Nederland", read.Court);
            // The single party relationship is stored as not pro deo.
            Assert.Equal(Norlania.Library.DataTypes.Trivalent.False, read.GetAllPartyRelationships().Single().Relationship.IsProDeo);
        }

        /// <summary>
        /// Refresh and DoEvents create the panel's controls before they are searched; then the
        /// existing-client choice is taken, the client set by id and the role chosen.
        /// </summary>
        private static void SetParty(AddClientToCasePanel panel, Guid clientId, int role)
        {
            panel.Refresh();
            Application.DoEvents();
            RadioButton existing = All(panel).OfType<RadioButton>().Single(r => r.Name == "_radioClientExists");
            existing.PerformClick();
            All(panel).OfType<SearchClientPanel>().Single().SetClientId(clientId);
            All(panel).OfType<CaseClientRoleChoice>().Single().Value = role;
        }

        [Fact]
        public void ArchiveNumbersFollowTheNumberingSetting()
        {
            // Starts with an archive number so the first call can show it being cleared.
            var c = new Case { Name = "Archief", EmployeeId = _employee.Id, ArchiveNumber = "OUD-1" };
            c.Save();
            Configuration settings = Configuration.Instance;

            // With numbering off, SetArchiveNumber succeeds and empties the archive number.
            settings.SetOfficeSetting("CasesArchiveNumberMethod", (int)Configuration.NumberMethod.no);
            Assert.True((bool)CallCaseCommand("SetArchiveNumber", c));
            Assert.Equal(string.Empty, c.ArchiveNumber);

            settings.SetOfficeSetting("CasesArchiveNumberMethod", (int)Configuration.NumberMethod.byCode);
            // By code with this pattern, a case archived in 2026 gets A2026- followed by four
            // digits, which the regular expression below checks.
            settings.SetOfficeSetting("CasesArchiveNumberPattern", "A{YYYY}-{NNNN}");
            Assert.True((bool)CallCaseCommand("SetArchiveNumber", c));
            Assert.Matches("^A" + DateTime.Today.Year + "-\\d{4}$", c.ArchiveNumber);
            string byCode = c.ArchiveNumber;
            // Saving keeps the generated number on this case, so later cases find it in use.
            c.Save();

            var other = new Case { Name = "Ander dossier", EmployeeId = _employee.Id };
            other.Save();
            // By user, the number is asked in an input box, which Answering fills with DOOS-7.
            settings.SetOfficeSetting("CasesArchiveNumberMethod", (int)Configuration.NumberMethod.byUser);
            bool given = false;
            Answering(() => given = (bool)CallCaseCommand("SetArchiveNumber", other), "DOOS-7");
            Assert.True(given);
            Assert.Equal("DOOS-7", other.ArchiveNumber);

            var third = new Case { Name = "Derde dossier", EmployeeId = _employee.Id };
            third.Save();
            bool refused = true;
            // The number typed for the third case is the one held by the first case, so the call
            // returns false and leaves the archive number empty.
            List<string> dialogs = Answering(() => refused = !(bool)CallCaseCommand("SetArchiveNumber", third), byCode);
            Assert.True(refused);
            Assert.Equal(string.Empty, third.ArchiveNumber);
            // Two modal forms were answered: the input box and one further dialog about the
            // refused number.
            Assert.Equal(2, dialogs.Count);

            // Allowing non-unique numbers makes the same typed number acceptable.
            settings.SetOfficeSetting("ArchiveNumberAllowNonUnique", true);
            Answering(() => Assert.True((bool)CallCaseCommand("SetArchiveNumber", third)), byCode);
            Assert.Equal(byCode, third.ArchiveNumber);
            // Settings are put back so later tests do not number archives.
            settings.SetOfficeSetting("ArchiveNumberAllowNonUnique", false);
            settings.SetOfficeSetting("CasesArchiveNumberMethod", (int)Configuration.NumberMethod.None);
        }

        [Fact]
        public void ArchivingAsksAboutUnbilledTimeAndArchivesWithItsNumber()
        {
            Client client = NewClient("Hendriks");
            var c = new Case { Name = "Hendriks arbeid", EmployeeId = _employee.Id };
            c.AddParty(client.Id, 1m, Norlania.Library.DataTypes.Trivalent.False, 0);
            c.Save();
            var checks = new DataValidation();
            // With one party and no time entries, the checks add no message.
            CallCaseCommand("CheckArchiveConditions", c, checks, false);
            Assert.Equal(0, checks.MessageCount);

            // A 30 minute activity on the case is unbilled time, which the next check reports.
            new Activity { CaseId = c.Id, EmployeeId = _employee.Id, Duration = 30, Description = "bespreking" }.Save();
            CallCaseCommand("CheckArchiveConditions", c, checks, false);
            // The same DataValidation is reused; one message and a Yes validation show the check
            // now asks about the unbilled time.
            Assert.Equal(1, checks.MessageCount);
            Assert.Equal(DataValidationEnumeration.Yes, checks.Validation);

            // By code, archiving gets its number without an input box.
            Configuration.Instance.SetOfficeSetting("CasesArchiveNumberMethod", (int)Configuration.NumberMethod.byCode);
            // Archiving asks questions, which Answering answers with yes.
            Answering(() => CaseCommands.SetCasePhases(new List<Guid> { c.Id }, CasePhase.Archived));
            Configuration.Instance.SetOfficeSetting("CasesArchiveNumberMethod", (int)Configuration.NumberMethod.None);
            var read = new Case(c.Id);
            // Phases are compared as ints.
            Assert.Equal((int)CasePhase.Archived, (int)read.CasePhase);
            Assert.NotEqual(string.Empty, read.ArchiveNumber);
        }

        [Fact]
        public void ArchivingWithANumberInUseLeavesTheFolderTheTimeLinesAndThePhase()
        {
            Configuration settings = Configuration.Instance;
            // A unique temporary root keeps folders of different runs apart; only the archive
            // folder is created here, the case folder is left to CreateNewCaseFolder.
            string root = Path.Combine(Path.GetTempPath(), "archiveren-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "archief"));
            settings.SetOfficeSetting("LetterCaseBaseFolder", Path.Combine(root, "dossiers"));
            settings.SetOfficeSetting("LetterCaseArchiveFolder", Path.Combine(root, "archief"));
            // Folders are named after the case.
            settings.SetOfficeSetting("LetterCaseFolderTemplate", CaseLogic.PATTERN_CASENAME);
            var c = new Case { Name = "Smits huur", EmployeeId = _employee.Id };
            c.AddParty(NewClient("Smits").Id, 1m, Norlania.Library.DataTypes.Trivalent.False, 0);
            CaseLogic.CreateNewCaseFolder(c);
            c.Save();
            var activity = new Activity { CaseId = c.Id, EmployeeId = _employee.Id, Duration = 30, Description = "bespreking" };
            activity.Save();
            var other = new Case { Name = "Smits koop", EmployeeId = _employee.Id };
            other.Save();
            // Another case claims DOOS-9 first, so the number typed during archiving is already in
            // use.
            Assert.True(NumberGenerator.Instance.ClaimArchiveNumber("DOOS-9", other.Id));

            settings.SetOfficeSetting("CasesArchiveNumberMethod", (int)Configuration.NumberMethod.byUser);
            try
            {
                // Yes to cancelling the open time lines and to the checks, then a number already in use.
                Answering(() => CaseCommands.SetCasePhases(new List<Guid> { c.Id }, CasePhase.Archived), "DOOS-9");
            }
            finally
            {
                // Runs even when the command throws, so later tests get numbering and the base
                // folder back.
                settings.SetOfficeSetting("CasesArchiveNumberMethod", (int)Configuration.NumberMethod.None);
                settings.SetOfficeSetting("LetterCaseBaseFolder", string.Empty);
            }
            var read = new Case(c.Id);
            // The refused number leaves everything as it was: the case stays active, keeps its
            // existing folder and its time line is not cancelled, although the cancel question was
            // answered yes.
            Assert.Equal((int)CasePhase.Active, (int)read.CasePhase);
            Assert.Equal(c.DocumentsFolder, read.DocumentsFolder);
            Assert.True(Directory.Exists(c.DocumentsFolder));
            Assert.False(new Activity(activity.Id).IsCanceled);
        }

        [Fact]
        public void MergingTwoRelationsKeepsOneWithTheOthersCases()
        {
            Client keep = NewClient("Vermeulen");
            Client duplicate = NewClient("Vermeulen-dubbel");
            var c = new Case { Name = "Vermeulen huur", EmployeeId = _employee.Id };
            c.AddParty(duplicate.Id, 1m, Norlania.Library.DataTypes.Trivalent.False, 0);
            c.Save();

            // Opens the merge form for both relations; the assertions expect the first id to be
            // kept.
            ClientCommands.MergeClients(new List<Guid> { keep.Id, duplicate.Id });
            Form form = Application.OpenForms.OfType<MergeClientForm>().Single();
            // Refresh and DoEvents create the form's controls before its OK button is searched.
            form.Refresh();
            Application.DoEvents();
            // The merge may ask for confirmation, so OK runs inside Answering.
            Answering(() => All(form).OfType<OkButton>().Single().PerformClick());

            var clients = new ClientList();
            clients.ReadAll();
            // The duplicate is gone and its case now has the kept relation as its only party.
            Assert.DoesNotContain(clients, client => client.Id == duplicate.Id);
            Assert.Equal(keep.Id, new Case(c.Id).GetAllPartyRelationships().Single().Client.Id);
        }

        [Fact]
        public void ClaimsEnteredForADebtCollectionCaseAreListedOnItsScreen()
        {
            Client debtor = NewClient("Schuldenaar");
            var c = new Case { Name = "Incasso Schuldenaar", EmployeeId = _employee.Id, CaseType = CaseType.Incasso };
            c.AddParty(debtor.Id, 1m, Norlania.Library.DataTypes.Trivalent.False, 0);
            c.Save();

            // Opens the claim entry form for the case and returns it for the test to fill.
            RepetitiveInputForm form = IncassoClaimCommands.EnterIncassoClaims(c.Id);
            try
            {
                Application.DoEvents();
                var panel = (Forms.IncassoClaimGui.IncassoClaimMainPanel)form.Panel;
                Field<FlatTextBox>(panel.IncassoClaimPanel, "_textInvoiceNumber").Text = "F-1001";
                Field<FlatTextBox>(panel.IncassoClaimPanel, "_textAmount").DecimalValue = 250m;
                List<string> dialogs = Answering(() => All(form).OfType<Button>().Single(b => b.Text.Trim() == "Opslaan").PerformClick());
                // A valid claim saves without any dialog.
                Assert.Empty(dialogs);
            }
            finally
            {
                form.Dispose();
            }

            // The case screen is built but not shown; its claims tab is found by type among the
            // tab panels.
            var edit = new EditCase(c.Id);
            var claims = (Forms.IncassoClaimGui.IncassoClaimsCasePanel)edit.Form.Tab.Panels.Single(p => p is Forms.IncassoClaimGui.IncassoClaimsCasePanel);
            var line = claims.Grid.GetVisibleLines<Ixmemex.DataModels.IncassoClaimModels.IncassoClaimDataModel>().Single();
            Assert.Equal("F-1001", line.IncassoClaimInvoiceNumber);
            Assert.Equal(250m, line.IncassoClaimAmount);
            // A new claim is listed as unpaid, with the display value Open.
            Assert.Equal("Open", line.IncassoClaimIsPaidDisplayValue);
            edit.Form.Dispose();
        }

        [Fact]
        public void ARelationIsExportedAsVCardAndReachedByMailMapAndPhone()
        {
            var client = new Client { Type = ClientType.PrivatePerson, Initials = "A.", FirstName = "Anna", Surname = "Bos", StreetName = "Markt", StreetNumber = "1", PostalCode = "1234 AB", City = "Gouda", Country = "NL" };
            client.AddContact(Norlania.Library.DataTypes.ContactInformationTypeEnumeration.Email, "anna@bos.nl");
            client.AddContact(Norlania.Library.DataTypes.ContactInformationTypeEnumeration.Mobile, "06-12345678");
            client.Save();
            // The case is not saved; only its name and number are used to build the mail subject.
            var c = new Case { Name = "Bos; huur", Number = "2026-0077" };

            // vCard 3.0 lines end in CRLF; N lists surname, first name and initials, and ADR puts
            // street and number in one field.
            string card = ClientCommands.CreateVCard(new Client(client.Id), null);
            Assert.StartsWith("BEGIN:VCARD\r\nVERSION:3.0\r\n", card);
            Assert.Contains("N:Bos;Anna;A.;;\r\n", card);
            Assert.Contains("ADR;TYPE=WORK:;;Markt 1;Gouda;;1234 AB;NL\r\n", card);
            Assert.Contains("EMAIL;TYPE=INTERNET:anna@bos.nl\r\n", card);
            Assert.Contains("TEL;TYPE=CELL:06-12345678\r\n", card);

            // The address parts are joined with spaces, which the query encodes as %20.
            Assert.Equal("https://www.google.com/maps/search/?api=1&query=Markt%201%201234%20AB%20Gouda%20NL", ClientCommands.MapUrl(client));
            string mail = SendMailOrCallFromTab.MailUrl("anna@bos.nl", c, client);
            Assert.StartsWith("mailto:anna@bos.nl?subject=", mail);
            // The subject is the case name and number in parentheses; the semicolon in the name
            // survives the escaping round trip.
            Assert.Equal("Bos; huur (2026-0077)", Uri.UnescapeDataString(mail.Substring("mailto:anna@bos.nl?subject=".Length)));
            // The phone link drops the hyphen of the typed number.
            Assert.Equal("tel:0612345678", SendMailOrCallFromTab.PhoneUrl("06-12345678"));
        }

        [Fact]
        public void ADocumentIsRenderedFromTheTemplateIntoTheCaseFolder()
        {
            // Random names keep the case folder and the template apart from other runs.
            string folder = Path.Combine(Path.GetTempPath(), "zv-case-" + Guid.NewGuid().ToString("N"));
            string template = Path.Combine(Path.GetTempPath(), "Brief " + Guid.NewGuid().ToString("N").Substring(0, 6) + ".docx");
            File.WriteAllBytes(template, Template("Geachte %RELATIE%, inzake %DOSSIERNAAM% (%DOSSIERNUMMER%)."));
            Client client = NewClient("De Graaf");
            var c = new Case { Name = "De Graaf erfenis", Number = "2026-0042", EmployeeId = _employee.Id, DocumentsFolder = folder };
            // File names become the case number, a space and the relation's name.
            Configuration.Instance.SetOfficeSetting("LetterFilePattern", CaseLogic.PATTERN_NUMBER + " " + CaseLogic.PATTERN_RELATION);
            try
            {
                string file = ClientCommands.RenderLetterIntoCaseFolder(template, client, c, new DateTime(2026, 3, 1, 10, 0, 0));
                Assert.Equal(Path.Combine(folder, "2026-0042 " + client.CompanyOrPersonFullName + ".docx"), file);
                // Rendering again at the same time does not overwrite the first file but adds a
                // (2) suffix.
                string again = ClientCommands.RenderLetterIntoCaseFolder(template, client, c, new DateTime(2026, 3, 1, 10, 0, 0));
                Assert.EndsWith(" (2).docx", again);
                // The placeholders must be replaced inside the document's XML with the relation's
                // name, the case name and the case number.
                string body = Body(file);
                Assert.Contains("Geachte " + client.CompanyOrPersonFullName + ", inzake De Graaf erfenis (2026-0042).", body);
            }
            finally
            {
                Configuration.Instance.SetOfficeSetting("LetterFilePattern", string.Empty);
                File.Delete(template);
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Builds a minimal docx in memory: one main document part holding a single paragraph and a
        /// package relationship pointing to it. The text goes into the XML unescaped, so it must
        /// contain no markup characters.
        /// </summary>
        private static byte[] Template(string text)
        {
            const string wordNs = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            using (var stream = new MemoryStream())
            {
                using (Package package = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite))
                {
                    PackagePart part = package.CreatePart(new Uri("/word/document.xml", UriKind.Relative), "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml");
                    byte[] xml = Encoding.UTF8.GetBytes("<w:document xmlns:w=\"" + wordNs + "\"><w:body><w:p><w:r><w:t>" + text + "</w:t></w:r></w:p></w:body></w:document>");
                    using (Stream partStream = part.GetStream())
                        partStream.Write(xml, 0, xml.Length);
                    package.CreateRelationship(part.Uri, TargetMode.Internal, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument");
                }
                // Read after the package is disposed, because disposing writes the package out to
                // the stream.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Returns the raw XML of the main document part, so checks see the text with its tags.
        /// </summary>
        private static string Body(string docx)
        {
            using (Package package = Package.Open(docx, FileMode.Open, FileAccess.Read))
            using (var reader = new StreamReader(package.GetPart(new Uri("/word/document.xml", UriKind.Relative)).GetStream()))
                return reader.ReadToEnd();
        }
    }
}
