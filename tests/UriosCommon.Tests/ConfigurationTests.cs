using System;
using Norlania.BusinessLogic;
using UriosCommon.BusinessLayer;
using Xunit;

namespace UriosCommon.Tests
{
    [Collection("Database")]
    public class ConfigurationTests
    {
        public ConfigurationTests(DatabaseFixture db) { }

        [Fact]
        public void OfficeSettingIsStoredAndReadBackWithDefaultWhenAbsent()
        {
            Assert.Equal(0.19m, Configuration.Instance.GetSettingAsDecimal("TestTravelingCost", 0.19m));
            Assert.Equal("x", Configuration.Instance.GetSettingAsString("TestName", "x"));

            Configuration.Instance.SetOfficeSetting("TestTravelingCost", 0.23m);
            Configuration.Instance.SetOfficeSetting("TestName", "Kantoor Jansen");
            Configuration.Instance.SetOfficeSetting("TestName", "Kantoor De Vries");
            Configuration.Instance.SetOfficeSetting("TestStructure", Configuration.CompanyStructure.Companies);

            Assert.Equal(0.23m, Configuration.Instance.GetSettingAsDecimal("TestTravelingCost", 0.19m));
            Assert.Equal("Kantoor De Vries", Configuration.Instance.GetSettingAsString("TestName", "x"));
            Assert.Equal(2, Configuration.Instance.GetSettingAsInteger("TestStructure", 0));
            Assert.Equal(1, CountRows("OfficeConfiguration", "OfficeConfigurationKey", "TestName"));
        }

        [Fact]
        public void LocalSettingGoesBeforeTheOfficeSetting()
        {
            Guid employee = Guid.NewGuid();
            Configuration.Instance.SetOfficeSetting("TestDefEmployee", Guid.Empty);
            Configuration.Instance.SetLocalSetting("TestDefEmployee", employee);
            Configuration.Instance.SetLocalSetting("TestAutostart", true);

            Assert.Equal(employee, Configuration.Instance.GetSettingAsGUID("TestDefEmployee", Guid.Empty));
            Assert.True(Configuration.Instance.GetSettingAsBoolean("TestAutostart", false));
            Assert.Equal(7, Configuration.Instance.GetSettingAsInteger("TestAutostart_missing", 7));
        }

        [Fact]
        public void UnreadableValueGivesTheDefault()
        {
            Configuration.Instance.SetOfficeSetting("TestNumber", "twaalf");
            Assert.Equal(12, Configuration.Instance.GetSettingAsInteger("TestNumber", 12));
            Assert.True(Configuration.Instance.GetSettingAsBoolean("TestNumber", true));
        }

        [Fact]
        public void ValidateOfficeSettingRejectsBadIbanAndEmail()
        {
            var validation = new DataValidation();
            Configuration.Instance.ValidateOfficeSetting("OfficeIban1", "NL91ABNA0417164300", validation);
            Configuration.Instance.ValidateOfficeSetting("OfficeEmail", "info@kantoor.nl", validation);
            Assert.Equal(0, validation.MessageCount);

            Configuration.Instance.ValidateOfficeSetting("OfficeIban1", "NL91ABNA0417164301", validation);
            Configuration.Instance.ValidateOfficeSetting("OfficeEmail", "info.kantoor.nl", validation);
            Assert.Equal(2, validation.MessageCount);
            Assert.Equal(DataValidationEnumeration.Error, validation.Validation);
        }

        private static int CountRows(string table, string field, string value)
        {
            using (var select = Norlania.DataAccess.DataCommands.DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = table;
                select.AddCount(field);
                select.Where.AddWhere(field, value);
                return select.ReadScalarAsInteger();
            }
        }
    }
}
