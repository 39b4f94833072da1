/*
 * Enters activities, third-party payments, deadlines and disbursements through their input forms
 * and checks what lands in the database. It then works the disbursements, agenda, week agenda and
 * activities tabs. Each test instance saves a fresh employee with all rights, sets it on the main
 * form, and saves a case with a random number for the test to book on. Forms are filled through
 * their public setters or through private fields found by name. They are saved by clicking their
 * save button while a timer closes any modal box that comes up. Results are read back through the
 * grid controller or the entity lists, filtered on the test's case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Ixmemex.DataControllers.ActivityControllers;
using Ixmemex.DataModels;
using Ixmemex.DataModels.ActivityModels;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using Xunit;
using ZenvaVex.Controls.Filter;
using ZenvaVex.Forms;
using ZenvaVex.Forms.ActivityGui;
using ZenvaVex.Forms.DeadlineGui;
using ZenvaVex.Forms.DisbursementGui;
using ZenvaVex.Forms.ThirdPartyPaymentGui;
using ZenvaVex.GridControls;
using ZenvaVex.Tabs;
using static ZenvaVex.Tests.Screens;

namespace ZenvaVex.Tests
{
    /// <summary>Time writing, agenda and disbursements entered through their screens, on the database.</summary>
    [Collection("Database")]
    public class TimeWritingScreensTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own employee and case.
        /// </summary>
        private readonly Employee _employee;
        private readonly Case _case;

        public TimeWritingScreensTests(DatabaseFixture db)
        {
            _employee = new Employee { FullName = "Iris Peters", ShortName = "IP", UserRights = LawyerPermission.AllRights };
            _employee.Save();
            MainForm.Instance.Employee = _employee;
            // The random eight-character number keeps the case number unique on the shared
            // database.
            _case = new Case { Name = "Huur Kerkstraat", Number = Guid.NewGuid().ToString("N").Substring(0, 8), EmployeeId = _employee.Id };
            _case.Save();
        }

        /// <summary>Clicks "Opslaan" of a shown input form; any message box that comes up is closed and its text returned.</summary>
        private static List<string> Save(Form form)
        {
            var messages = new List<string>();
            // The click below blocks while a message box is shown modally, so a timer on the same
            // UI thread is started first. Its ticks run inside the box's loop and close it.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // Any modal form other than the input form and the main window is taken as a
                    // message box. ToList copies the set first, because closing forms changes
                    // OpenForms.
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != form && f != MainForm.Instance && f.Modal).ToList())
                    {
                        // Mono's message box draws its text itself; it is kept in a field of the form.
                        string text = open.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                                          .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(open) as string)
                                          .FirstOrDefault(t => !string.IsNullOrEmpty(t) && t != open.Text);
                        // Each message is recorded as caption plus text, so a test can match on
                        // either.
                        messages.Add(open.Text + ": " + text);
                        open.Close();
                    }
                };
                timer.Start();
                All(form).OfType<Button>().Single(button => button.Text.Trim() == "Opslaan").PerformClick();
            }
            // An empty list means the save finished without any message box.
            return messages;
        }

        [Fact]
        public void AnActivityEnteredInTheActivityFormIsSaved()
        {
            var enter = new EnterActivities();
            Form form = enter.InputForm;
            try
            {
                form.Show();
                Application.DoEvents();
                enter.SetEmployee(_employee.Id);
                enter.SetCase(_case.Id);
                enter.SetDescription("Dagvaarding opgesteld");
                // The 90 set here comes back as an ActivityDuration of 90 from the grid.
                enter.SetDuration(90);

                Assert.Empty(Save(form));

                // Read through the activity grid controller with the billed filter on All, so the
                // new line shows whatever its billed state. The result is cast to IGridDataModel
                // to reach its lines.
                var lines = new ActivityGridController { Config = LocalConfig.Instance }
                    .GetDataModel(new ActivityFilter { CaseId = _case.Id, IsBilled = NoPartialYes.All }) as IGridDataModel;
                // Single proves the save created exactly one activity on this case.
                ActivityGridLineDataModel line = lines.GetAllLines<ActivityGridLineDataModel>().Single();
                Assert.Equal("Dagvaarding opgesteld", line.ActivityDescription);
                Assert.Equal(90, line.ActivityDuration);
                // The grid line supplies the id, and the employee is read from the saved activity
                // itself.
                Assert.Equal(_employee.Id, new Activity(line.Id).EmployeeId);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void AnActivityWithoutCaseIsRefused()
        {
            var enter = new EnterActivities();
            Form form = enter.InputForm;
            try
            {
                form.Show();
                Application.DoEvents();
                enter.SetDescription("Zonder dossier");
                enter.SetDuration(30);

                // SetCase was never called, so the save is refused with a message box naming the
                // missing case, which the timer records.
                Assert.Contains(Save(form), message => message.Contains("U heeft geen dossier geselecteerd."));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void AnActivityWithoutDurationIsRefused()
        {
            var enter = new EnterActivities();
            Form form = enter.InputForm;
            try
            {
                form.Show();
                Application.DoEvents();
                enter.SetEmployee(_employee.Id);
                enter.SetCase(_case.Id);
                enter.SetDescription("Zonder tijdsduur");

                Assert.Contains(Save(form), message => message.Contains("U heeft geen tijdsduur ingegeven."));
                var lines = new ActivityGridController { Config = LocalConfig.Instance }
                    .GetDataModel(new ActivityFilter { CaseId = _case.Id, IsBilled = NoPartialYes.All }) as IGridDataModel;
                // The refusal also stores nothing: the case has no activity lines.
                Assert.Empty(lines.GetAllLines<ActivityGridLineDataModel>());
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void AThirdPartyPaymentIsBookedOnTheCaseTypedInItsBox()
        {
            // The third-party payment screen keeps its RepetitiveInputForm in a private field, and
            // that form is shown directly.
            var form = Field<RepetitiveInputForm>(new EnterThirdPartyPayment(), "_inputForm");
            try
            {
                form.Show();
                Application.DoEvents();
                FlatTextBox caseBox = Field<FlatTextBox>(form.Panel, "_textCase");
                // Each box gets focus before its value is set, as typing would. The case is
                // entered by its number, not its id.
                caseBox.Focus();
                caseBox.Text = _case.Number;
                FlatTextBox date = Field<FlatTextBox>(form.Panel, "_textDate");
                date.Focus();
                date.DateValue = new DateTime(2024, 5, 2);
                Field<FlatTextBox>(form.Panel, "_textAmount").DecimalValue = 750M;

                Assert.Empty(Save(form));

                var payments = new UriosCommon.BusinessLayer.Entities.Lists.ThirdPartyPaymentList();
                payments.ReadList(new ThirdPartyPaymentFilter { CaseId = _case.Id });
                // Single also checks that only one payment was booked on the case.
                Assert.Equal(750M, payments.Single().Amount);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void ADeadlineEnteredInTheAgendaFormIsSaved()
        {
            var form = Field<RepetitiveInputForm>(new EnterDeadlines(), "_inputForm");
            try
            {
                form.Show();
                Application.DoEvents();
                // The form's panel is a DeadlineMainPanel holding the DeadlinePanel that carries
                // the fields.
                DeadlinePanel panel = ((DeadlineMainPanel)form.Panel).DeadlinePanel;
                panel.SetEmployee(_employee.Id);
                panel.SetCase(_case.Id);
                Field<FlatTextBox>(panel, "_textDate").DateValue = DateTime.Today.AddDays(14);
                Field<FlatTextBox>(panel, "_textDescription").Text = "Termijn conclusie van antwoord";
                // The radio buttons are indexed by the AgendaType integer, so Deadline's value
                // picks its button.
                Field<RadioButton[]>(panel, "_radioDeadlineType")[(int)AgendaType.Deadline].Checked = true;

                Assert.Empty(Save(form));

                var deadlines = new UriosCommon.BusinessLayer.Entities.Lists.DeadlineList();
                deadlines.ReadList(new DeadlineFilter { CaseId = _case.Id });
                Deadline deadline = deadlines.Single();
                Assert.Equal("Termijn conclusie van antwoord", deadline.Description);
                Assert.Equal(AgendaType.Deadline, deadline.Type);
                // Only the date part of the stored date is compared.
                Assert.Equal(DateTime.Today.AddDays(14), deadline.Date.Date);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void ADisbursementEnteredInTheDisbursementFormIsSaved()
        {
            var form = Field<RepetitiveInputForm>(new EnterDisbursements(), "_inputForm");
            try
            {
                form.Show();
                Application.DoEvents();
                DisbursementPanel panel = ((DisbursementMainPanel)form.Panel).DisbursementPanel;
                Field<FlatTextBox>(panel, "_textDate").DateValue = new DateTime(2024, 2, 1);
                // The case is given through the box's Tag as the case id, without typing its
                // number.
                Field<FlatTextBox>(panel, "_textCase").Tag = _case.Id;
                Field<FlatTextBox>(panel, "_textDescription").Text = "Griffierecht";
                Field<FlatTextBox>(panel, "_textAmount").DecimalValue = 320.50M;
                // With VAT unchecked, the saved VatPercentage is 0.
                Field<CheckBox>(panel, "_checkVat").Checked = false;

                Assert.Empty(Save(form));

                var disbursements = new UriosCommon.BusinessLayer.Entities.Lists.DisbursementList();
                disbursements.ReadList(new DisbursementFilter { CaseId = _case.Id, IsBilled = NoPartialYes.All });
                Disbursement disbursement = disbursements.Single();
                Assert.Equal("Griffierecht", disbursement.Description);
                Assert.Equal(320.50M, disbursement.Amount);
                Assert.Equal(0M, disbursement.VatPercentage);
            }
            finally
            {
                form.Close();
            }
        }

        /// <summary>"Verschot verwijderen" on two selected lines, answered Yes: the open line is deleted, the billed one is kept.</summary>
        [Fact]
        public void DeletingSeveralDisbursementsKeepsTheBilledOne()
        {
            var open = new Disbursement { CaseId = _case.Id, Date = new DateTime(2024, 4, 1), Description = "Uittreksel", Amount = 10M };
            open.Save();
            // PercentageIsBilled 1 marks this disbursement fully billed; the first disbursement
            // leaves it unset.
            var billed = new Disbursement { CaseId = _case.Id, Date = new DateTime(2024, 4, 2), Description = "Deurwaarder", Amount = 90M, PercentageIsBilled = 1M };
            billed.Save();

            var tab = new DisbursementsTab();
            using (Host(tab))
            {
                // The tab is narrowed to this case and opened to all billed states, so both
                // disbursements show.
                All(tab).OfType<CaseFilterLink>().Single().SetFilterState(_case.Id.ToString());
                All(tab).OfType<IsBilledFilterLink>().Single().SetFilterState(((int)NoPartialYes.All).ToString());
                var grid = Field<UriosListView>(tab, "_newGrid");
                object listView = Field<object>(grid, "_listView");
                // SelectObjects on the inner list view selects every visible line at once, as a
                // multi-select would.
                listView.GetType().GetMethod("SelectObjects").Invoke(listView, new object[] { grid.GetVisibleLines<Ixmemex.DataModels.DisbursementModels.DisbursementGridLineDataModel>() });
                Application.DoEvents();
                Assert.Equal(2, grid.GetSelectedRowIds().Count);

                using (var timer = new Timer { Interval = 100 })
                {
                    timer.Tick += (sender, e) =>
                    {
                        // Every modal form the delete handler opens is answered Yes and closed, so
                        // the handler carries on with both selected lines.
                        foreach (Form modal in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                        {
                            modal.DialogResult = DialogResult.Yes;
                            modal.Close();
                        }
                    };
                    timer.Start();
                    typeof(DisbursementsTab).GetMethod("OnDeleteDisbursement", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tab, new object[] { null, EventArgs.Empty });
                }
            }

            var disbursements = new UriosCommon.BusinessLayer.Entities.Lists.DisbursementList();
            disbursements.ReadList(new DisbursementFilter { CaseId = _case.Id, IsBilled = NoPartialYes.All });
            // Only the billed disbursement remains, because the delete passed over it.
            Assert.Equal(new[] { billed.Id }, disbursements.Select(d => d.Id).ToArray());
        }

        [Fact]
        public void TheAgendaTabsFiltersNarrowItsGrid()
        {
            var other = new Case { Name = "Arbeidszaak", Number = Guid.NewGuid().ToString("N").Substring(0, 8), EmployeeId = _employee.Id };
            other.Save();
            // Three items for today: two on this case with different types and one on another
            // case, so each filter below drops a known set.
            new Deadline { CaseId = _case.Id, EmployeeId = _employee.Id, Date = DateTime.Today, Description = "Zitting", Type = AgendaType.Appointment }.Save();
            new Deadline { CaseId = _case.Id, EmployeeId = _employee.Id, Date = DateTime.Today, Description = "Appeltermijn", Type = AgendaType.Deadline }.Save();
            new Deadline { CaseId = other.Id, EmployeeId = _employee.Id, Date = DateTime.Today, Description = "Bespreking", Type = AgendaType.Appointment }.Save();

            var tab = new AgendaTab { Dock = DockStyle.Fill };
            using (var form = new Form { Width = 1200, Height = 800 })
            {
                form.Controls.Add(tab);
                form.Show();
                tab.Refresh();
                Application.DoEvents();
                AgendaGrid grid = All(tab).OfType<AgendaGrid>().Single();
                Func<string[]> shown = () => grid.GetVisibleLines<Ixmemex.DataModels.AgendaModels.AgendaGridLineDataModel>().Select(line => line.AgendaDescription).OrderBy(d => d).ToArray();
                // Subset, not equality, because the grid may also show items saved by other tests
                // on the shared database.
                Assert.Subset(new HashSet<string>(shown()), new HashSet<string> { "Zitting", "Appeltermijn", "Bespreking" });

                All(tab).OfType<CaseFilterLink>().Single().SetFilterState(_case.Id.ToString());
                // Sorting the descriptions makes the comparison independent of grid order; the
                // case filter leaves this case's two items.
                Assert.Equal(new[] { "Appeltermijn", "Zitting" }, shown());

                All(tab).OfType<DeadlineSortFilter>().Single().SetFilterState(((int)AgendaType.Deadline).ToString());
                // The type filter takes AgendaType's integer as a string, and only the deadline
                // stays.
                Assert.Equal(new[] { "Appeltermijn" }, shown());

                All(tab).OfType<IsFinishedFilterLink>().Single().SetFilterState(((int)Trivalent.True).ToString());
                // None of the items was saved as finished, so the finished filter set to True
                // leaves nothing.
                Assert.Empty(shown());
            }
        }

        [Fact]
        public void TheWeekAgendaShowsTheEmployeesItemsOnTheirDayUpToSunday()
        {
            // The last day of the current week is taken as Sunday, and the item starts there at
            // 14:00.
            DateTime sunday = DateTools.GetThisWeek().LastDay;
            new Deadline { CaseId = _case.Id, EmployeeId = _employee.Id, Date = sunday, StartTime = sunday.AddHours(14), Description = "Comparitie", Type = AgendaType.Appointment }.Save();

            var tab = new WeekAgendaTab();
            using (Host(tab))
            {
                var days = All(tab).OfType<ZenvaVex.Controls.DayCalendarControl>().ToList();
                Assert.Equal(7, days.Count);
                // Seven day columns, the last one Sunday. The item must appear only in that
                // column, with its start time intact.
                Assert.Contains(days[6].Items, item => item.Description == "Comparitie" && item.StartDateTime == sunday.AddHours(14));
                Assert.DoesNotContain(days.Take(6).SelectMany(day => day.Items), item => item.Description == "Comparitie");
                // Sunday's column up to its right border is seen: nothing of the tab lies in front of it.
                var border = tab.PointToClient(days[6].PointToScreen(new System.Drawing.Point(days[6].Width - 1, 1)));
                // A point one pixel inside Sunday's right edge is mapped into the tab. If another
                // visible child covered that point, GetChildAtPoint would return that child
                // instead of the days' parent.
                Assert.Same(days[6].Parent, tab.GetChildAtPoint(border, GetChildAtPointSkip.Invisible));
            }
        }

        [Fact]
        public void TheActivitiesTabsFiltersNarrowItsGrid()
        {
            // Local helper that saves a 30-minute activity on the test case; by default the
            // activity is neither cancelled nor billed.
            Activity Saved(string description, DateTime date, bool cancelled = false, decimal billed = 0M)
            {
                var activity = new Activity { CaseId = _case.Id, EmployeeId = _employee.Id, Date = date, Description = description, Duration = 30, IsCanceled = cancelled, PercentageIsBilled = billed };
                activity.Save();
                return activity;
            }
            Saved("Brief aan wederpartij", new DateTime(2024, 3, 4));
            Saved("Geannuleerd overleg", new DateTime(2024, 3, 5), cancelled: true);
            Saved("Gedeclareerde zitting", new DateTime(2024, 3, 6), billed: 1M);

            var tab = new ActivitiesTab { Dock = DockStyle.Fill };
            using (var form = new Form { Width = 1200, Height = 800 })
            {
                form.Controls.Add(tab);
                form.Show();
                tab.Refresh();
                Application.DoEvents();
                ActivityGrid grid = All(tab).OfType<ActivityGrid>().Single();
                Func<string[]> shown = () => grid.GetVisibleLines<ActivityGridLineDataModel>().Select(line => line.ActivityDescription).OrderBy(d => d).ToArray();

                All(tab).OfType<CaseFilterLink>().Single().SetFilterState(_case.Id.ToString());
                // With only the case filter set, the default view hides the cancelled and the
                // billed activities, leaving one.
                Assert.Equal(new[] { "Brief aan wederpartij" }, shown());

                // Trivalent.Unknown on the cancelled filter lets both cancelled and uncancelled
                // activities through.
                All(tab).OfType<IsCanceledFilterLink>().Single().SetFilterState(((int)Trivalent.Unknown).ToString());
                Assert.Equal(new[] { "Brief aan wederpartij", "Geannuleerd overleg" }, shown());

                All(tab).OfType<IsBilledFilterLink>().Single().SetFilterState(((int)NoPartialYes.All).ToString());
                // All billed states adds the billed activity, giving three.
                Assert.Equal(3, shown().Length);

                DateTime day = new DateTime(2024, 3, 6);
                // The date filter state is the begin and end ticks joined by a semicolon. Both set
                // to the same day keep only that day's activity.
                All(tab).OfType<DateFilterLink>().Single().SetFilterState(day.Ticks + ";" + day.Ticks);
                Assert.Equal(new[] { "Gedeclareerde zitting" }, shown());
                // TotalDuration sums the shown lines: one line of 30.
                Assert.Equal(30, grid.TotalDuration);
            }
        }
    }
}
