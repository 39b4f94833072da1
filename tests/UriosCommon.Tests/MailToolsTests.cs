using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using UriosCommon.Modules;
using Xunit;

namespace UriosCommon.Tests
{
    [Collection("Database")]
    public class MailToolsTests
    {
        private readonly DatabaseFixture _db;

        public MailToolsTests(DatabaseFixture db)
        {
            _db = db;
        }

        [Fact]
        public void PayOnlineButtonIsRemovedWithItsContent()
        {
            string html = "<p>Factuur</p><a class=\"btn payment-button\" href=\"x\"><b>Betaal</b></a><p>Groet</p>";
            Assert.Equal("<p>Factuur</p><p>Groet</p>", MailTools.RemovePayOnlineButton(html));
            Assert.Equal("<p>Geen knop</p>", MailTools.RemovePayOnlineButton("<p>Geen knop</p>"));
        }

        [Fact]
        public void MailGoesThroughTheServerOfTheSavedSettings()
        {
            using (var server = new FakeSmtpServer())
            {
                var saved = new EmailSettingsLegalEntity
                {
                    SmtpServer = "localhost", SmtpPort = server.Port, UseSsl = false,
                    SenderAddress = "kantoor@example.nl", SenderName = "Kantoor",
                };
                saved.Save();
                var settings = new EmailSettingsLegalEntity();
                settings.LoadEmailSettingsForLegalEntity(Guid.NewGuid());
                Assert.False(settings.IsEmpty);

                string file = Path.Combine(Path.GetDirectoryName(_db.ConfigFile), "factuur.pdf");
                File.WriteAllText(file, "pdf");
                var to = new MailAddressCollection { "klant@example.nl" };
                Tuple<bool, string> result = MailTools.SendEmail(to, null, null, "Factuur 1", "<p>Hierbij</p>", new System.Collections.Generic.List<string> { file }, settings, 30);

                Assert.True(result.Item1, result.Item2);
                string message = server.Messages.Single();
                Assert.Contains("Subject: Factuur 1", message);
                Assert.Contains("To: klant@example.nl", message);
                Assert.Contains("text/html", message);
                Assert.Contains("factuur.pdf", message);
            }
        }

        [Fact]
        public void MailWithoutSettingsIsRefused()
        {
            Tuple<bool, string> result = MailTools.SendEmail(new MailAddressCollection { "klant@example.nl" }, null, null, "x", "y", null, new EmailSettingsLegalEntity(), 5);
            Assert.False(result.Item1);
            Assert.Contains("mailserver", result.Item2);
        }

        [Fact]
        public void InvoiceMailsWithTheSettingsOfItsLawyerWhileKeptPerLegalEntity()
        {
            var lawyer = Guid.NewGuid();
            UriosCommon.BusinessLayer.Configuration.Instance.SetOfficeSetting("OfficeStructure", UriosCommon.BusinessLayer.Configuration.CompanyStructure.OfficePerLawyer);
            UriosCommon.BusinessLayer.Configuration.Instance.SetOfficeSetting("EmailSettingsPerLegalEntity", true);
            try
            {
                new EmailSettingsLegalEntity { LegalEntityId = lawyer, SmtpServer = "smtp.advocaat.nl", SenderAddress = "a@advocaat.nl" }.Save();
                var settings = new EmailSettingsLegalEntity();
                settings.LoadEmailSettingsForInvoice(new UriosCommon.BusinessLayer.Entities.FinalInvoice { EmployeeId = lawyer });
                Assert.Equal("smtp.advocaat.nl", settings.SmtpServer);
                Assert.Equal(lawyer, settings.LegalEntityId);
            }
            finally
            {
                UriosCommon.BusinessLayer.Configuration.Instance.SetOfficeSetting("EmailSettingsPerLegalEntity", false);
                UriosCommon.BusinessLayer.Configuration.Instance.SetOfficeSetting("OfficeStructure", UriosCommon.BusinessLayer.Configuration.CompanyStructure.OneCompany);
            }
        }
    }
}
