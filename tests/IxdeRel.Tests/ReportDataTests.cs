/*
 * Saves employees, cases, invoices, legal aid rows and extra fields through entity Save calls or
 * raw insert commands, then reads them back through the UriosCommon readers and logic classes and
 * checks what comes out. Saved rows are not removed afterwards, so each test makes fresh
 * employees, cases and Guids and narrows its queries to them. The subscription and JSON tests use
 * no database, and the folder test works in its own temporary directory, which it deletes at the
 * end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.DataQueryReaders;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.Modules.Documents;
using UriosCommon.Modules.Subscriptions;
using UriosCommon.Printing;
using UriosCommon.Tests;
using Xunit;

namespace IxdeRel.Tests
{
    /// <summary>The UriosCommon queries the reports read their data with, on MariaDB.</summary>
    [Collection("Database")]
    public class ReportDataTests
    {
        /// <summary>
        /// xUnit passes in the shared fixture of the "Database" collection; nothing is kept from
        /// it, so taking the parameter is all this constructor does.
        /// </summary>
        public ReportDataTests(DatabaseFixture db) { }

        /// <summary>
        /// Saves an employee whose short name is the given code and returns only its Id, which the
        /// tests later look up as a distribution key or as a case owner.
        /// </summary>
        private static Guid NewEmployee(string code)
        {
            var employee = new Employee { FullName = "mr. " + code, ShortName = code, UserRights = LawyerPermission.OnlyActivities };
            employee.Save();
            return employee.Id;
        }

        /// <summary>
        /// The case number is the first 8 hex digits of a new Guid, so cases made by different
        /// tests or runs are unlikely to share a number.
        /// </summary>
        private static Case NewCase(Guid ownerId)
        {
            var c = new Case { Name = "Rapportzaak", Number = Guid.NewGuid().ToString("N").Substring(0, 8), EmployeeId = ownerId };
            c.Save();
            return c;
        }

        /// <summary>
        /// Writes the Invoices row straight through an insert command instead of an entity, with a
        /// fixed date and IsConcept false, and returns the Guid made here as the row's key.
        /// </summary>
        private static Guid NewFinalInvoice(Guid caseId, Guid employeeId)
        {
            var id = Guid.NewGuid();
            using (var insert = DataCommandFactory.Instance.GetInsertDataCommand())
            {
                insert.TableName = "Invoices";
                insert.AddValue("InvoicesGUID", id);
                insert.AddValue("InvoicesCaseGUID", caseId);
                insert.AddValue("InvoicesEmployeeGUID", employeeId);
                insert.AddValue("InvoicesDate", new DateTime(2024, 3, 1));
                insert.AddValue("InvoicesIsConcept", false);
                insert.Execute();
            }
            return id;
        }

        [Fact]
        public void FixedAmountWithoutDivisionGoesToCaseOwnerElseInvoiceEmployee()
        {
            Guid owner = NewEmployee("FTO"), invoicer = NewEmployee("FTI"), other = NewEmployee("FTX");
            Case c = NewCase(owner);
            Guid withCase = NewFinalInvoice(c.Id, invoicer);
            // Guid.Empty as the case id gives an invoice that belongs to no case.
            Guid withoutCase = NewFinalInvoice(Guid.Empty, invoicer);
            new FixedTurnover { InvoiceId = withCase, CaseId = c.Id, Amount = 300m }.Save();
            new FixedTurnover { InvoiceId = withoutCase, Amount = 200m }.Save();
            var divided = new FixedTurnover { InvoiceId = withCase, CaseId = c.Id, Amount = 100m };
            divided.SetDistribution(new Dictionary<Guid, decimal> { { other, 100m } });
            divided.Save();

            // Filtering on just these two invoices keeps out turnovers saved by other tests, which
            // is why exactly 3 rows are expected.
            var turnovers = FixedTurnoverWithEmployeeIdReader.ReadQuery(new FixedTurnoverFilter { InvoiceIds = new[] { withCase, withoutCase } });

            Assert.Equal(3, turnovers.Count);
            // The 300 turnover has a case and no distribution of its own, so the test expects all
            // of it under the case owner; the 200 one has no case and is expected under the
            // invoicing employee.
            Assert.Equal(300m, turnovers.Single(t => t.Amount == 300m).GetDistribution()[owner]);
            Assert.Equal(200m, turnovers.Single(t => t.Amount == 200m).GetDistribution()[invoicer]);
            // Comparing the keys with a one-item array means an explicit distribution must come
            // back as given, with neither owner nor invoicer added.
            Assert.Equal(new[] { other }, turnovers.Single(t => t.Amount == 100m).GetDistribution().Keys);
        }

        [Fact]
        public void OwnerInvoicesAreThoseOfTheOwnersCases()
        {
            Guid owner = NewEmployee("OIO"), someoneElse = NewEmployee("OIS");
            // The two invoices swap roles: "own" is on the owner's case but made by someone else,
            // while "notOwn" is made by the owner on someone else's case, so only case ownership
            // decides the result.
            Guid own = NewFinalInvoice(NewCase(owner).Id, someoneElse);
            Guid notOwn = NewFinalInvoice(NewCase(someoneElse).Id, owner);

            var ids = InvoiceLogic.GetOwnerInvoicesIds(owner);

            Assert.Contains(own, ids);
            Assert.DoesNotContain(notOwn, ids);
        }

        [Fact]
        public void CaseGivesItsLatestLegalAidNumberAndDateExtraField()
        {
            Case c = NewCase(NewEmployee("LAN"));
            // T-2 has the later application date (1 Feb 2024 against 5 Jan 2023), and it is the
            // number the opened case is expected to give.
            foreach (var (number, applied) in new[] { ("T-1", new DateTime(2023, 1, 5)), ("T-2", new DateTime(2024, 2, 1)) })
            {
                using (var insert = DataCommandFactory.Instance.GetInsertDataCommand())
                {
                    insert.TableName = "LegalAid";
                    insert.AddValue("LegalAidGUID", Guid.NewGuid());
                    insert.AddValue("LegalAidCaseGUID", c.Id);
                    insert.AddValue("LegalAidNumber", number);
                    insert.AddValue("LegalAidApplicationDate", applied);
                    insert.Execute();
                }
            }
            var field = new ExtraField { Name = "Eerste ziektedag", Code = "eerstziektedag", Type = ExtraFieldType.DateTime, AvailableFor = Case.TableName };
            field.Save();
            // The value is stored as day-month-year text, and the test expects it to be read back
            // as 14 February 2024.
            new ExtraFieldValue { FieldGUID = field.Id, EntityGUID = c.Id, Value = "14-02-2024" }.Save();

            // Opening the case again by Id makes the assertions check what was stored, not the
            // properties of the in-memory object c.
            var opened = new Case(c.Id);
            Assert.Equal("T-2", opened.LegalAidNumber);
            // The field is looked up in upper case although it was saved in lower case, so the
            // lookup is expected to ignore case; a code that does not exist gives an empty string.
            Assert.Equal(new DateTime(2024, 2, 14), opened.GetExtraFieldValueAsDateTime("EERSTZIEKTEDAG"));
            Assert.Equal(string.Empty, opened.GetExtraFieldValueAsString("polisnummer"));
            // Assert.Same needs the very Activity.Undefined instance for a case that has no
            // activities.
            Assert.Same(Activity.Undefined, opened.FirstActivity);
            Assert.False(InsideCaseSpecificationBody.ConditionsOk());
        }

        [Fact]
        public void LegalAidsOfAClientInACaseAreReadByDecision()
        {
            Case c = NewCase(NewEmployee("LAC"));
            var client = Guid.NewGuid();
            // Only the first legal aid matches case, client and a Given decision; the second
            // differs in decision and the third in client, so Assert.Single fails if the filter
            // drops either condition.
            new LegalAid { CaseId = c.Id, ClientId = client, Number = "1AB234", Decision = LegalAidDecision.Given, CopyIsSentToCourt = true, BasisBedrag = 1210.50m }.Save();
            new LegalAid { CaseId = c.Id, ClientId = client, Number = "1AB999", Decision = LegalAidDecision.Rejected }.Save();
            new LegalAid { CaseId = c.Id, ClientId = Guid.NewGuid(), Number = "2CD345", Decision = LegalAidDecision.Given }.Save();

            var given = new UriosCommon.BusinessLayer.Entities.Lists.LegalAidList();
            given.ReadList(new LegalAidFilter { CaseId = c.Id, ClientId = client, Decision = LegalAidDecision.Given });

            var legalAid = Assert.Single(given);
            Assert.Equal("1AB234", legalAid.Number);
            Assert.True(legalAid.CopyIsSentToCourt);
            Assert.Equal(1210.50m, legalAid.BasisBedrag);
            Assert.Equal("ja", TrivalentLogic.ToString(Norlania.Library.DataTypes.Trivalent.Yes));
        }

        [Fact]
        public void SubscriptionPeriodsRunFromTheStartDate()
        {
            var calculator = new SubscriptionsCalculator();
            var today = new DateTime(2024, 5, 20);

            // Quarters are counted from the start month, so with a start of 1 Feb 2023 they run
            // Feb–Apr, May–Jul, Aug–Oct and Nov–Jan; 20 May 2024 falls in 1 May–31 Jul and the
            // previous quarter is 1 Feb–30 Apr.
            var quarter = calculator.GetCurrentPeriod(FeePolicyType.QuarterlySubscription, new DateTime(2023, 2, 1), today);
            var previous = calculator.GetPreviousPeriod(FeePolicyType.QuarterlySubscription, new DateTime(2023, 2, 1), today);
            // With DateTime.MinValue as the start, the monthly period expected is simply the
            // calendar month of today.
            var month = calculator.GetCurrentPeriod(FeePolicyType.MonthlySubscription, DateTime.MinValue, today);

            Assert.Equal((new DateTime(2024, 5, 1), new DateTime(2024, 7, 31)), (quarter.StartDate, quarter.EndDate));
            Assert.Equal((new DateTime(2024, 2, 1), new DateTime(2024, 4, 30)), (previous.StartDate, previous.EndDate));
            Assert.Equal((new DateTime(2024, 5, 1), new DateTime(2024, 5, 31)), (month.StartDate, month.EndDate));
        }

        [Fact]
        public void DistributionIsReadFromItsJson()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            // Keys are Guids in their default hyphenated text form, and both 12.5 and the whole
            // number 7 are expected as decimals.
            var json = FixedTurnoverLogic.DistributionFromJsonToDictionary("{\"" + a + "\": 12.5, \"" + b + "\": 7}");

            Assert.Equal(12.5m, json[a]);
            Assert.Equal(7m, json[b]);
            // Null input is expected to give an empty dictionary rather than null.
            Assert.Empty(FixedTurnoverLogic.DistributionFromJsonToDictionary(null));
        }

        [Fact]
        public void DocumentsOfACaseFolderKeepTheirSubfolder()
        {
            // The new Guid in the name keeps runs from sharing a folder; the folder holds one file
            // at the top and one in the "Brieven" subfolder.
            var folder = Path.Combine(Path.GetTempPath(), "ixderel_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Brieven"));
            File.WriteAllText(Path.Combine(folder, "dagvaarding.docx"), "x");
            File.WriteAllText(Path.Combine(folder, "Brieven", "brief.docx"), "x");
            try
            {
                Assert.False(FolderManagement.FolderExists(Path.Combine(folder, "bestaat-niet")));
                var documents = FolderManagement.GetDocuments(folder, true);
                // A top-level file has an empty SubFolder; ordering by SubFolder puts "" before
                // "Brieven", so the comparison does not depend on the order the file system lists
                // files.
                Assert.Equal(new[] { ("", "dagvaarding.docx"), ("Brieven", "brief.docx") },
                    documents.Select(d => (d.SubFolder, d.Name)).OrderBy(d => d.Item1));
                // Without the recursive flag only the top-level file is listed.
                Assert.Single(FolderManagement.GetDocuments(folder, false));
            }
            finally
            {
                // Recursive delete in finally removes the folder and its subfolder even when an
                // assertion fails.
                Directory.Delete(folder, true);
            }
        }
    }
}
