using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer;
using Xunit;

namespace UriosCommon.Tests
{
    [Collection("Database")]
    public class LicenseTests
    {
        public LicenseTests(DatabaseFixture db) { }

        /// <summary>A well-formed licence, signed with a key made here (anyone's key but the vendor's).</summary>
        private static XmlDocument SignedLicense(Guid id)
        {
            var xml = new XmlDocument { PreserveWhitespace = true };
            xml.LoadXml("<UriosLicense><Id>" + id + "</Id><OfficeName>Kantoor Test</OfficeName><NumberOfFeeEarners>5</NumberOfFeeEarners>" +
                        "<ExpirationDate>" + DateTime.Today.AddYears(1).ToString("yyyy-MM-dd") + "</ExpirationDate>" +
                        "<Modules><Module>Plus</Module></Modules></UriosLicense>");
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                var signed = new SignedXml(xml) { SigningKey = rsa };
                var reference = new Reference("");
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signed.AddReference(reference);
                signed.ComputeSignature();
                Assert.True(signed.CheckSignature(rsa));
                xml.DocumentElement.AppendChild(xml.ImportNode(signed.GetXml(), true));
            }
            return xml;
        }

        [Fact]
        public void SignedLicenseFileIsRefused()
        {
            XmlDocument xml = SignedLicense(Guid.NewGuid());
            Assert.False(LicenseManager.Instance.VerifyLicense(xml));
            Assert.Throws<InvalidOperationException>(() => LicenseManager.Instance.AddLicenseFile(xml));
        }

        [Fact]
        public void StoredLicenseDoesNotLetTheProgramStart()
        {
            Guid id = Guid.NewGuid();
            using (IDbInsertCommand insert = DataCommandFactory.Instance.GetInsertDataCommand())
            {
                insert.TableName = "Licenses";
                insert.AddValue("LicensesGUID", id);
                insert.AddValue("LicensesXml", SignedLicense(id).OuterXml);
                insert.Execute();
            }

            Assert.Equal(LicenseStatus.InvalidLicense, LicenseManager.Instance.CheckLicense());
            Assert.Empty(LicenseManager.Instance.GetAllValidLicenses());
            Assert.Null(LicenseManager.Instance.GetLicense(id));
            Assert.Equal(0, LicenseManager.Instance.MaxNumberOfEmployees);
            Assert.False(LicenseManager.Instance.ModulePlus);
        }

        [Fact]
        public void LicenseFileIsReadIntoItsFields()
        {
            Guid id = Guid.NewGuid();
            License license = LicenseManager.Instance.CreateLicenseObject(SignedLicense(id));
            Assert.Equal(id, license.Id);
            Assert.Equal("Kantoor Test", license.OfficeName);
            Assert.Equal(5, license.NumberOfFeeEarners);
            Assert.Equal(new[] { "Plus" }, license.Modules);
            Assert.Equal(DateTime.Today.AddYears(1), license.ExpirationDate);
            Assert.True(LicenseManager.Instance.CheckLicenseForRequiredEmployee(license));
            license.RequiredEmployee = "mr. Onbekend";
            Assert.False(LicenseManager.Instance.CheckLicenseForRequiredEmployee(license));
        }
    }
}
