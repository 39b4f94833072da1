/*
 * Builds an insolvency case with a curator, a basic hour rate and one activity. It then saves a
 * month report for the case and prints both the report and a retainer request into
 * PrintableDocument objects. The tests search the text elements of those documents.
 */
using System;
using System.Linq;
using Norlania.BusinessLogic;
using Norlania.Library.Printing;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using Xunit;
using ZenvaVex.Commands;

namespace ZenvaVex.Tests
{
    /// <summary>Recofa report and advance request printed from the insolvency templates through RecofaReportCommands.</summary>
    [Collection("Database")]
    public class RecofaReportTests
    {
        public RecofaReportTests(DatabaseFixture db) { }

        [Fact]
        public void ReportAndAdvanceRequestArePrintedFromTheirTemplates()
        {
            var curator = new Employee { FullName = "Karel Curator", ShortName = "KC" };
            curator.Save();
            var c = new Case { Name = "Failliet Bouw BV", CaseType = CaseType.Insolvency, EmployeeId = curator.Id, InsolvencyNumber = "F.01/26/12" };
            c.Save();
            // The rate key is the base key with the year appended, matching the year of the
            // activity below.
            Configuration.Instance.SetOfficeSetting(RecofaTools.BasicHourRateKey + 2026, 200m);
            // The asserted TotalSalary of 300 equals this 90 minutes at 200 an hour, that is 1.5
            // hours × 200.
            new Activity { CaseId = c.Id, EmployeeId = curator.Id, Date = new DateTime(2026, 2, 3), Duration = 90 }.Save();

            RecofaReport report = RecofaTools.NewReport(c);
            report.BeginDate = new DateTime(2026, 2, 1);
            report.EndDate = new DateTime(2026, 2, 28);
            RecofaTools.SaveReport(report);
            // Single unwraps the list and also asserts that one report gave exactly one document.
            PrintableDocument document = RecofaReportCommands.GeneratePrintableRecofaReports(new IBusinessObject[] { report }).Single();
            Assert.Equal(report.Id, document.SourceId);
            Assert.Contains(Texts(document), text => text.Contains("Failliet Bouw BV"));

            RecofaRetainerRequest request = RecofaTools.CreateRetainerRequest(c, 1, 1);
            Assert.Equal(300m, request.TotalSalary);
            PrintableDocument letter = RecofaReportCommands.GenerateRecofaRetainerRequest(request);
            Assert.Equal(request.Id, letter.SourceId);
            Assert.Contains(Texts(letter), text => text.Contains("Karel Curator"));
        }

        /// <summary>
        /// Collects the text of every text element over all pages, in page order, for substring
        /// checks.
        /// </summary>
        private static string[] Texts(PrintableDocument document) =>
            document.Pages.SelectMany(page => page.Elements.OfType<TextElement>()).Select(text => text.Text).ToArray();
    }
}
