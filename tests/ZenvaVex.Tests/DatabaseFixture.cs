using System;
using System.IO;
using Norlania.DataAccess.DataCommands;
using UriosCommon;
using Xunit;
using ZenvaVex.Forms.FirstStartGui;

namespace ZenvaVex.Tests
{
    /// <summary>
    /// A first start on an empty database: LocalConfig's config file in a temporary folder, and a
    /// new database made by the first-start wizard's own path (connection stored, Schema.sql
    /// applied). Server from ZENVAVEX_DB_HOST, _PORT, _USER, _PASSWORD (127.0.0.1, 3306, zenvavex,
    /// zenvavex). Dropped at the end.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture> { }

    public class DatabaseFixture : IDisposable
    {
        public DatabaseFixture()
        {
            string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) is string value && value.Length > 0 ? value : fallback;
            Host = Env("ZENVAVEX_DB_HOST", "127.0.0.1");
            Port = uint.Parse(Env("ZENVAVEX_DB_PORT", "3306"));
            User = Env("ZENVAVEX_DB_USER", "zenvavex");
            Password = Env("ZENVAVEX_DB_PASSWORD", "zenvavex");
            DatabaseName = "zenvavex_app_" + Guid.NewGuid().ToString("N").Substring(0, 10);

            ConfigFile = Path.Combine(Path.GetTempPath(), DatabaseName, "config.xml");
            LocalConfig.Instance.ConfigFile = ConfigFile;
            WasReadyBefore = FirstStartWizard.IsDatabaseReady();
            Created = FirstStartWizard.CreateDatabase(Host, Port, DatabaseName, User, Password, out string error);
            CreateError = error;
        }

        public string Host { get; }
        public uint Port { get; }
        public string User { get; }
        public string Password { get; }
        public string DatabaseName { get; }
        public string ConfigFile { get; }
        public bool WasReadyBefore { get; }
        public bool Created { get; }
        public string CreateError { get; }

        public void Dispose()
        {
            var server = new DataCommandFactory();
            server.SetMySqlConnectionString(DataCommandFactoryBase.BuildMySqlConnectionString(Host, null, Port, User, Password));
            server.ExecuteCommand("DROP DATABASE IF EXISTS `" + DatabaseName + "`", false);
            Directory.Delete(Path.GetDirectoryName(ConfigFile), true);
        }
    }
}
