/*
 * Holds this computer's database settings, read lazily from an XML file through the single
 * Instance. ConnectionString, DatabaseSpecificFolder, Init and the three setters call EnsureLoaded
 * first; the plain properties do not, so reading them before any of these gives the defaults. Each
 * setter changes the values and then rewrites the whole file with Save. Assigning ConfigFile
 * clears the loaded flag, so the next such call reads the new file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon
{
    /// <summary>
    /// The settings of this computer, kept in an XML file (config.xml): which database the program
    /// uses (backend, server, port, database, login) and the server of the Urios cloud database.
    /// </summary>
    public class LocalConfig
    {
        public static LocalConfig Instance { get; } = new LocalConfig();

        /// <summary>
        /// Null means DefaultLocation is used.
        /// </summary>
        private string _configFile;
        /// <summary>
        /// Set before the file is read, so a file that fails to load is not tried again until
        /// ConfigFile is assigned. The values then stay at the defaults.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// The Urios folder under the user's roaming application data.
        /// </summary>
        public string DefaultLocation =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Urios", "config.xml");

        /// <summary>The config file; setting it reads the file again on the next use.</summary>
        public string ConfigFile
        {
            get => _configFile ?? DefaultLocation;
            set
            {
                _configFile = value;
                // The values are not reread here; the next member that calls EnsureLoaded reads
                // the new file.
                _loaded = false;
            }
        }

        /// <summary>
        /// These defaults hold until EnsureLoaded runs: MySQL on port 3306 with empty names.
        /// </summary>
        public DataCommandFactoryBase.DatabaseBackend Backend { get; private set; } = DataCommandFactoryBase.DatabaseBackend.MySQL;
        public bool UseUriosCloudDatabase { get; private set; }
        public string ServerName { get; private set; } = string.Empty;
        public uint Port { get; private set; } = 3306;
        public string Database { get; private set; } = string.Empty;
        public bool IsTrustedConnection { get; private set; }
        public string UserId { get; private set; } = string.Empty;
        public string Password { get; private set; } = string.Empty;
        public string CloudServer { get; private set; } = string.Empty;
        public string CloudDatabase { get; private set; } = string.Empty;
        public uint CloudPort { get; private set; } = 3306;

        /// <summary>The connection string built from the settings; empty while no database is set.</summary>
        public string ConnectionString
        {
            get
            {
                EnsureLoaded();
                // Cloud mode builds the string from the credentials only, ignoring ServerName and
                // Database.
                if (UseUriosCloudDatabase)
                    return DataCommandFactoryBase.BuildUriosCloudDbConnectionString(UserId, Password);
                // With no server set, callers get an empty string instead of a half-filled
                // connection string.
                if (string.IsNullOrEmpty(ServerName))
                    return string.Empty;
                // The MS SQL string takes the trusted-connection flag and no port; the MySQL
                // string takes the port and no trusted flag.
                return Backend == DataCommandFactoryBase.DatabaseBackend.MicrosoftSQL
                    ? DataCommandFactoryBase.BuildMsSqlConnectionString(ServerName, Database, IsTrustedConnection, UserId, Password)
                    : DataCommandFactoryBase.BuildMySqlConnectionString(ServerName, Database, Port, UserId, Password);
            }
        }

        /// <summary>Folder beside the config file for files that belong to this database (e.g. PDF backgrounds).</summary>
        public string DatabaseSpecificFolder
        {
            get
            {
                EnsureLoaded();
                // A config at C:\X\config.xml with Database "kantoor" gives C:\X\kantoor. With no
                // database it gives C:\X\Urios. CreateDirectory does nothing if the folder already
                // exists.
                string folder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(ConfigFile)), string.IsNullOrEmpty(Database) ? "Urios" : Database);
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>Points a data command factory at the configured database.</summary>
        public void Init(DataCommandFactoryBase factory)
        {
            EnsureLoaded();
            // The cloud server, database and port go onto the factory's static fields before the
            // connection string is built and handed over.
            DataCommandFactoryBase.UriosCloudServer = CloudServer;
            DataCommandFactoryBase.UriosCloudDatabase = CloudDatabase;
            DataCommandFactoryBase.UriosCloudPort = CloudPort;
            // Cloud mode stores Backend as MySQL, so it takes the MySQL branch.
            if (Backend == DataCommandFactoryBase.DatabaseBackend.MicrosoftSQL)
                factory.SetMsSqlConnectionString(ConnectionString);
            else
                factory.SetMySqlConnectionString(ConnectionString);
        }

        public bool IsConfigFileReadOnly()
        {
            // A missing file counts as not read-only.
            return File.Exists(ConfigFile) && new FileInfo(ConfigFile).IsReadOnly;
        }

        /// <summary>
        /// Switches to MS SQL and leaves Port as it was; null arguments become empty strings.
        /// </summary>
        public void SetConnectionString(string server, string database, bool trustedConnection, string userId, string password)
        {
            EnsureLoaded();
            Backend = DataCommandFactoryBase.DatabaseBackend.MicrosoftSQL;
            UseUriosCloudDatabase = false;
            ServerName = server ?? string.Empty;
            Database = database ?? string.Empty;
            IsTrustedConnection = trustedConnection;
            UserId = userId ?? string.Empty;
            Password = password ?? string.Empty;
            Save();
        }

        public void SetMySqlConnectionString(string server, string database, uint port, string userId, string password)
        {
            EnsureLoaded();
            Backend = DataCommandFactoryBase.DatabaseBackend.MySQL;
            UseUriosCloudDatabase = false;
            ServerName = server ?? string.Empty;
            Database = database ?? string.Empty;
            Port = port;
            IsTrustedConnection = false;
            UserId = userId ?? string.Empty;
            Password = password ?? string.Empty;
            Save();
        }

        /// <summary>
        /// Copies the cloud server, database and port into the regular fields, so the saved file
        /// holds them too.
        /// </summary>
        public void SetUriosCloudDatabaseConnectionString(string userId, string password)
        {
            EnsureLoaded();
            Backend = DataCommandFactoryBase.DatabaseBackend.MySQL;
            UseUriosCloudDatabase = true;
            ServerName = CloudServer;
            Database = CloudDatabase;
            Port = CloudPort;
            IsTrustedConnection = false;
            UserId = userId ?? string.Empty;
            Password = password ?? string.Empty;
            Save();
        }

        private void EnsureLoaded()
        {
            if (_loaded)
                return;
            _loaded = true;
            // Another file starts from the defaults, not from the values of the file read before.
            Backend = DataCommandFactoryBase.DatabaseBackend.MySQL;
            UseUriosCloudDatabase = IsTrustedConnection = false;
            ServerName = Database = UserId = Password = CloudServer = CloudDatabase = string.Empty;
            Port = CloudPort = 3306;
            // Without a file, every value keeps the default set above.
            if (!File.Exists(ConfigFile))
                return;
            XElement root = XDocument.Load(ConfigFile).Root;
            // A missing element, or a file without a root, reads as an empty string.
            string Read(string name) => root?.Element(name)?.Value ?? string.Empty;
            // Only the exact text "MicrosoftSQL" selects MS SQL; any other value, including an
            // empty one, gives MySQL.
            Backend = Read("Backend") == DataCommandFactoryBase.DatabaseBackend.MicrosoftSQL.ToString()
                ? DataCommandFactoryBase.DatabaseBackend.MicrosoftSQL
                : DataCommandFactoryBase.DatabaseBackend.MySQL;
            // Only the lowercase "true" that Save writes counts as on; "True" reads as off.
            UseUriosCloudDatabase = Read("UseUriosCloudDatabase") == "true";
            ServerName = Read("Server");
            // Text that is not a valid unsigned number, such as "-1" or "abc", falls back to 3306.
            Port = uint.TryParse(Read("Port"), out uint port) ? port : 3306;
            Database = Read("Database");
            IsTrustedConnection = Read("TrustedConnection") == "true";
            UserId = Read("UserId");
            Password = Read("Password");
            CloudServer = Read("CloudServer");
            CloudDatabase = Read("CloudDatabase");
            CloudPort = uint.TryParse(Read("CloudPort"), out uint cloudPort) ? cloudPort : 3306;
        }

        private void Save()
        {
            // The folder must exist before Save, since XDocument.Save does not create missing
            // directories.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFile)));
            // Rewrites the file with exactly these elements.
            new XDocument(new XElement("UriosConfig",
                new XElement("Backend", Backend.ToString()),
                new XElement("UseUriosCloudDatabase", UseUriosCloudDatabase ? "true" : "false"),
                new XElement("Server", ServerName),
                new XElement("Port", Port.ToString(CultureInfo.InvariantCulture)),
                new XElement("Database", Database),
                new XElement("TrustedConnection", IsTrustedConnection ? "true" : "false"),
                new XElement("UserId", UserId),
                new XElement("Password", Password),
                new XElement("CloudServer", CloudServer),
                new XElement("CloudDatabase", CloudDatabase),
                new XElement("CloudPort", CloudPort.ToString(CultureInfo.InvariantCulture)))).Save(ConfigFile);
        }
    }
}
