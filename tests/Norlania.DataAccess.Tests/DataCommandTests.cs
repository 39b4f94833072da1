/*
 * Runs the data command classes against the shared MySQL test database. It covers select commands
 * with joins, grouping, having, sub-selects and value lists, and also insert, update, delete and
 * nested transactions. InsertCase, InsertActivity and CountCases write and count rows through the
 * same factory the tests query. Rows stay in the database between tests, so each test tags its
 * cases with a fresh lawyer Guid and filters on it, which keeps other tests' rows out of its
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.DataCommands;
using Xunit;

namespace Norlania.DataAccess.Tests
{
    /// <summary>
    /// Membership in the "Database" collection gives the class the shared DatabaseFixture and runs
    /// its tests one at a time with the other classes in that collection.
    /// </summary>
    [Collection("Database")]
    public class DataCommandTests
    {
        private readonly DataCommandFactory _factory;

        public DataCommandTests(DatabaseFixture fixture)
        {
            _factory = fixture.Factory;
        }

        /// <summary>
        /// Inserts a case under a new Guid, named "Dossier " plus the number unless a name is
        /// given, and returns the Guid.
        /// </summary>
        private Guid InsertCase(Guid lawyer, string number, int phase, bool deleted = false, string name = null)
        {
            var id = Guid.NewGuid();
            using (var insert = _factory.GetInsertDataCommand())
            {
                insert.TableName = "Cases";
                insert.AddValue("CasesGUID", id);
                insert.AddValue("CasesNumber", number);
                insert.AddValue("CasesName", name ?? "Dossier " + number);
                insert.AddValue("CasesPhase", phase);
                insert.AddValue("CasesDefaultLawyerGUID", lawyer);
                insert.AddValue("CasesIsDeleted", deleted);
                insert.Execute();
            }
            return id;
        }

        /// <summary>
        /// Adds a 30-minute activity dated daysAgo days before today; the deleted flag lets tests
        /// check that deleted rows are left out.
        /// </summary>
        private void InsertActivity(Guid caseId, int daysAgo, bool deleted = false)
        {
            using (var insert = _factory.GetInsertDataCommand())
            {
                insert.TableName = "Activities";
                insert.AddValue("ActivitiesGUID", Guid.NewGuid());
                insert.AddValue("ActivitiesCaseGUID", caseId);
                insert.AddValue("ActivitiesDate", DateTime.Today.AddDays(-daysAgo));
                insert.AddValue("ActivitiesDuration", 30);
                insert.AddValue("ActivitiesIsDeleted", deleted);
                insert.Execute();
            }
        }

        /// <summary>
        /// Counts one lawyer's cases with a COUNT aggregate read back as a single integer.
        /// </summary>
        private int CountCases(Guid lawyer)
        {
            using (var select = _factory.GetSelectDataCommand())
            {
                select.TableName = "Cases";
                select.AddCount("CasesGUID");
                select.Where.AddWhere("CasesDefaultLawyerGUID", lawyer);
                return select.ReadScalarAsInteger();
            }
        }

        [Fact]
        public void SleepingCasesQueryReturnsOnlyCasesWhoseLastActivityIsBeforeTheCutoff()
        {
            Guid lawyer = Guid.NewGuid(), otherLawyer = Guid.NewGuid();
            // The cutoff is 30 days ago. S-1's live activities end 40 days ago; its deleted one
            // from yesterday must not count, so S-1 is sleeping. S-2's last activity is 2 days
            // ago, S-3 is deleted, S-4 belongs to another lawyer and S-5 has phase 3, so none of
            // those may appear.
            Guid sleeping = InsertCase(lawyer, "S-1", 1);
            InsertActivity(sleeping, 60);
            InsertActivity(sleeping, 40);
            InsertActivity(sleeping, 1, deleted: true);
            Guid active = InsertCase(lawyer, "S-2", 1);
            InsertActivity(active, 50);
            InsertActivity(active, 2);
            InsertActivity(InsertCase(lawyer, "S-3", 1, deleted: true), 100);
            InsertActivity(InsertCase(otherLawyer, "S-4", 1), 90);
            InsertActivity(InsertCase(lawyer, "S-5", 3), 90);

            var rows = new List<(Guid caseId, Guid lawyer, string number, int phase, DateTime first, DateTime last)>();
            using (var select = _factory.GetSelectDataCommand())
            {
                // A comma-separated table list, joined through the raw condition added below.
                select.TableName = "Activities,Cases";
                select.AddField("ActivitiesCaseGUID");
                select.AddField("CasesDefaultLawyerGUID");
                select.AddField("CasesNumber");
                select.AddField("CasesPhase");
                select.Where.AddWhere("ActivitiesIsDeleted", false);
                select.Where.AddWhere("CasesIsDeleted", false);
                // The field name in another letter case and a lazily evaluated sequence as the
                // value list still restrict the rows to this one lawyer.
                select.Where.AddWhere("CasesDefaultLawyerGuid", new[] { lawyer }.Select(id => id));
                select.Where.AddWhere("CasesPhase", new List<int> { 1, 2 });
                select.Where.AddWhere("ActivitiesCaseGUID=CasesGUID");
                // HAVING tests each group's latest activity date, after WHERE has already removed
                // deleted activities.
                select.Having.AddWhere("MAX(ActivitiesDate)", DateTime.Today.AddDays(-30), DbFieldComparer.LesserThan);
                // AddMin and AddMax name their columns "MinOf" and "MaxOf" plus the field, which
                // is how the order-by and the reads below refer to them.
                select.AddMin("ActivitiesDate");
                select.AddMax("ActivitiesDate");
                select.AddOrderByField("MaxOfActivitiesDate");
                // Every non-aggregate field is grouped on, which gives one group per case.
                select.AddGroupByField("ActivitiesCaseGUID");
                select.AddGroupByField("CasesDefaultLawyerGUID");
                select.AddGroupByField("CasesNumber");
                select.AddGroupByField("CasesPhase");
                select.Execute();
                while (select.Read())
                {
                    rows.Add((select.GetGuid("ActivitiesCaseGUID"), select.GetGuid("CasesDefaultLawyerGUID"), select.GetString("CasesNumber"),
                              select.GetInteger("CasesPhase"), select.GetDateTime("MinOfActivitiesDate"), select.GetDateTime("MaxOfActivitiesDate")));
                }
            }

            // Only S-1 is left, with its first and last live activity 60 and 40 days ago.
            Assert.Equal(new[] { (sleeping, lawyer, "S-1", 1, DateTime.Today.AddDays(-60), DateTime.Today.AddDays(-40)) }, rows);
        }

        [Fact]
        public void LeftJoinThatSkipsDeletedRowsKeepsTheCaseWithEmptyValues()
        {
            Guid lawyer = Guid.NewGuid();
            Guid caseId = InsertCase(lawyer, "L-1", 1);
            InsertActivity(caseId, 3, deleted: true);

            using (var select = _factory.GetSelectDataCommand())
            {
                select.TableName = "Cases";
                select.AddField("CasesNumber");
                select.AddField("ActivitiesGUID");
                select.AddField("ActivitiesDate");
                // With the last argument set, the join skips deleted activities, so the only
                // activity here is dropped but the case row stays.
                select.AddLeftJoin("Activities", "CasesGUID", "ActivitiesCaseGUID", true);
                select.Where.AddWhere("CasesDefaultLawyerGUID", lawyer);
                select.Execute();

                Assert.True(select.Read());
                Assert.Equal("L-1", select.GetString("CasesNumber"));
                // Null columns read as Guid.Empty and DateTime.MinValue rather than throwing.
                Assert.True(select.IsNull("ActivitiesGUID"));
                Assert.Equal(Guid.Empty, select.GetGuid("ActivitiesGUID"));
                Assert.Equal(DateTime.MinValue, select.GetDateTime("ActivitiesDate"));
                Assert.False(select.Read());
            }
        }

        [Fact]
        public void InsertUpdateAndDeleteRoundTrip()
        {
            Guid lawyer = Guid.NewGuid();
            // Quote, backslash, percent and underscore are all special in SQL strings or LIKE
            // patterns, and the name must still come back unchanged.
            const string awkwardName = @"O'Brien \ 100% _zaak";
            Guid caseId = InsertCase(lawyer, "A_1", 2, name: awkwardName);
            // "AB1" would match a starts-with on "A_" if the underscore acted as a LIKE wildcard;
            // the single row read below shows it is matched literally.
            InsertCase(lawyer, "AB1", 2);

            using (var update = _factory.GetUpdateDataCommand())
            {
                update.TableName = "Cases";
                update.AddValue("CasesFixedfee", 1234.56m);
                update.AddValue("CasesMemo", "memo");
                update.AddValue("CasesDocument", new byte[] { 0, 1, 255 });
                // A trivalent value stored in a tinyint column and read back with GetTrivalent.
                update.AddValue("CasesIsProDeo", Library.DataTypes.Trivalent.Unknown);
                update.Where.AddWhere("CasesGUID", caseId);
                // Execute returns the number of rows changed, here the one case.
                Assert.Equal(1, update.Execute());
            }

            using (var select = _factory.GetSelectDataCommand())
            {
                select.TableName = "Cases";
                select.AddField("CasesGUID");
                select.AddField("CasesName");
                select.AddField("CasesFixedfee");
                select.AddField("CasesDocument");
                select.AddField("CasesIsProDeo");
                // Reads as a boolean telling whether the memo holds data, not as the memo text.
                select.AddHasDataAs("CasesMemo", "HasMemo");
                select.Where.AddWhere("CasesDefaultLawyerGUID", lawyer);
                select.Where.AddWhereStartsWith("CasesNumber", "A_");
                select.Execute();
                Assert.True(select.Read());
                Assert.Equal(caseId, select.GetGuid("CasesGUID"));
                Assert.Equal(awkwardName, select.GetString("CasesName"));
                Assert.Equal(1234.56m, select.GetDecimal("CasesFixedfee"));
                Assert.Equal(new byte[] { 0, 1, 255 }, select.GetByteArray("CasesDocument"));
                Assert.Equal(Library.DataTypes.Trivalent.Unknown, select.GetTrivalent("CasesIsProDeo"));
                Assert.True(select.GetBoolean("HasMemo"));
                Assert.False(select.Read());
            }

            using (var delete = _factory.GetDeleteDataCommand())
            {
                delete.TableName = "Cases";
                delete.Where.AddWhere("CasesGUID", caseId);
                Assert.Equal(1, delete.Execute());
            }
            // Only the "AB1" case of this lawyer is left.
            Assert.Equal(1, CountCases(lawyer));
        }

        [Fact]
        public void RolledBackTransactionLeavesNothingAndOnlyTheOutermostCommitCommits()
        {
            Guid lawyer = Guid.NewGuid();

            Assert.NotNull(_factory.BeginTransaction());
            InsertCase(lawyer, "T-1", 1);
            // A second Begin nests inside the first; the inner Commit only closes that level and
            // leaves the transaction open.
            _factory.BeginTransaction();
            InsertCase(lawyer, "T-2", 1);
            _factory.CommitTransaction();
            Assert.True(_factory.InTransaction);
            // One rollback ends the whole transaction and undoes both T-1 and T-2, even though two
            // Begins came before it.
            _factory.RollbackTransaction();
            Assert.False(_factory.InTransaction);
            Assert.Equal(0, CountCases(lawyer));

            _factory.BeginTransaction();
            InsertCase(lawyer, "T-3", 1);
            // A commit at the outermost level writes T-3 for good.
            _factory.CommitTransaction();
            Assert.Equal(1, CountCases(lawyer));
        }

        [Fact]
        public void ValuesWrittenAsTextSelectTheSameRowsAsParameters()
        {
            Guid lawyer = Guid.NewGuid();
            Guid caseId = InsertCase(lawyer, "Q-1", 1, name: @"Quote ' and \ backslash");
            InsertActivity(caseId, 10);
            InsertActivity(caseId, 20);

            // Built without the factory and never run; only its WHERE text is used, to show the
            // value written as a literal with quote and backslash escaped.
            var filter = new SelectDataCommand();
            filter.Where.AddWhere("CasesName", @"Quote ' and \ backslash");
            using (var activities = _factory.GetSelectDataCommand())
            using (var select = _factory.GetSelectDataCommand())
            {
                // Never executed itself: its CommandText goes into the outer select as a
                // sub-select tied to each case through CasesGUID.
                activities.TableName = "Activities";
                activities.AddSum("ActivitiesDuration");
                activities.Where.AddWhere("ActivitiesCaseGUID=CasesGUID");
                // Only activities on or before 15 days ago count. The one from 20 days ago (30
                // minutes) is in and the one from 10 days ago is out, which gives 30.
                activities.Where.AddWhere("ActivitiesDate", DateTime.Today.AddDays(-15), DbFieldComparer.LessThanOrEqual);

                select.TableName = "Cases";
                select.AddField("CasesGUID");
                select.AddFieldAs(activities.CommandText, "OldMinutes");
                // The literal text condition must select the same row as the parameterised lawyer
                // filter beside it.
                select.Where.AddWhere(filter.Where.ToString());
                select.Where.AddWhere("CasesDefaultLawyerGUID", lawyer);
                select.Execute();

                Assert.True(select.Read());
                Assert.Equal(caseId, select.GetGuid("CasesGUID"));
                Assert.Equal(30, select.GetInteger("OldMinutes"));
                Assert.False(select.Read());
            }
        }

        [Fact]
        public void GroupingByAllFieldsLeavesConstantsOut()
        {
            Guid lawyer = Guid.NewGuid();
            InsertCase(lawyer, "G-1", 1);
            InsertCase(lawyer, "G-2", 1);
            InsertCase(lawyer, "G-3", 2);

            var counts = new Dictionary<int, int>();
            using (var select = _factory.GetSelectDataCommand())
            {
                select.TableName = "Cases";
                // Two constant columns: the number 4 and a Guid turned into an SQL literal by the
                // factory.
                select.AddFieldAs("4", "Four");
                select.AddFieldAs(_factory.ConvertToSqlValue(Guid.Empty, true), "SenderGUID");
                select.AddField("CasesPhase");
                // Groups on the added fields but leaves out the two constants, so the groups are
                // phase 1 with two cases and phase 2 with one.
                select.AddGroupByFields();
                select.AddCount("CasesGUID");
                select.Where.AddWhere("CasesDefaultLawyerGUID", lawyer);
                select.Execute();
                while (select.Read())
                {
                    Assert.Equal(Guid.Empty, select.GetGuid("SenderGUID"));
                    counts.Add(select.GetInteger("CasesPhase"), select.GetInteger("CountOfCasesGUID"));
                }
            }

            Assert.Equal(new Dictionary<int, int> { { 1, 2 }, { 2, 1 } }, counts);
        }

        [Fact]
        public void EmptyValueListMatchesNothingAndItsNegationEverything()
        {
            Guid lawyer = Guid.NewGuid();
            InsertCase(lawyer, "E-1", 1);

            // Local helper that counts this lawyer's cases under an empty phase list with the
            // given comparer.
            int Count(DbFieldComparer comparer)
            {
                using (var select = _factory.GetSelectDataCommand())
                {
                    select.TableName = "Cases";
                    select.AddCount("CasesGUID");
                    select.Where.AddWhere("CasesDefaultLawyerGUID", lawyer);
                    select.Where.AddWhere("CasesPhase", new int[0], comparer);
                    return select.ReadScalarAsInteger();
                }
            }

            // An empty list matches nothing under Equal and matches the one case under NotEqual,
            // and neither form fails.
            Assert.Equal(0, Count(DbFieldComparer.Equal));
            Assert.Equal(1, Count(DbFieldComparer.NotEqual));
        }

        [Fact]
        public void MisuseIsReported()
        {
            using (var select = _factory.GetSelectDataCommand())
            {
                select.TableName = "Cases";
                select.AddField("CasesNumber");
                // Reading a field before any row has been read throws InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => select.GetString("CasesNumber"));
                select.Top = 1;
                // Top limits the select to one row. After Read, asking for a field that was never
                // selected throws ArgumentException.
                select.Read();
                Assert.Throws<ArgumentException>(() => select.GetString("CasesName"));
            }
            using (var update = _factory.GetUpdateDataCommand())
            {
                update.TableName = "Cases";
                // An update with no values to set throws instead of running.
                Assert.Throws<InvalidOperationException>(() => update.Execute());
            }
        }
    }
}
