/*
 * Tests time writing and the agenda against the shared test database: duration formatting,
 * billable minutes, abbreviations, activity filters, the rules for billed activities, client
 * shares on activities, and agenda filters. xUnit makes a new instance for each test, so the field
 * initializers insert fresh employees and two fresh cases for every test, one active and one
 * archived. This keeps sums such as a case's total time limited to the activities that one test
 * adds.
 */
using System;
using System.Linq;
using Norlania.BusinessLogic;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.DataQueryReaders;
using UriosCommon.DatabaseLayer.Enumerations;
using Xunit;
using static UriosCommon.Tests.TestRows;

namespace UriosCommon.Tests
{
    [Collection("Database")]
    public class TimeWritingTests
    {
        private readonly Guid _lawyer = NewEmployee("Jansen");
        private readonly Guid _assistant = NewEmployee("De Vries");
        /// <summary>
        /// The cases are raw rows with only a name and a phase, so they have no parties unless a
        /// test adds CaseForClient rows.
        /// </summary>
        private readonly Guid _openCase = NewCase("Open zaak", CasePhase.Active);
        private readonly Guid _archivedCase = NewCase("Gearchiveerde zaak", CasePhase.Archived);

        public TimeWritingTests(DatabaseFixture db) { }

        [Fact]
        public void DurationsShowInTheOfficeNotation()
        {
            // The try and finally blocks restore the hours notation even when an assertion fails,
            // because the setting persists in the shared database.
            try
            {
                Assert.Equal("1:30", GlobalMethods.FormatDuration(90));
                Configuration.Instance.SetOfficeSetting("ActivityTimeNotation", (int)Configuration.TimeNotation.DecimalOne);
                // The decimal notations use a comma as separator: 90 minutes is 1,5 hours, and
                // with two decimals 6 minutes is 0,10.
                Assert.Equal("1,5", GlobalMethods.FormatDuration(90));
                Configuration.Instance.SetOfficeSetting("ActivityTimeNotation", (int)Configuration.TimeNotation.DecimalTwo);
                Assert.Equal("0,10", GlobalMethods.FormatDuration(6));
            }
            finally
            {
                Configuration.Instance.SetOfficeSetting("ActivityTimeNotation", (int)Configuration.TimeNotation.Hours);
            }
        }

        [Fact]
        public void BillableTimeIsTheDurationTimesTheFactorInWholeMinutes()
        {
            // 50 minutes x 1.25 = 62.5, which is expected to become 63 whole minutes.
            Assert.Equal(63, new Activity { Duration = 50, Factor = 1.25M }.BillableDuration);
            Assert.Equal(0, new Activity { Duration = 0, Factor = 1.5M }.BillableDuration);
        }

        [Fact]
        public void AbbreviationFillsANewActivity()
        {
            var abbreviation = new ActivityAbbreviation { Code = "tel", Name = "telefoongesprek met cliënt", DefaultFactor = 0.5M };
            Assert.Equal(DataValidationEnumeration.Valid, abbreviation.Validate().Validation);
            abbreviation.Save();
            // A code containing a space does not validate.
            Assert.Equal(DataValidationEnumeration.Error, new ActivityAbbreviation { Code = "t el", Name = "x" }.Validate().Validation);

            var abbreviations = new ActivityAbbreviationList();
            abbreviations.ReadAll();
            IAbbreviation found = abbreviations.Single(a => a.Code == "tel");

            // The abbreviation's ToString gives its name, and that name becomes the activity's
            // description.
            var activity = new Activity { CaseId = _openCase, EmployeeId = _lawyer, Duration = 12, Description = found.ToString(), Factor = ((ActivityAbbreviation)found).DefaultFactor };
            activity.Save();

            var read = new Activity(activity.Id);
            Assert.Equal("telefoongesprek met cliënt", read.Description);
            Assert.Equal(0.5M, read.Factor);
            // 12 minutes times the default factor 0.5 gives 6 billable minutes.
            Assert.Equal(6, read.BillableDuration);
        }

        [Fact]
        public void FiltersNarrowTheActivities()
        {
            Activity first = NewActivity(_openCase, _lawyer, new DateTime(2023, 3, 1));
            Activity billed = NewActivity(_openCase, _assistant, new DateTime(2023, 3, 15), billed: 1M);
            Activity partly = NewActivity(_openCase, _lawyer, new DateTime(2023, 3, 20), billed: 0.5M);
            Activity cancelled = NewActivity(_archivedCase, _lawyer, new DateTime(2023, 4, 2), cancelled: true);
            var all = new[] { first.Id, billed.Id, partly.Id, cancelled.Id };

            // Without a cancel filter, the cancelled activity is left out. The expected arrays are
            // in date order, so the order of the list matters too.
            Assert.Equal(new[] { first.Id, billed.Id, partly.Id }, Read(new ActivityFilter { Ids = all }));
            Assert.Equal(all, Read(new ActivityFilter { Ids = all, IsCanceled = Trivalent.Any }));
            Assert.Equal(new[] { cancelled.Id }, Read(new ActivityFilter { Ids = all, IsCanceled = Trivalent.Yes }));
            // Both ends of the date range are inclusive: the 15 March activity is in.
            Assert.Equal(new[] { billed.Id, partly.Id }, Read(new ActivityFilter { Ids = all, FromDate = new DateTime(2023, 3, 15), ToDate = new DateTime(2023, 3, 31) }));
            Assert.Equal(new[] { cancelled.Id }, Read(new ActivityFilter { Ids = all, CaseId = _archivedCase, IsCanceled = Trivalent.Any }));
            Assert.Equal(new[] { cancelled.Id }, Read(new ActivityFilter { Ids = all, CasePhase = CasePhase.Archived, IsCanceled = Trivalent.Any }));
            Assert.Equal(new[] { billed.Id }, Read(new ActivityFilter { Ids = all, EmployeeId = _assistant }));
            // Billed percentages are 0, 1 and 0.5. No matches only 0, Partial matches everything
            // not fully billed (0 and 0.5), and Yes matches only 1.
            Assert.Equal(new[] { first.Id }, Read(new ActivityFilter { Ids = all, IsBilled = NoPartialYes.No }));
            Assert.Equal(new[] { first.Id, partly.Id }, Read(new ActivityFilter { Ids = all, IsBilled = NoPartialYes.Partial }));
            Assert.Equal(new[] { billed.Id }, Read(new ActivityFilter { Ids = all, IsBilled = NoPartialYes.Yes }));
            // The where string includes the employee, so two filters that differ only in employee
            // give different strings.
            Assert.NotEqual(new ActivityFilter { EmployeeId = _lawyer }.GetWhereString(), new ActivityFilter { EmployeeId = _assistant }.GetWhereString());
        }

        [Fact]
        public void BilledActivityCannotBeDeletedAndCannotMove()
        {
            Activity billed = NewActivity(_openCase, _lawyer, DateTime.Today, billed: 0.5M);
            Activity open = NewActivity(_openCase, _lawyer, DateTime.Today);

            // An activity that is even half billed cannot be deleted, while an open one gives only
            // a warning.
            Assert.Equal(DataValidationEnumeration.Error, new Activity(billed.Id).DeleteValidation().Validation);
            Assert.Equal(DataValidationEnumeration.Warning, new Activity(open.Id).DeleteValidation().Validation);
            Assert.False(ActivityLogic.MoveActivitiesToCase(new[] { open.Id, billed.Id }, _archivedCase, out string message));
            Assert.Contains("gedeclareerd", message);
            Assert.Equal(_openCase, new Activity(open.Id).CaseId);

            Activity.Delete(open.Id);
            Assert.Empty(Read(new ActivityFilter { Ids = new[] { open.Id } }));
        }

        [Fact]
        public void NewActivityTakesTheClientSharesOfItsCase()
        {
            Guid clientA = Guid.NewGuid(), clientB = Guid.NewGuid();
            // The shares are written as raw rows on this test's own case, so only this test's
            // activity can use them.
            Insert("CaseForClient", ("CaseGUID", _openCase), ("ClientGUID", clientA), ("Percentage", 0.25M));
            Insert("CaseForClient", ("CaseGUID", _openCase), ("ClientGUID", clientB), ("Percentage", 0.75M));

            Activity activity = NewActivity(_openCase, _lawyer, DateTime.Today);
            var shares = new Activity(activity.Id).Clients.ToDictionary(c => c.ClientId, c => c.Percentage);
            Assert.Equal(0.25M, shares[clientA]);
            Assert.Equal(0.75M, shares[clientB]);
            // 30 minutes x 0.75 = 22.5, which is expected as 23. Guid.Empty leaves out the client
            // split and sums all 30 minutes.
            Assert.Equal(23, SumQueries.SumNonBilledActivities(clientB, _openCase));
            Assert.Equal(30, SumQueries.SumNonBilledActivities(Guid.Empty, _openCase));
            Assert.Equal(30, SumQueries.CalculateTotalTimeOfCase(_openCase));

            Assert.True(ActivityLogic.MoveActivitiesToCase(new[] { activity.Id }, _archivedCase, out _));
            // The archived case has no client rows, so the shares are dropped when the activity
            // moves to it.
            Assert.Empty(new Activity(activity.Id).Clients);
        }

        [Fact]
        public void AgendaItemsAreFilteredByEmployeeDayAndFinishedState()
        {
            var day = new DateTime(2023, 5, 8);
            var meeting = new Deadline { Date = day, StartTime = day.AddHours(10), ExpectedDuration = 60, Type = AgendaType.Appointment, Description = "Zitting", EmployeeId = _lawyer, CaseId = _openCase };
            var done = new Deadline { Date = day, Type = AgendaType.Deadline, Description = "Termijn", EmployeeId = _lawyer, IsFinished = true };
            meeting.Save();
            done.Save();

            var list = new DeadlineList();
            list.ReadList(new DeadlineFilter { EmployeeId = _lawyer, FromDate = day, ToDate = day, IsFinished = Trivalent.False });
            Deadline read = Assert.Single(list);
            Assert.Equal(new TimeSpan(10, 0, 0), read.StartTime.TimeOfDay);
            // The end time is the start time plus the expected 60 minutes.
            Assert.Equal(new TimeSpan(11, 0, 0), read.EndTime.TimeOfDay);
            Assert.Contains("10:00 Zitting", read.DateTimeAndDescription);

            list.ReadList(new DeadlineFilter { EmployeeId = _lawyer, FromDate = day, ToDate = day });
            Assert.Equal(2, list.Count);
            Assert.Equal(DataValidationEnumeration.Error, new Deadline().Validate().Validation);
        }

        private static Guid[] Read(ActivityFilter filter)
        {
            var list = new ActivityList();
            list.ReadList(filter);
            return list.Select(a => a.Id).ToArray();
        }

        /// <summary>
        /// Every activity lasts 30 minutes. billed is the fraction already billed, from 0 to 1.
        /// </summary>
        private static Activity NewActivity(Guid caseId, Guid employeeId, DateTime date, decimal billed = 0M, bool cancelled = false)
        {
            var activity = new Activity { CaseId = caseId, EmployeeId = employeeId, Date = date, Duration = 30, Description = "dossierstudie", PercentageIsBilled = billed, IsCanceled = cancelled };
            activity.Save();
            return activity;
        }

        /// <summary>
        /// The employee code is the first two letters of the name, so a name shorter than two
        /// characters would throw.
        /// </summary>
        private static Guid NewEmployee(string name) => Insert("Lawyers", ("Name", name), ("Code", name.Substring(0, 2)));

        private static Guid NewCase(string name, CasePhase phase) => Insert("Cases", ("Name", name), ("Phase", (int)phase));
    }
}
