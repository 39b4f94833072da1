using System;
using System.IO;
using Norlania.DataAccess.DataCommands;
using UriosCommon.DatabaseLayer.Schema;
using Xunit;

namespace UriosCommon.Tests
{
    /// <summary>
    /// A fresh database made from Schema.sql the way the program makes it (LocalConfig's config
    /// file, DatabaseSchema.Create), with DataCommandFactory.Instance pointed at it; dropped at the
    /// end. Connection from ZENVAVEX_DB_HOST, _PORT, _USER, _PASSWORD (127.0.0.1, 3306, zenvavex,
    /// zenvavex); name from ZENVAVEX_DB_NAME or zenvavex_test_ and a random part.
    /// Tests that use the database carry [Collection("Database")].
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture> { }

    public class DatabaseFixture : IDisposable
    {
        private readonly DataCommandFactory _server = new DataCommandFactory();

        public DatabaseFixture()
        {
            string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) is string value && value.Length > 0 ? value : fallback;
            string host = Env("ZENVAVEX_DB_HOST", "127.0.0.1");
            uint port = uint.Parse(Env("ZENVAVEX_DB_PORT", "3306"));
            string user = Env("ZENVAVEX_DB_USER", "zenvavex");
            string password = Env("ZENVAVEX_DB_PASSWORD", "zenvavex");
            DatabaseName = Env("ZENVAVEX_DB_NAME", "zenvavex_test_" + Guid.NewGuid().ToString("N").Substring(0, 10));

            _server.SetMySqlConnectionString(DataCommandFactoryBase.BuildMySqlConnectionString(host, null, port, user, password));
            _server.ExecuteCommand("DROP DATABASE IF EXISTS `" + DatabaseName + "`");

            ConfigFile = Path.Combine(Path.GetTempPath(), DatabaseName, "config.xml");
            LocalConfig.Instance.ConfigFile = ConfigFile;
            LocalConfig.Instance.SetMySqlConnectionString(host, DatabaseName, port, user, password);
            DatabaseSchema.Create(LocalConfig.Instance);
            LocalConfig.Instance.Init(DataCommandFactory.Instance);
        }

        public string DatabaseName { get; }

        public string ConfigFile { get; }

        public DataCommandFactory Factory => DataCommandFactory.Instance;

        public void Dispose()
        {
            _server.ExecuteCommand("DROP DATABASE IF EXISTS `" + DatabaseName + "`", false);
            Directory.Delete(Path.GetDirectoryName(ConfigFile), true);
        }
    }
}
