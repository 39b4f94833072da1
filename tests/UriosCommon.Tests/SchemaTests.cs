/*
 * Checks the database schema script: the fixture's database must hold exactly as many base tables
 * as the script has CREATE TABLE statements, and applying the script again must not fail. A second
 * test checks how the splitter cuts a script into statements.
 */
using System.Linq;
using Norlania.DataAccess.DataCommands;
using UriosCommon.DatabaseLayer.Schema;
using Xunit;

namespace UriosCommon.Tests
{
    [Collection("Database")]
    public class SchemaTests
    {
        private readonly DatabaseFixture _db;

        public SchemaTests(DatabaseFixture db)
        {
            _db = db;
        }

        [Fact]
        public void SchemaCreatesEveryTableInTheEmptyDatabaseAndRunsAgain()
        {
            int tables;
            // Counts base tables in the fixture's own database through information_schema, so
            // views and other databases are left out.
            using (IDbSelectCommand select = _db.Factory.GetSelectDataCommand())
            {
                select.TableName = "information_schema.TABLES";
                select.AddCount("TABLE_NAME");
                select.Where.AddWhere("TABLE_SCHEMA", _db.DatabaseName);
                select.Where.AddWhere("TABLE_TYPE", "BASE TABLE");
                tables = select.ReadScalarAsInteger();
            }
            Assert.True(tables >= 3);
            Assert.Equal(tables, DatabaseSchema.Split(DatabaseSchema.Script).Count(s => s.StartsWith("CREATE TABLE")));

            // Runs the schema again on a database that already has every table; the test passes as
            // long as this does not throw.
            DatabaseSchema.Apply(_db.Factory);
        }

        [Fact]
        public void SplitKeepsSemicolonsInQuotesAndDropsComments()
        {
            // The comment line is dropped, the semicolon inside quotes stays, and each statement
            // loses its closing semicolon and the blank lines around it.
            var statements = DatabaseSchema.Split("-- a; comment\nINSERT INTO T VALUES ('x;y');\n\nSELECT 1;");
            Assert.Equal(new[] { "INSERT INTO T VALUES ('x;y')", "SELECT 1" }, statements);
        }
    }
}
