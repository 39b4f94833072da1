/*
 * Exercises the Recofa tariff rules against the shared test database: hour rates built from the
 * office's yearly basic rate and an employee's experience factor, the boedelfactor table, and
 * retainer requests assembled from numbered reports. xUnit creates a new instance for each test,
 * so the field initializers and the constructor give every test two fresh Lawyers rows, the basic
 * rates for 2018 and 2024, and a factor of 1.2 for the curator starting in 2018. Office settings
 * persist in the shared database, so a test that changes one puts it back in a finally block.
 */
using System;
using System.Linq;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using Xunit;
using static UriosCommon.Tests.TestRows;

namespace UriosCommon.Tests
{
    /// <summary>Recofa: hour rate from the office's basic hour rate and the experience factor; boedelfactor; advance requests.</summary>
    [Collection("Database")]
    public class RecofaTests
    {
        /// <summary>
        /// A random six-character suffix keeps the lawyer name unique across the rows that every
        /// test instance inserts into the same table.
        /// </summary>
        private readonly Guid _curator = Insert("Lawyers", ("Name", "Curator " + Guid.NewGuid().ToString("N").Substring(0, 6)), ("Code", "CU"));
        private readonly Guid _assistant = Insert("Lawyers", ("Name", "Medewerker " + Guid.NewGuid().ToString("N").Substring(0, 6)), ("Code", "ME"));

        public RecofaTests(DatabaseFixture db)
        {
            // The setting key is the base key with the year appended, so only 2018 and 2024 have a
            // rate of their own.
            Configuration.Instance.SetOfficeSetting(RecofaTools.BasicHourRateKey + 2018, 180m);
            Configuration.Instance.SetOfficeSetting(RecofaTools.BasicHourRateKey + 2024, 200m);
            // Only the curator gets a factor here, so the assistant starts each test with no
            // factors.
            new RecofaFactor { EmployeeId = _curator, StartDate = new DateTime(2018, 1, 1), Factor = 1.2m }.Save();
        }

        [Fact]
        public void HourRateIsTheBasicRateOfTheYearTimesTheExperienceFactor()
        {
            // 200 for 2024 times the curator's factor 1.2 gives 240.
            Assert.Equal(240m, RecofaTools.CalculateHourRate(_curator, _curator, new DateTime(2024, 6, 1)));
            // a worker without factors of his own works under the curator's factor
            Assert.Equal(240m, RecofaTools.CalculateHourRate(_curator, _assistant, new DateTime(2024, 6, 1)));
            // Once the assistant has a factor of his own, it replaces the curator's for dates from
            // 2024 on: 200 x 0.8 = 160.
            new RecofaFactor { EmployeeId = _assistant, StartDate = new DateTime(2024, 1, 1), Factor = 0.8m }.Save();
            Assert.Equal(160m, RecofaTools.CalculateHourRate(_curator, _assistant, new DateTime(2024, 6, 1)));
            // 2023 falls back to the 2018 rate of 180, and the expected 180 is that rate times 1,
            // not times the curator's 1.2, because the assistant now has factors of his own that
            // start after this date.
            Assert.Equal(180m, RecofaTools.CalculateHourRate(_curator, _assistant, new DateTime(2023, 6, 1)));
            // a year the office entered no rate for takes the latest earlier year's
            Assert.Equal(216m, RecofaTools.CalculateHourRate(_curator, _curator, new DateTime(2019, 3, 1)));
            // 2010 has no rate of its own and no earlier year to fall back to, so the lookup must
            // throw.
            Assert.Throws<UriosException>(() => RecofaTools.GetBasicHourRate(2010));
        }

        [Fact]
        public void BoedelfactorFollowsTheOfficeTableThrough2018Only()
        {
            // The try and finally blocks restore the table setting even when an assertion fails,
            // because the setting stays in the shared database for later tests.
            try
            {
                // Before any table is configured, even a large estate gets factor 1.
                Assert.Equal(1m, RecofaTools.Boedelfactor(new DateTime(2018, 1, 1), 500000m));
                Configuration.Instance.SetOfficeSetting(RecofaTools.BoedelfactorsKey, "0:1;100000:1.25;250000:1.5");
                // Each table entry is a lower bound and its factor: 99999 stays below 100000 and
                // keeps 1, while exactly 100000 already gets 1.25.
                Assert.Equal(1m, RecofaTools.Boedelfactor(new DateTime(2018, 1, 1), 99999m));
                Assert.Equal(1.25m, RecofaTools.Boedelfactor(new DateTime(2018, 1, 1), 100000m));
                Assert.Equal(1.5m, RecofaTools.Boedelfactor(new DateTime(2018, 12, 31), 300000m));
                // The same estate value gives 1.5 on the last day of 2018 but 1 from 2019 on, so
                // the table applies only to dates through 2018.
                Assert.Equal(1m, RecofaTools.Boedelfactor(new DateTime(2019, 1, 1), 300000m));
            }
            finally
            {
                Configuration.Instance.SetOfficeSetting(RecofaTools.BoedelfactorsKey, string.Empty);
            }
        }

        [Fact]
        public void RetainerRequestAsksTheSalaryOfItsReportsTimeAndFourPercentDisbursements()
        {
            // The case is inserted as a raw row with boedelfactor 1.5, and the curator is its
            // default lawyer, so his factor 1.2 applies.
            Guid caseId = Insert("Cases", ("Name", "Failliet BV"), ("Type", (int)CaseType.Insolvency), ("DefaultLawyerGUID", _curator), ("BoedelFactor", 1.5m));
            var c = new Case(caseId);
            RecofaReport first = RecofaTools.NewReport(c);
            first.BeginDate = new DateTime(2018, 12, 1);
            first.EndDate = new DateTime(2018, 12, 31);
            RecofaTools.SaveReport(first);
            RecofaReport second = RecofaTools.NewReport(c);
            // A new report is numbered after the last saved one and starts the day after that
            // report's end date, 31 December 2018.
            Assert.Equal(2, second.Number);
            Assert.Equal(new DateTime(2019, 1, 1), second.BeginDate);
            second.EndDate = new DateTime(2019, 1, 31);
            RecofaTools.SaveReport(second);
            // A second report with an existing number for the same case is refused.
            Assert.Throws<UriosException>(() => RecofaTools.SaveReport(new RecofaReport { CaseId = caseId, Number = 2, BeginDate = second.BeginDate, EndDate = second.EndDate }));

            // These activities span both reports: 60 minutes in report 1, 90 in report 2, a
            // 600-minute Budget_Extra activity that the expected totals leave out, and 60 minutes
            // on 1 February, after report 2 ends.
            AddActivity(caseId, _curator, new DateTime(2018, 12, 10), 60, ActivityInsolvencyStatus.ReflectionDrafted);
            AddActivity(caseId, _curator, new DateTime(2019, 1, 10), 90, ActivityInsolvencyStatus.None);
            AddActivity(caseId, _curator, new DateTime(2019, 1, 11), 600, ActivityInsolvencyStatus.Budget_Extra);
            AddActivity(caseId, _curator, new DateTime(2019, 2, 1), 60, ActivityInsolvencyStatus.None);

            RecofaRetainerRequest request = RecofaTools.CreateRetainerRequest(c, 1, 2);

            // 2018: 180 x 1.2 x boedelfactor 1.5 = 324 for an hour; 2019: 180 x 1.2 = 216 for 1.5 hours
            Assert.Equal(new[] { 324m, 216m }, request.ListOfGroupTotals.Select(g => g.HourRate));
            // 324 for one hour plus 216 x 1.5 hours = 324 gives 648.
            Assert.Equal(324m + 324m, request.TotalSalary);
            // Disbursements are 4% of the basic rate times the hours, without any factor: (180 +
            // 270) x 0.04 = 18.00.
            Assert.Equal(Math.Round((180m * 1 + 180m * 1.5m) * .04m, 2), request.TotalDisbursements);
            // Every activity taken into the request is marked Requested.
            Assert.All(request.Activities, a => Assert.Equal(ActivityInsolvencyStatus.Requested, a.InsolvencyStatus));

            var requests = new RecofaRetainerRequestList();
            // The period starts on the request's last day, 31 January, and the expected match
            // shows that touching boundaries count as an overlap.
            requests.ReadList(new RecofaRetainerRequestFilter { OverlapsWithPeriod = new Period(new DateTime(2019, 1, 31), new DateTime(2019, 3, 1)) });
            Assert.Contains(requests, r => r.Id == request.Id);
            // From 1 February the case's only request ends before the period starts, so nothing is
            // found.
            requests.ReadList(new RecofaRetainerRequestFilter { CaseId = caseId, OverlapsWithPeriod = new Period(new DateTime(2019, 2, 1), new DateTime(2019, 3, 1)) });
            Assert.Empty(requests);
        }

        /// <summary>
        /// Writes the activity as a raw row with rate factor 1, so the expected amounts depend only
        /// on duration, date and status.
        /// </summary>
        private static void AddActivity(Guid caseId, Guid employeeId, DateTime date, int minutes, ActivityInsolvencyStatus status)
        {
            Insert("Activities", ("CaseGUID", caseId), ("LawyerGUID", employeeId), ("Date", date), ("Duration", minutes), ("RateFactor", 1m), ("InsolvencyStatus", (int)status));
        }
    }
}
