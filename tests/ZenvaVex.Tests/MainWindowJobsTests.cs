/*
 * Drives tabs and input forms of the main window as a user starts them, against the shared
 * database. It checks the side-panel task boxes, the case box of the activity and deadline input
 * forms, cancelling the client edit form, and an activity saved without a login that then appears
 * in the activities tab. The constructor runs before every test and gives the MainForm singleton a
 * saved employee with all rights in edit mode. Private controls are read by field name through
 * Screens.Field. Click closes each modal window a click raises and returns its text, so a test can
 * require that no message appeared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Ixmemex.DataModels.ActivityModels;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using Xunit;
using ZenvaVex.Forms;
using ZenvaVex.Forms.ActivityGui;
using ZenvaVex.Forms.DeadlineGui;
using ZenvaVex.GridControls;
using ZenvaVex.Tabs;
using static ZenvaVex.Tests.Screens;

namespace ZenvaVex.Tests
{
    /// <summary>Jobs of the main window's tabs and input forms as a user starts them, on the database.</summary>
    [Collection("Database")]
    public class MainWindowJobsTests
    {
        private readonly Employee _employee;

        /// <summary>
        /// xUnit builds a new instance of this class per test, so every test saves a fresh employee
        /// and resets the window's mode.
        /// </summary>
        public MainWindowJobsTests(DatabaseFixture db)
        {
            _employee = new Employee { FullName = "Noor Vos", ShortName = "NV", UserRights = LawyerPermission.AllRights };
            _employee.Save();
            MainForm.Instance.Employee = _employee;
            MainForm.Instance.ReadOnlyMode = false;
        }

        [Fact]
        public void TheTaskBoxStaysInTheSidePanelOfTheRelationsActivitiesAndDisbursementsTabs()
        {
            // Each tab is docked in its own 1200 by 800 form and shown, so the side panel is laid
            // out before positions are compared.
            foreach (Control tab in new Control[] { new ClientsTab(), new ActivitiesTab(), new DisbursementsTab() })
            {
                using (var form = new Form { Width = 1200, Height = 800 })
                {
                    tab.Dock = DockStyle.Fill;
                    form.Controls.Add(tab);
                    form.Show();
                    tab.Refresh();
                    Application.DoEvents();

                    TaskBox tasks = All(tab).OfType<TaskBox>().Single(box => box.Caption == "Taken");
                    TaskBox selection = All(tab).OfType<TaskBox>().Single(box => box.Caption == "Selectie");
                    Assert.Same(selection.Parent, tasks.Parent);
                    // The two boxes must share a parent, and the "Taken" box must end at or above
                    // the top of "Selectie". The tab's type name is the failure message.
                    Assert.True(tasks.Bottom <= selection.Top, tab.GetType().Name);
                }
            }
        }

        [Fact]
        public void TheCaseBoxOfTheTimeLineAndAgendaFormsFindsTheCaseTypedInItAndKeepsItWhenEnteredAgain()
        {
            // An eight-character slice of a new Guid keeps the case number unique across runs on
            // the same database.
            var c = new Case { Name = "Erfenis Maasland", Number = Guid.NewGuid().ToString("N").Substring(0, 8), EmployeeId = _employee.Id };
            c.Save();
            var activityForm = new EnterActivities().InputForm;
            // The deadline form is read from the private field _inputForm, while the activity form
            // comes from the public InputForm.
            var deadlineForm = Field<RepetitiveInputForm>(new EnterDeadlines(), "_inputForm");
            foreach (Form form in new[] { activityForm, deadlineForm })
            {
                try
                {
                    form.Show();
                    Application.DoEvents();
                    // For a deadline input form whose panel is a DeadlineMainPanel, the inner
                    // DeadlinePanel is used; otherwise the single ActivityPanel inside the form is
                    // used.
                    Control panel = form is RepetitiveInputForm input && input.Panel is DeadlineMainPanel main ? main.DeadlinePanel : All(form).OfType<ActivityPanel>().Single();
                    var caseBox = Field<FlatTextBox>(panel, "_textCase");
                    var description = Field<FlatTextBox>(panel, "_textDescription");

                    // Part of the case name is typed and focus moves away, after which the found
                    // case id must sit in the box's Tag. Entering and leaving the box again must
                    // keep that id, with the full case name shown.
                    caseBox.Focus();
                    caseBox.Text = "Maasland";
                    description.Focus();
                    Assert.Equal(c.Id, caseBox.Tag);

                    caseBox.Focus();
                    description.Focus();
                    Assert.Equal(c.Id, caseBox.Tag);
                    Assert.StartsWith("Erfenis Maasland", caseBox.Text);
                }
                finally
                {
                    form.Close();
                }
            }
        }

        [Fact]
        public void CancelClosesTheRelationEditForm()
        {
            var client = new Client { Type = ClientType.PrivatePerson, Surname = "Annuleerman" };
            client.Save();

            Commands.ClientCommands.EditClient(client.Id);
            Application.DoEvents();
            // The edit form must already be open after one event pass, and exactly one EditForm is
            // expected among the open forms.
            EditForm form = Application.OpenForms.OfType<EditForm>().Single();
            try
            {
                All(form).OfType<Button>().Single(button => button.Text.Trim() == "Annuleren").PerformClick();
                Application.DoEvents();

                Assert.False(form.Visible);
                Assert.DoesNotContain(form, Application.OpenForms.Cast<Form>());
            }
            finally
            {
                // The form is disposed whether or not the asserts passed.
                form.Dispose();
            }
        }

        /// <summary>Runs a click; every modal window that comes up meanwhile (a message, an error) is closed and its text returned.</summary>
        private static List<string> Click(Action click)
        {
            // The timer ticks on the UI thread every 100 ms while click() runs, and a modal window
            // pumps messages, so ticks still arrive and close it, letting click() return. For each
            // closed window, its title and every string-valued private instance field are
            // recorded.
            var messages = new List<string>();
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        // Mono's message box draws its text itself; it is kept in a field of the form.
                        messages.Add(open.Text + ": " + string.Join(" ", open.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                                                                          .Select(f => f.GetValue(open)).OfType<string>()));
                        open.Close();
                    }
                };
                timer.Start();
                click();
                // Events still pending after the click are handled once before the timer is
                // disposed.
                Application.DoEvents();
            }
            return messages;
        }

        [Fact]
        public void WithoutLoginOrDefaultEmployeeTheTimeLinesTabShowsATimeLineSaved()
        {
            // The default employee is cleared and none is set, so the window runs without a login.
            // The case gets whatever employee id the window then reports, or an empty id if it has
            // none.
            Configuration.Instance.SetOfficeSetting("DefEmployee", Guid.Empty);
            MainForm main = MainForm.Instance;
            main.Employee = null;
            try
            {
                main.Show();
                Application.DoEvents();
                // The case of the employee the window goes by, so that saving asks nothing.
                var c = new Case { Name = "Huur Dorpsstraat", Number = Guid.NewGuid().ToString("N").Substring(0, 8), EmployeeId = main.Employee?.Id ?? Guid.Empty };
                c.Save();
                var enter = new EnterActivities();
                Form form = enter.InputForm;
                form.Show();
                Application.DoEvents();
                enter.SetCase(c.Id);
                enter.SetDescription("Huurcontract gelezen");
                enter.SetDuration(24);
                // Saving must raise no window, and opening the activities tab on the case must
                // raise none either; the grid must then list the saved description.
                Assert.Empty(Click(() => All(form).OfType<Button>().Single(button => button.Text.Trim() == "Opslaan").PerformClick()));
                form.Close();

                Assert.Empty(Click(() => main.SelectActivitiesTab(new CaseGuidAndIsBilled(c.Id, NoPartialYes.No))));
                ActivityGrid grid = All(main).OfType<ActivityGrid>().Single();
                Assert.Contains(grid.GetVisibleLines<ActivityGridLineDataModel>(), line => line.ActivityDescription == "Huurcontract gelezen");
            }
            finally
            {
                main.Close();
            }
        }
    }
}
