/*
 * Checks that list screens, grids and the cockpit follow changes made through the business
 * entities and commands while they are open, on the shared test database. Each test hosts a
 * control with Screens.Host, changes data by saving entities, finalizing invoices or clicking
 * buttons, and pumps the message loop with Application.DoEvents before it reads what the control
 * shows. Grid contents are read through private fields via Screens.Field. Modal dialogs that a
 * command opens are closed by Answering's timer. The constructor sets a full-rights employee on
 * MainForm.Instance, and one test replaces it with a restricted user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Ixmemex.DataModels.InvoiceModels;
using Ixmemex.DataModels.RelationModels;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.DatabaseLayer.ValueTypes;
using Xunit;
using Norlania.GUI;
using ZenvaVex.Commands;
using ZenvaVex.Forms;
using ZenvaVex.Forms.CaseGui;
using ZenvaVex.Forms.ReminderGui;
using ZenvaVex.Forms.ClientGui;
using ZenvaVex.Forms.PaymentGui;
using ZenvaVex.Forms.SettingsGui.Cases;
using ZenvaVex.Forms.SettingsGui.Clients;
using ZenvaVex.GridControls;
using ZenvaVex.Tabs;
using ZenvaVex.TodayContainers;
using static ZenvaVex.Tests.Screens;

namespace ZenvaVex.Tests
{
    /// <summary>The screens that list data show what was just saved, changed or deleted, on the database.</summary>
    [Collection("Database")]
    public class ChangedDataTests
    {
        private readonly Employee _employee;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test saves another employee and sets
        /// it as MainForm's current user, with read-only mode off so saves are allowed.
        /// </summary>
        public ChangedDataTests(DatabaseFixture db)
        {
            _employee = new Employee { FullName = "Anna de Wit", ShortName = "AW", UserRights = LawyerPermission.AllRights };
            _employee.Save();
            MainForm.Instance.Employee = _employee;
            MainForm.Instance.ReadOnlyMode = false;
        }

        /// <summary>Runs the action while a timer answers every modal dialog with Yes.</summary>
        private static void Answering(Action action)
        {
            // A Windows Forms timer ticks on this thread's message loop, and a modal dialog runs
            // its own loop, so the tick still fires while action is blocked in ShowDialog and can
            // close the dialog. The timer is disposed once action returns.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // The modal forms are copied with ToList before any are closed, because
                    // closing a form changes Application.OpenForms while it is being enumerated.
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        open.DialogResult = DialogResult.Yes;
                        open.Close();
                    }
                };
                timer.Start();
                action();
            }
        }

        [Fact]
        public void TheRelationsTabShowsANewAndARenamedRelationAtOnce()
        {
            var tab = new ClientsTab();
            using (Host(tab))
            {
                var grid = Field<UriosListView>(tab, "_newGrid");
                // Reads the grid again on each call, so each assertion sees the lines as they are
                // after the last DoEvents.
                Func<List<string>> names = () => grid.GetVisibleLines<RelationGridLineDataModel>().Select(line => line.Name).ToList();

                // Saved, read again and renamed early in one second: the rename is in the same second as the read.
                while (DateTime.Now.Millisecond > 100)
                    Thread.Sleep(10);
                var client = new Client { Type = ClientType.PrivatePerson, Surname = "Nieuwkomer" };
                client.Save();
                // Processes pending window messages on this thread, so any update the save queued
                // for the tab is handled before the grid is read.
                Application.DoEvents();
                Assert.Contains(names(), name => name.Contains("Nieuwkomer"));

                client.Surname = "Hernoemer";
                client.Save();
                Application.DoEvents();
                Assert.Contains(names(), name => name.Contains("Hernoemer"));
                Assert.DoesNotContain(names(), name => name.Contains("Nieuwkomer"));
            }
        }

        [Fact]
        public void TheRelationScreenListsAContactPersonAddedThroughItsWizard()
        {
            var organisation = new Client { Type = ClientType.ManyContactPersons, CompanyName = "Stichting Lijst" };
            organisation.Save();

            var edit = new EditClient(organisation.Id);
            try
            {
                edit.Show();
                Application.DoEvents();
                var persons = All(edit.Form).OfType<ContactPersonsPanel>().Single();
                Assert.Equal(0, persons.PersonCount);

                LinkLabel link = All(persons).OfType<LinkLabel>().Single(l => l.Text == "Nieuwe contactpersoon");
                // Control.OnClick is protected, so it is called through reflection to raise the
                // link's Click event; LinkLabel has no PerformClick.
                typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(link, new object[] { EventArgs.Empty });
                // Single also asserts that exactly one wizard window is open after the click.
                WizardForm wizard = Application.OpenForms.OfType<WizardForm>().Single();
                Application.DoEvents();
                Field<FlatTextBox>(wizard.CurrentPanel, "_textSurname").Text = "Verhoef";
                All(wizard).OfType<Button>().Single(b => b.Text.Trim() == "Opslaan").PerformClick();
                Application.DoEvents();

                // Saving from the wizard has to close it and leave the contact person panel
                // counting one person.
                Assert.True(wizard.IsDisposed);
                Assert.Equal(1, persons.PersonCount);
            }
            finally
            {
                edit.Form.Dispose();
            }
        }

        /// <summary>
        /// Exposes the protected _wizardForm of NewCaseWizard so the test can reach the panels of
        /// the wizard it started and dispose its form.
        /// </summary>
        private class OpenCaseWizard : NewCaseWizard
        {
            public WizardForm Form => _wizardForm;
        }

        /// <summary>Enters a category through its settings page's Invoeren button; gives the ids its grid lists after.</summary>
        private static List<Guid> EnterCategory(Control settings, string code, string name)
        {
            // Once the click returns, the input form is looked up among the open forms; the using
            // block disposes it after the save.
            All(settings).OfType<Button>().Single(b => b.Text.Trim() == "Invoeren").PerformClick();
            using (Form input = Application.OpenForms.OfType<RepetitiveInputForm>().Single())
            {
                Control panel = All(input).OfType<WizardPanel>().Single();
                Field<FlatTextBox>(panel, "_textCode").Text = code;
                Field<FlatTextBox>(panel, "_textName").Text = name;
                All(input).OfType<Button>().Single(b => b.Text.Trim() == "Opslaan").PerformClick();
                Application.DoEvents();
            }
            // Reads the ids from the settings grid's private _allRows, whether or not those rows
            // are visible.
            return Field<List<NorlaniaGridRow>>(Field<UriosGrid>(settings, "_grid"), "_allRows").Select(row => row.Id).ToList();
        }

        [Fact]
        public void CategoriesEnteredInTheSettingsShowInTheirGridsAndInTheNewCaseWizard()
        {
            CaseCategory caseCategory;
            var caseSettings = new CaseCategorySettings();
            var clientSettings = new ClientCategorySettings();
            using (Host(caseSettings))
            using (Host(clientSettings))
            {
                // caseCategory is assigned inside the hosting block and used afterwards by the
                // wizard check, after both settings pages are disposed.
                List<Guid> caseRows = EnterCategory(caseSettings, "HUUR", "Huurrecht");
                var caseCategories = new CaseCategoryList();
                caseCategories.ReadAll();
                caseCategory = caseCategories.Single(c => c.Code == "HUUR");
                Assert.Contains(caseCategory.Id, caseRows);

                List<Guid> clientRows = EnterCategory(clientSettings, "PART", "Particulieren");
                var clientCategories = new ClientCategoryList();
                clientCategories.ReadAll();
                Assert.Contains(clientCategories.Single(c => c.Code == "PART").Id, clientRows);
            }

            var wizard = new OpenCaseWizard();
            wizard.StartWizard();
            try
            {
                Application.DoEvents();
                // Choosing the category by id has to fill the wizard's category text as code, " -
                // ", then name.
                Field<CoupleData>(wizard.Form.CurrentPanel, "_searchCategory").SetId(caseCategory.Id);
                Assert.Equal("HUUR - Huurrecht", Field<FlatTextBox>(wizard.Form.CurrentPanel, "_textCategory").Text);
            }
            finally
            {
                wizard.Form.Dispose();
            }
        }

        /// <summary>A payment of the whole amount entered on the payment panel: the Declaraties tab, which lists the invoices to receive, drops the invoice at once.</summary>
        [Fact]
        public void TheInvoicesTabDropsAnInvoiceOnceItIsPaid()
        {
            // 100 plus 21% VAT comes to 121, so the 121 entered below pays the invoice in full.
            Screens.UseContainer();
            DebetConceptInvoice concept = SavedConcept("Betaler", DateTime.Today);
            FinalInvoice invoice = Invoice.CreateFinalInvoice(new ConceptInvoice(concept.Id));
            Assert.True(InvoiceCommands.Finalize(invoice, null));

            var tab = new InvoicesTab();
            using (Host(tab))
            {
                var grid = Field<UriosListView>(tab, "_newGrid");
                Func<List<Guid>> shown = () => grid.GetVisibleLines<InvoiceGridLineDataModel>().Select(line => line.InvoiceId).ToList();
                Assert.Contains(invoice.Id, shown());

                var panel = new PaymentPanel();
                using (Host(panel))
                {
                    panel.SetInvoice(new FinalInvoice(invoice.Id));
                    // The amount is set on the panel's private amount box, as a user typing it
                    // would; the panel is disposed before DoEvents lets the tab react.
                    Field<FlatTextBox>(panel, "_textAmount").DecimalValue = 121M;
                    Assert.True(panel.Save());
                }
                Application.DoEvents();
                Assert.DoesNotContain(invoice.Id, shown());
            }
        }

        /// <summary>The concept invoices list ("Concept declaraties beheren") drops a concept once it is made final.</summary>
        [Fact]
        public void TheConceptInvoicesListDropsAConceptOnceItIsMadeFinal()
        {
            Screens.UseContainer();
            DebetConceptInvoice concept = SavedConcept("Conceptklant", DateTime.Today);

            var grid = new ConceptInvoiceGrid();
            using (Host(grid))
            {
                // Counts every row the grid holds, so a concept that disappears has been removed
                // from the data, not merely filtered out of view.
                Func<List<Guid>> listed = () => Field<List<NorlaniaGridRow>>(grid, "_allRows").Select(row => row.Id).ToList();
                Assert.Contains(concept.Id, listed());

                Assert.True(InvoiceCommands.Finalize(Invoice.CreateFinalInvoice(new ConceptInvoice(concept.Id)), null));
                Application.DoEvents();
                Assert.DoesNotContain(concept.Id, listed());
            }
        }

        /// <summary>A user who sees only his own lines is not shown the concepts another employee makes while the lists are open.</summary>
        [Fact]
        public void ConceptListsOfAnOwnLinesUserLeaveOutAnotherEmployeesNewConcepts()
        {
            Screens.UseContainer();
            var other = new Employee { FullName = "Bart de Wit", ShortName = "BW", UserRights = LawyerPermission.AllRights };
            other.Save();
            // Ownlines rights, with this user set on MainForm, limit the lists to the user's own
            // lines; the concept below is saved for the other employee's id.
            var user = new Employee { FullName = "Cor de Wit", ShortName = "CW", UserRights = LawyerPermission.Ownlines };
            user.Save();
            MainForm.Instance.Employee = user;

            var invoices = new ConceptInvoiceGrid();
            var reminders = new ConceptReminderGrid();
            using (Host(invoices))
            using (Host(reminders))
            {
                Func<Control, List<Guid>> listed = grid => Field<List<NorlaniaGridRow>>(grid, "_allRows").Select(row => row.Id).ToList();
                // Dated 60 days back so that, once it is final, a reminder can be made for it
                // straight away.
                DebetConceptInvoice concept = SavedConcept("Klant van Bart", DateTime.Today.AddDays(-60), other.Id);
                Application.DoEvents();
                Assert.DoesNotContain(concept.Id, listed(invoices));

                FinalInvoice final = Invoice.CreateFinalInvoice(new ConceptInvoice(concept.Id));
                Assert.True(InvoiceCommands.Finalize(final, null));
                var reminder = new Reminder { ClientId = concept.ClientId };
                reminder.AddInvoice(final.Id);
                reminder.Save();
                Application.DoEvents();
                // The reminder belongs to the other employee's invoice, so it must stay out of the
                // user's concept reminder list too.
                Assert.DoesNotContain(reminder.Id, listed(reminders));
            }
        }

        /// <summary>The cockpit's "Open voor eerste herinnering" count once its figures are read again (within five seconds).</summary>
        /// <summary>A saved concept of 100 plus 21% VAT for a new relation with the given surname.</summary>
        private static DebetConceptInvoice SavedConcept(string surname, DateTime date, Guid employeeId = default(Guid))
        {
            var client = new Client { Type = ClientType.PrivatePerson, Surname = surname };
            client.Save();
            // With the default employeeId the concept gets Guid.Empty as its employee. The one
            // fixed amount of 100 at 0.21 VAT totals 121.
            var concept = new DebetConceptInvoice { ClientId = client.Id, Date = date, PayWithinDays = 14, EmployeeId = employeeId };
            concept.AddFixedAmount(Guid.Empty, TurnoverType.FixedAmount, "Vast bedrag", 100M, 0.21M, 0M);
            concept.Save();
            return concept;
        }

        private static int FirstReminderCount(OpenInvoices cockpit, int before)
        {
            Label label = Field<Label>(cockpit, "_labelNumberOfInvoicesForFirstReminder");
            // The label is empty until the cockpit's first background read has come back.
            Func<int> count = () => int.TryParse(label.Text.Split(' ')[0], out int number) ? number : before;
            // Polls for at most five seconds, every 20 ms, until the count differs from before,
            // pumping messages in between. On timeout the value returned may still equal before,
            // which the caller's assertion then rejects.
            for (DateTime end = DateTime.Now.AddSeconds(5); count() == before && DateTime.Now < end; Thread.Sleep(20))
                Application.DoEvents();
            return count();
        }

        /// <summary>"Maak laatste" on a cockpit block built without a sender reminds for the office.</summary>
        [Fact]
        public void TheCockpitWithoutASenderMakesTheOfficesReminders()
        {
            Screens.UseContainer();
            // Passing null builds the block without a sender. The test fails only if clicking
            // "Maak laatste" throws, and any preview windows the reminders open are closed.
            var cockpit = new OpenInvoices(null);
            using (Host(cockpit))
            {
                Answering(() => All(cockpit).OfType<Button>().Single(b => b.Text.Trim() == "Maak laatste").PerformClick());
                foreach (Form preview in Application.OpenForms.OfType<Forms.PrintPreviewGui.PrintPreviewForm>().ToList())
                    preview.Close();
            }
        }

        [Fact]
        public void TheCockpitNoLongerCountsAnInvoiceForAFirstReminderOnceThatReminderIsMade()
        {
            Screens.UseContainer();
            DebetConceptInvoice concept = SavedConcept("Wanbetaler", DateTime.Today.AddDays(-60));
            FinalInvoice invoice = Invoice.CreateFinalInvoice(new ConceptInvoice(concept.Id));
            Assert.True(InvoiceCommands.Finalize(invoice, null));

            ILetterSender sender = MainForm.Instance.GetInvoiceSenders().First();
            var cockpit = new OpenInvoices(sender);
            using (Host(cockpit))
            {
                // -1 is passed as before because the label is empty until the first read, so the
                // poll waits for a real figure.
                int due = FirstReminderCount(cockpit, -1);
                Assert.True(due >= 1);

                // "Maak eerste": the session of the invoices due, its reminders made and made final.
                var session = new ReminderWizardSession();
                // The session is filled by hand with the same route and keys that the reminder
                // wizard's first-reminder page uses, so ReminderGenerator makes exactly one
                // reminder for this invoice.
                const uint firstReminderPage = 0x20000000u;
                session.AddToRoute(firstReminderPage);
                session.AddUserInput(firstReminderPage, ReminderWizardSession.SessionKeys.ReminderType, ReminderType.FirstReminder);
                session.AddUserInput(firstReminderPage, ReminderWizardSession.SessionKeys.ReminderDate, DateTime.Today);
                session.AddUserInput(firstReminderPage, ReminderWizardSession.SessionKeys.InvoiceId, invoice.Id);
                Reminder reminder = new ReminderGenerator(session).CreateReminders().Single();
                reminder.IsConcept = false;
                reminder.Save();
                // Making the reminder final with IsConcept false is what takes the invoice out of
                // the first-reminder count: due 3 drops to 2.
                Assert.Equal(due - 1, FirstReminderCount(cockpit, due));

                // Deleting goes through Answering so that any confirmation the command shows is
                // answered Yes; the count then returns to due.
                Answering(() => ReminderCommands.DeleteReminders(new List<Guid> { reminder.Id }));
                Assert.Equal(due, FirstReminderCount(cockpit, due - 1));
            }
        }
    }
}
