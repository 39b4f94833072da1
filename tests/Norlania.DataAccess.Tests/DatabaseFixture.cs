/*
 * Prepares the MySQL database that every test in the "Database" collection shares. A factory
 * connected to the server alone drops and recreates the test database. A second factory connected
 * to that database then creates the Cases, Activities, InterestRates and DatabaseEncryption tables
 * the tests write to. That second factory is exposed as Factory.
 */
using System;
using Norlania.DataAccess.DataCommands;
using Xunit;

namespace Norlania.DataAccess.Tests
{
    /// <summary>
    /// A factory on a test database of its own, from ZENVAVEX_DB_HOST, _PORT, _USER, _PASSWORD and
    /// _NAME (defaults 127.0.0.1, 3306, zenvavex, zenvavex, zenvavex_dataaccess_tests). The database
    /// and its tables are made afresh for every test run.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture> { }

    /// <summary>
    /// xUnit builds one instance for the whole collection, so this setup runs once and the tests in
    /// it share the same tables.
    /// </summary>
    public class DatabaseFixture
    {
        public DatabaseFixture()
        {
            // A variable that is set but empty counts as missing and takes the fallback.
            string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) is string value && value.Length > 0 ? value : fallback;
            string host = Env("ZENVAVEX_DB_HOST", "127.0.0.1");
            // A port that is not a number makes uint.Parse throw, and the fixture fails.
            uint port = uint.Parse(Env("ZENVAVEX_DB_PORT", "3306"));
            string user = Env("ZENVAVEX_DB_USER", "zenvavex");
            string password = Env("ZENVAVEX_DB_PASSWORD", "zenvavex");
            string database = Env("ZENVAVEX_DB_NAME", "zenvavex_dataaccess_tests");

            var server = new DataCommandFactory();
            // No database name is given, since the test database may not exist yet and is dropped
            // just below.
            server.SetMySqlConnectionString(DataCommandFactoryBase.BuildMySqlConnectionString(host, null, port, user, password));
            server.ExecuteCommand("DROP DATABASE IF EXISTS " + database);
            // utf8mb4 holds the full Unicode range.
            server.ExecuteCommand("CREATE DATABASE " + database + " CHARACTER SET utf8mb4");

            Factory = new DataCommandFactory();
            Factory.SetMySqlConnectionString(DataCommandFactoryBase.BuildMySqlConnectionString(host, database, port, user, password));
            // Every column is the table name plus the field, the pattern the tests' insert helpers
            // build. CasesIsProDeo holds the trivalent value written in the round-trip test.
            Factory.ExecuteCommand(@"CREATE TABLE Cases (CasesGUID CHAR(36) NOT NULL PRIMARY KEY, CasesNumber VARCHAR(20), CasesName VARCHAR(200),
                CasesPhase INT NOT NULL DEFAULT 0, CasesDefaultLawyerGUID CHAR(36), CasesFixedfee DECIMAL(18,2) NOT NULL DEFAULT 0,
                CasesIsProDeo TINYINT NOT NULL DEFAULT 0, CasesMemo TEXT, CasesDocument BLOB, CasesIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
                CasesLastModifiedTime DATETIME(6))");
            Factory.ExecuteCommand(@"CREATE TABLE Activities (ActivitiesGUID CHAR(36) NOT NULL PRIMARY KEY, ActivitiesCaseGUID CHAR(36),
                ActivitiesDate DATETIME, ActivitiesDuration INT NOT NULL DEFAULT 0, ActivitiesIsDeleted TINYINT(1) NOT NULL DEFAULT 0)");
            // This table has no key; DataServiceTests empties and refills it.
            Factory.ExecuteCommand(@"CREATE TABLE InterestRates (InterestRatesStartDate DATE, InterestRatesConsumerPercentage DECIMAL(6,3),
                InterestRatesTradingPercentage DECIMAL(6,3), InterestRatesIsDeleted TINYINT(1) NOT NULL DEFAULT 0)");
            // Holds the key that DatabaseEncryption instances share.
            Factory.ExecuteCommand(@"CREATE TABLE DatabaseEncryption (DatabaseEncryptionGUID CHAR(36) NOT NULL PRIMARY KEY,
                DatabaseEncryptionKey VARCHAR(100), DatabaseEncryptionIsDeleted TINYINT(1) NOT NULL DEFAULT 0)");
        }

        public DataCommandFactory Factory { get; }
    }
}
