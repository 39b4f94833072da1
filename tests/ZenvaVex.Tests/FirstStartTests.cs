/*
 * Checks the first-start wizard's static steps against the fixture's database. Creating the
 * database stores the connection in the config file. An unsigned licence file and a missing one
 * are each refused with a message. A failed connection leaves the stored configuration as it was.
 */
using System.IO;
using UriosCommon;
using UriosCommon.BusinessLayer;
using Xunit;
using ZenvaVex.Forms.FirstStartGui;

namespace ZenvaVex.Tests
{
    [Collection("Database")]
    public class FirstStartTests
    {
        private readonly DatabaseFixture _db;

        public FirstStartTests(DatabaseFixture db) { _db = db; }

        [Fact]
        public void FirstStartCreatesTheDatabaseAndStoresTheConnection()
        {
            // These are read from the fixture, which recorded readiness and the creation result
            // when it was built.
            Assert.False(_db.WasReadyBefore);
            Assert.True(_db.Created, _db.CreateError);
            Assert.True(FirstStartWizard.IsDatabaseReady());
            Assert.Contains("<Database>" + _db.DatabaseName + "</Database>", File.ReadAllText(_db.ConfigFile));
        }

        [Fact]
        public void UnsignedLicenceFileIsRefusedAndStartEndsAtTheLicenceCheck()
        {
            // The file holds licence fields but no signature, so the import must fail and no valid
            // licence may exist afterwards.
            string file = Path.Combine(Path.GetDirectoryName(_db.ConfigFile), "kantoor.urioslicense");
            File.WriteAllText(file, "<License><Id>2f0c7a52-6d4e-4a59-9d0a-1f1e0f0c0b0a</Id><OfficeName>Kantoor</OfficeName>" +
                                    "<ExpirationDate>2099-12-31</ExpirationDate><NumberOfFeeEarners>5</NumberOfFeeEarners></License>");

            Assert.False(FirstStartWizard.ImportLicenseFile(file, out string message));
            Assert.Contains("niet geldig", message);
            Assert.Empty(LicenseManager.Instance.GetAllValidLicenses());
            Assert.Equal(LicenseStatus.InvalidLicense, LicenseManager.Instance.CheckLicense());
        }

        [Fact]
        public void UnreadableLicenceFileIsReported()
        {
            Assert.False(FirstStartWizard.ImportLicenseFile(Path.Combine(Path.GetTempPath(), "bestaat-niet.urioslicense"), out string message));
            Assert.Contains("kan niet worden gelezen", message);
        }

        [Fact]
        public void UnreachableServerIsReportedAndKeepsTheConfiguration()
        {
            // The call must fail to connect on port 1. The config must still name the fixture's
            // database, so a failed attempt does not overwrite it.
            Assert.False(FirstStartWizard.CreateDatabase("127.0.0.1", 1, "Urios", _db.User, _db.Password, out string message));
            Assert.StartsWith("Kan geen verbinding maken", message);
            Assert.Equal(_db.DatabaseName, LocalConfig.Instance.Database);
        }
    }
}
