using System;
using System.Data.Common;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Norlania.DataAccess.DataCommands;
using UriosCommon;
using UriosCommon.DatabaseLayer.Schema;

namespace ZenvaVex.Forms.FirstStartGui
{
    /// <summary>
    /// Runs before anything else reads the database. On a first start (no database in the config
    /// file, or one that cannot be reached or has no tables yet) it asks for the database
    /// connection, creates the database from the schema script and takes a licence file. A licence
    /// file given on the command line is imported. StartUrios tells whether start-up may go on.
    /// </summary>
    internal class FirstStartWizard
    {
        public string LicenseFileName { get; set; } = string.Empty;

        public bool StartUrios { get; private set; }

        public void StartWizard()
        {
            if (!IsDatabaseReady())
            {
                using (var form = new FirstStartForm(this))
                    StartUrios = form.ShowDialog() == DialogResult.OK;
                return;
            }

            StartUrios = true;
            if (!string.IsNullOrEmpty(LicenseFileName))
            {
                bool imported = ImportLicenseFile(LicenseFileName, out string message);
                MessageBox.Show(message, "Licentiebestand", MessageBoxButtons.OK, imported ? MessageBoxIcon.Information : MessageBoxIcon.Error);
            }
        }

        /// <summary>True when the config file names a database that can be reached and holds the program's tables.</summary>
        internal static bool IsDatabaseReady()
        {
            LocalConfig config = LocalConfig.Instance;
            if (string.IsNullOrEmpty(config.ConnectionString) || string.IsNullOrEmpty(config.Database))
                return false;
            config.Init(DataCommandFactory.Instance);
            try
            {
                using (IDbSelectCommand select = DataCommandFactory.Instance.GetSelectDataCommand())
                {
                    select.TableName = "OfficeConfiguration";
                    select.AddCount("OfficeConfigurationGUID");
                    select.ReadScalarAsInteger();
                }
                return true;
            }
            catch (Exception exc) when (exc is DbException || exc.IsConnectionException())
            {
                return false;
            }
        }

        /// <summary>
        /// Stores the MySQL/MariaDB connection in the config file, creates the database (when
        /// missing) with every table of the schema script and points the program at it.
        /// </summary>
        internal static bool CreateDatabase(string server, uint port, string database, string userId, string password, out string errorMessage)
        {
            if (!DataCommandFactoryBase.TestMySqlConnectionString(server, string.Empty, port, userId, password, out errorMessage))
            {
                errorMessage = "Kan geen verbinding maken met de databaseserver: " + errorMessage;
                return false;
            }
            try
            {
                LocalConfig.Instance.SetMySqlConnectionString(server, database, port, userId, password);
                DatabaseSchema.Create(LocalConfig.Instance);
                LocalConfig.Instance.Init(DataCommandFactory.Instance);
                return true;
            }
            catch (Exception exc) when (exc is DbException || exc is ArgumentException || exc is IOException || exc is UnauthorizedAccessException)
            {
                errorMessage = "De database kon niet worden aangemaakt: " + exc.Message;
                return false;
            }
        }

        /// <summary>Stores a licence file when its signature verifies; the message tells the outcome.</summary>
        internal static bool ImportLicenseFile(string fileName, out string message)
        {
            var xml = new XmlDocument { XmlResolver = null, PreserveWhitespace = true };
            try
            {
                xml.Load(fileName);
            }
            catch (Exception exc) when (exc is XmlException || exc is IOException || exc is UnauthorizedAccessException || exc is ArgumentException)
            {
                message = string.Format("Het licentiebestand '{0}' kan niet worden gelezen: {1}", fileName, exc.Message);
                return false;
            }

            if (!LicenseManager.Instance.VerifyLicense(xml))
            {
                message = string.Format("Het licentiebestand '{0}' is niet geldig.", fileName);
                return false;
            }

            License license = LicenseManager.Instance.CreateLicenseObject(xml);
            if (!LicenseManager.Instance.CheckLicenseForRequiredEmployee(license))
            {
                message = string.Format("Het licentiebestand is uitgegeven voor medewerker '{0}', die niet als actieve medewerker in Urios voorkomt.", license.RequiredEmployee);
                return false;
            }

            LicenseManager.Instance.AddLicenseFile(xml);
            message = string.Format("Het licentiebestand voor {0} is ingelezen.", license.OfficeName);
            return true;
        }
    }
}
