/*
 * Drives the new-case wizard, the claim edit form, the case screen and the share dialog on the
 * shared test database as a user would. After each one it reads the saved rows back by id to check
 * what was stored. The constructor runs before every test: it saves a fresh employee with all
 * rights, makes it the main form's employee and turns read-only mode off. The wizard's lawyer
 * field and the directly built cases then have someone to point at. Answering wraps every call
 * that may open modal dialogs, so none of them blocks the test. StartCase takes a wizard from its
 * first step to the first party's step, the point every wizard test works from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using Xunit;
using ZenvaVex.Commands;
using ZenvaVex.Controls;
using ZenvaVex.Forms;
using ZenvaVex.Forms.CaseClientRelationshipGui;
using ZenvaVex.Forms.CaseGui;
using ZenvaVex.Forms.ClientGui;
using ZenvaVex.Forms.IncassoClaimGui;
using ZenvaVex.Forms.InvoiceGui;
using static ZenvaVex.Tests.Screens;

namespace ZenvaVex.Tests
{
    /// <summary>Cases entered through the new-case wizard and then invoiced, their parties' shares and their claims, on a fresh database.</summary>
    [Collection("Database")]
    public class CaseEntryScreensTests
    {
        /// <summary>
        /// Saved anew in each test's constructor. Its Id fills the wizard's lawyer field and the
        /// EmployeeId of the cases built directly in code.
        /// </summary>
        private readonly Employee _employee;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own saved employee. The
        /// fixture parameter is not read here; the database comes from the Database collection.
        /// </summary>
        public CaseEntryScreensTests(DatabaseFixture db)
        {
            Screens.UseContainer();
            _employee = new Employee { FullName = "Els de Groot", ShortName = "EG", UserRights = LawyerPermission.AllRights };
            _employee.Save();
            // These are set on the main form's single instance, so they stay set for later tests
            // until the next constructor sets them again.
            MainForm.Instance.Employee = _employee;
            MainForm.Instance.ReadOnlyMode = false;
        }

        /// <summary>
        /// Subclassed only to expose the wizard's _wizardForm field through a public property.
        /// Tests use it to reach the current panel and to fire Volgende.
        /// </summary>
        private class OpenCaseWizard : NewCaseWizard
        {
            public WizardForm Form => _wizardForm;
        }

        /// <summary>
        /// Matches on the trimmed text and returns null when no button has it, so Assert.NotNull on
        /// the result checks that the button exists.
        /// </summary>
        private static Button FindButton(Control parent, string text) => All(parent).OfType<Button>().FirstOrDefault(b => b.Text.Trim() == text);

        /// <summary>Runs the action while a timer answers every modal dialog with Yes and keeps the dialogs' captions and texts.</summary>
        private static List<string> Answering(Action action)
        {
            // Each entry is a dialog's caption followed by the texts of all its controls, joined
            // with spaces. An empty list means no modal dialog appeared while the action ran.
            var dialogs = new List<string>();
            // A Windows Forms timer ticks from the UI thread's message loop, so it also fires
            // inside a modal dialog's own loop while the action is blocked in it. Disposing it at
            // the end of the using stops it.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // ToList copies the modal forms first, because closing one inside the loop
                    // changes Application.OpenForms. Modeless screens the test opened are left
                    // alone.
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        dialogs.Add(open.Text + " " + string.Join(" ", All(open).Select(c => c.Text)));
                        // The result is set before Close, so the code that showed the dialog gets
                        // Yes back, for instance as an accepted confirmation.
                        open.DialogResult = DialogResult.Yes;
                        open.Close();
                    }
                };
                timer.Start();
                action();
            }
            return dialogs;
        }

        /// <summary>The new-case wizard's first step filled in (name, lawyer), then Volgende to the first party's step.</summary>
        private AddClientToCasePanel StartCase(OpenCaseWizard wizard, string name)
        {
            // StartWizard shows the first panel. DoEvents lets it finish building before its
            // fields are set by name.
            wizard.StartWizard();
            Application.DoEvents();
            Field<FlatTextBox>(wizard.Form.CurrentPanel, "_textCaseName").Text = name;
            // The ?. leaves the lawyer unset when Field gives null for _searchEmployee.
            Field<CoupleData>(wizard.Form.CurrentPanel, "_searchEmployee")?.SetId(_employee.Id);
            // Moving on must make the first party's panel current; the cast below throws if the
            // wizard stayed on the first step.
            wizard.Form.FireNextClick();
            var party = (AddClientToCasePanel)wizard.Form.CurrentPanel;
            // Refresh and DoEvents let the party panel lay out its child panels before the tests
            // search them with All.
            party.Refresh();
            Application.DoEvents();
            return party;
        }

        [Fact]
        public void ANewCaseGetsTheOfficesStandardFeePolicyAndTheInvoiceWizardOffersItsKinds()
        {
            // Saved first, so the wizard's search panel can be given its Id.
            var client = new Client { Type = ClientType.PrivatePerson, Surname = "Visser", City = "Leiden" };
            client.Save();
            var wizard = new OpenCaseWizard();
            try
            {
                AddClientToCasePanel party = StartCase(wizard, "Visser arbeid");
                // The existing-relation radio is clicked first, as a user would, before the search
                // panel is given the client's id.
                All(party).OfType<RadioButton>().Single(r => r.Name == "_radioClientExists").PerformClick();
                All(party).OfType<SearchClientPanel>().Single().SetClientId(client.Id);
                bool saved = false;
                // Save may show confirmations. Answering says Yes to each one so the call returns
                // and saved can be checked.
                Answering(() => saved = wizard.Save());
                Assert.True(saved);
            }
            finally
            {
                // Disposed in finally, so a failing assertion does not leave the wizard open for
                // the next test.
                wizard.Form.Dispose();
            }

            // Read back by id, so the check sees the stored fee policy and not the wizard's case
            // object. The name must be Standaard.
            var read = new Case(wizard.Case.Id);
            Assert.Equal("Standaard", read.FeePolicy?.Name);
            // After DoEvents the invoice wizard is found among the open forms by its caption. Last
            // takes the newest one if an earlier one is still open.
            new NewInvoiceWizard(InvoiceType.Normal, read.Id).StartWizard();
            Application.DoEvents();
            Form invoiceWizard = Application.OpenForms.OfType<Form>().Last(f => f.Text == "Nieuwe declaratie(s) maken");
            try
            {
                Assert.NotNull(FindButton(invoiceWizard, "Honorarium declareren"));
                Assert.NotNull(FindButton(invoiceWizard, "Voorschot declareren"));
            }
            finally
            {
                invoiceWizard.Dispose();
            }
        }

        [Fact]
        public void ANewRelationTypedInTheNewCaseWizardIsSavedWithItsNameAddressAndEmail()
        {
            var wizard = new OpenCaseWizard();
            try
            {
                AddClientToCasePanel party = StartCase(wizard, "Brouwer burenruzie");
                // Only the person type, initials and surname are set on the client panel; the
                // address and e-mail follow.
                Field<RadioButton>(Field<ClientPanel>(party, "_clientPanel"), "_radioIsPrivatePerson").Checked = true;
                Field<FlatTextBox>(Field<ClientPanel>(party, "_clientPanel"), "_textClientInitials").Text = "K.";
                Field<FlatTextBox>(Field<ClientPanel>(party, "_clientPanel"), "_textClientSurname").Text = "Brouwer";
                var address = Field<AddressPanel>(party, "_addressPanel");
                address.Refresh();
                Application.DoEvents();
                // Of the billing group's text boxes, indexes 1 to 4 take street, number, postcode
                // and city. Index 0 is left empty; the reads below check street and city.
                FlatTextBox[] texts = All(Field<ExtraAddressGroup>(address, "_billingAddressGroup")).OfType<FlatTextBox>().ToArray();
                texts[1].Text = "Breestraat";
                texts[2].Text = "7";
                texts[3].Text = "2311 cs";
                texts[4].Text = "Leiden";
                // Index 6 of the contact panel's _detailValue boxes takes the e-mail address.
                // GetEmailAddresses must then return it as its only entry.
                Field<FlatTextBox[]>(Field<Forms.ClientGui.ContactPanel>(party, "_contactPanel"), "_detailValue")[6].Text = "k.brouwer@example.nl";
                bool saved = false;
                Answering(() => saved = wizard.Save());
                Assert.True(saved);
            }
            finally
            {
                wizard.Form.Dispose();
            }

            // Single checks that the wizard stored exactly one party. Its client is then reloaded
            // by id, so the values come from the database.
            Client client = new Case(wizard.Case.Id).GetAllPartyRelationships().Single().Client;
            Client read = new Client(client.Id);
            Assert.Equal("Brouwer", read.Surname);
            Assert.Equal("Breestraat", read.StreetName);
            Assert.Equal("Leiden", read.City);
            Assert.Equal("k.brouwer@example.nl", read.GetEmailAddresses().Single());
        }

        [Fact]
        public void APartyChangedFromAnExistingToANewRelationIsTheNewRelation()
        {
            var known = new Client { Type = ClientType.PrivatePerson, Surname = "Bos", City = "Delft" };
            known.Save();
            var wizard = new OpenCaseWizard();
            try
            {
                AddClientToCasePanel party = StartCase(wizard, "Vos huur");
                All(party).OfType<RadioButton>().Single(r => r.Name == "_radioClientExists").PerformClick();
                All(party).OfType<SearchClientPanel>().Single().SetClientId(known.Id);
                // Written as a save does before a later step stops it.
                party.WriteProperties(wizard.Case);
                // Switching to a new relation after the existing one was written into the case
                // checks that the save replaces the written party. If the save kept it, Single
                // below would fail on two parties or find the existing relation's surname.
                Field<RadioButton>(party, "_radioNewClient").PerformClick();
                Application.DoEvents();
                Field<RadioButton>(Field<ClientPanel>(party, "_clientPanel"), "_radioIsPrivatePerson").Checked = true;
                Field<FlatTextBox>(Field<ClientPanel>(party, "_clientPanel"), "_textClientSurname").Text = "Vos";
                bool saved = false;
                Answering(() => saved = wizard.Save());
                Assert.True(saved);
            }
            finally
            {
                wizard.Form.Dispose();
            }

            Client linked = new Case(wizard.Case.Id).GetAllPartyRelationships().Single().Client;
            Assert.Equal("Vos", new Client(linked.Id).Surname);
        }

        [Fact]
        public void AChangedClaimKeepsItsDebtorAndAClaimIsDeletedFromItsEditForm()
        {
            var creditor = new Client { Type = ClientType.PrivatePerson, Surname = "Schuldeiser" };
            creditor.Save();
            var debtor = new Client { Type = ClientType.PrivatePerson, Surname = "Wanbetaler" };
            debtor.Save();
            // Built directly in code. The creditor gets a share of 1m, which is 100% as the
            // percentage test shows, and the debtor gets 0m. The last arguments are 0 and 3.
            var c = new Case { Name = "Incasso Wanbetaler", EmployeeId = _employee.Id, CaseType = CaseType.Incasso };
            c.AddParty(creditor.Id, 1m, Trivalent.False, 0);
            c.AddParty(debtor.Id, 0m, Trivalent.False, 3);
            c.Save();
            var claim = new IncassoClaim { CaseId = c.Id, ClientId = debtor.Id, InvoiceNumber = "F-2001", Amount = 100m };
            claim.Save();

            // The edit form is opened without blocking the test. It is found by its caption, and
            // its single panel is cast to reach its fields.
            IncassoClaimCommands.EditIncassoClaim(claim.Id);
            Application.DoEvents();
            var edit = Application.OpenForms.OfType<EditForm>().Last(f => f.Text == "Vordering bewerken");
            var panel = (IncassoClaimPanel)edit.Tab.Panels.Single();
            // Focus goes into the case box and then to the amount box, with messages run in
            // between, so the case box's Leave and validation events run. The assertions below
            // then show that this left the debtor unchanged.
            Field<FlatTextBox>(panel, "_textCase").Focus();
            Application.DoEvents();
            Field<FlatTextBox>(panel, "_textAmount").Focus();
            Field<FlatTextBox>(panel, "_textAmount").Text = "150";
            Application.DoEvents();
            // Empty means the save raised no dialog at all, such as a validation message. On
            // success the form disposes itself.
            Assert.Empty(Answering(() => FindButton(edit, "Opslaan").PerformClick()));
            Assert.True(edit.IsDisposed);
            var changed = new IncassoClaim(claim.Id);
            Assert.Equal(150m, changed.Amount);
            Assert.Equal(debtor.Id, changed.ClientId);

            // Opened a second time to delete the claim; the delete button must be visible on an
            // existing claim's form.
            IncassoClaimCommands.EditIncassoClaim(claim.Id);
            Application.DoEvents();
            edit = Application.OpenForms.OfType<EditForm>().Last(f => f.Text == "Vordering bewerken");
            Button delete = FindButton(edit, "Verwijder vordering");
            Assert.True(delete.Visible);
            // Answering says Yes to any confirmation, so the claim is deleted and the form closes.
            Answering(() => delete.PerformClick());
            Assert.True(edit.IsDisposed);

            // The case screen's claims panel must no longer list the deleted claim in its grid.
            var caseForm = new EditCase(c.Id);
            var claims = (IncassoClaimsCasePanel)caseForm.Form.Tab.Panels.Single(p => p is IncassoClaimsCasePanel);
            Assert.Empty(claims.Grid.GetVisibleLines<Ixmemex.DataModels.IncassoClaimModels.IncassoClaimDataModel>());
            caseForm.Form.Dispose();
        }

        [Fact]
        public void APersonsPartyButtonOnTheCaseScreenIsNamedByThePerson()
        {
            var client = new Client { Type = ClientType.PrivatePerson, Initials = "P.", Surname = "Jansen" };
            client.Save();
            var c = new Case { Name = "Jansen huur", EmployeeId = _employee.Id };
            c.AddParty(client.Id, 1m, Trivalent.False, 0);
            c.Save();

            var caseForm = new EditCase(c.Id);
            var parties = (MultipleClientsPanel)caseForm.Form.Tab.Panels.Single(p => p is MultipleClientsPanel);
            // The party button's text must start with the client's full name as reloaded from the
            // database, followed by a line break. Exactly one button is expected.
            Assert.StartsWith(new Client(client.Id).FullName + Environment.NewLine, Field<List<Button>>(parties, "_listRelationButtons").Single().Text);
            caseForm.Form.Dispose();
        }

        [Fact]
        public void APartysShareIsShownAndTypedInPercents()
        {
            var client = new Client { Type = ClientType.PrivatePerson, Surname = "Mulder" };
            client.Save();
            var c = new Case { Name = "Mulder erfenis", EmployeeId = _employee.Id };
            c.AddParty(client.Id, 1m, Trivalent.False, 0);
            c.Save();
            // Reloaded, so the dialog edits the case as stored, and share is the relationship
            // object that this case holds.
            c = new Case(c.Id);
            CaseClient share = c.GetAllPartyRelationships().Single().Relationship;

            var dialog = new EditCaseClientRelationship(c, share);
            try
            {
                ((Form)dialog).Show();
                Application.DoEvents();
                FlatTextBox percentage = Field<FlatTextBox>(dialog, "_textPercentage");
                // The stored share of 1m shows as 100,00: multiplied by 100, with two decimals and
                // a comma as the decimal separator.
                Assert.Equal("100,00", percentage.Text);
                // Typing 50 must be stored as 0.5, the typed percent divided by 100.
                percentage.Text = "50";
                Assert.Empty(Answering(() => FindButton(dialog, "OK").PerformClick()));
            }
            finally
            {
                dialog.Dispose();
            }
            // Read through the same case object without reloading, so this checks the value the OK
            // click left in the case's relationship.
            Assert.Equal(0.5m, c.GetClientRelationshipByRelationshipId(share.RelationshipId).Relationship.Percentage);
        }
    }
}
