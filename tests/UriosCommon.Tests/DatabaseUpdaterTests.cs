using System;
using System.IO;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer;
using UriosCommon.DatabaseLayer.Schema;
using UriosCommon.DatabaseLayer.SchemaUpdater;
using Xunit;

namespace UriosCommon.Tests
{
    [Collection("Database")]
    public class DatabaseUpdaterTests
    {
        private readonly DatabaseFixture _db;

        public DatabaseUpdaterTests(DatabaseFixture db)
        {
            _db = db;
        }

        private int VatCodeRows()
        {
            using (IDbSelectCommand select = _db.Factory.GetSelectDataCommand())
            {
                select.TableName = "VatCodes";
                select.AddCount("VatCodesGUID");
                select.Where.AddWhere("VatCodesLegalEntityGUID", Guid.Empty);
                return select.ReadScalarAsInteger();
            }
        }

        [Fact]
        public void UpdateValuesKeepsOneVatCodePerRateForTheOffice()
        {
            Configuration.Instance.SetOfficeSetting("OfficeStructure", Configuration.CompanyStructure.OneCompany);
            DatabaseUpdater.UpdateValues(null);
            DatabaseUpdater.UpdateVatCodes();
            Assert.Equal(DatabaseUpdater.VatRates.Length, VatCodeRows());
        }

        [Fact]
        public void UpdateIndexesRunsOnTheDatabase()
        {
            DatabaseUpdater.UpdateIndexes();
        }

        [Fact]
        public void MySqlScriptMakesTheDatabaseAgain()
        {
            Configuration.Instance.SetOfficeSetting("TestScript", "O'Brien \\ Zoon");
            string file = Path.Combine(Path.GetDirectoryName(_db.ConfigFile), "backup.sql");
            new ScriptGenerator(file, DataCommandFactoryBase.DatabaseBackend.MySQL).GenerateFile();

            string copy = _db.DatabaseName + "_copy";
            var server = new DataCommandFactory();
            server.SetMySqlConnectionString(DataCommandFactoryBase.BuildMySqlConnectionString(LocalConfig.Instance.ServerName, null, LocalConfig.Instance.Port, LocalConfig.Instance.UserId, LocalConfig.Instance.Password));
            server.ExecuteCommand("CREATE DATABASE `" + copy + "`");
            try
            {
                var target = new DataCommandFactory();
                target.SetMySqlConnectionString(DataCommandFactoryBase.BuildMySqlConnectionString(LocalConfig.Instance.ServerName, copy, LocalConfig.Instance.Port, LocalConfig.Instance.UserId, LocalConfig.Instance.Password));
                foreach (string statement in DatabaseSchema.Split(File.ReadAllText(file)))
                    target.ExecuteCommand(statement);
                using (IDbSelectCommand select = target.GetSelectDataCommand())
                {
                    select.TableName = "OfficeConfiguration";
                    select.AddField("OfficeConfigurationValue");
                    select.Where.AddWhere("OfficeConfigurationKey", "TestScript");
                    select.Execute();
                    Assert.True(select.Read());
                    Assert.Equal("O'Brien \\ Zoon", select.GetString("OfficeConfigurationValue"));
                }
            }
            finally
            {
                server.ExecuteCommand("DROP DATABASE IF EXISTS `" + copy + "`", false);
            }
        }

        [Fact]
        public void SqlServerScriptMapsTheColumnTypes()
        {
            string file = Path.Combine(Path.GetDirectoryName(_db.ConfigFile), "mssql.sql");
            new ScriptGenerator(file, DataCommandFactoryBase.DatabaseBackend.MicrosoftSQL).GenerateFile();
            string script = File.ReadAllText(file);
            Assert.Contains("CREATE TABLE [Lawyers]", script);
            Assert.Contains("[LawyersIsDeleted] BIT NOT NULL", script);
            Assert.Contains("[OfficeConfigurationValue] NVARCHAR(MAX) NULL", script);
            Assert.Contains("PRIMARY KEY ([LawyersGUID])", script);
        }
    }
}
