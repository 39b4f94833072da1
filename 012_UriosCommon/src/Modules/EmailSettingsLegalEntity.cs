using System;
using System.Linq;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;

namespace UriosCommon.Modules
{
    /// <summary>
    /// The SMTP server and sender the office, or one lawyer or company, mails with. Kept as office
    /// settings ("EmailSmtpServer" ...); while the office keeps e-mail settings per legal entity
    /// (setting EmailSettingsPerLegalEntity) each entity has its own, under the key followed by its id.
    /// </summary>
    public class EmailSettingsLegalEntity
    {
        public Guid LegalEntityId { get; set; }
        public string SmtpServer { get; set; } = string.Empty;
        public int SmtpPort { get; set; } = 587;
        public bool UseSsl { get; set; } = true;
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string SenderAddress { get; set; } = string.Empty;
        public string SenderName { get; set; } = string.Empty;

        /// <summary>True while there is no server or sender to mail with.</summary>
        public bool IsEmpty => string.IsNullOrWhiteSpace(SmtpServer) || string.IsNullOrWhiteSpace(SenderAddress);

        private static bool PerLegalEntity => Configuration.Instance.IsSettingPerLegalEntity("EmailSettings");

        private string Key(string name) => LegalEntityId == Guid.Empty ? name : name + LegalEntityId;

        /// <summary>Reads the settings of a lawyer or company (Guid.Empty: the office); the office's while they are not kept per entity.</summary>
        public void LoadEmailSettingsForLegalEntity(Guid legalEntityId)
        {
            LegalEntityId = PerLegalEntity ? legalEntityId : Guid.Empty;
            Configuration config = Configuration.Instance;
            SmtpServer = config.GetSettingAsString(Key("EmailSmtpServer"));
            SmtpPort = config.GetSettingAsInteger(Key("EmailSmtpPort"), 587);
            UseSsl = config.GetSettingAsBoolean(Key("EmailSmtpUseSsl"), true);
            UserName = config.GetSettingAsString(Key("EmailSmtpUserName"));
            Password = config.GetSettingAsString(Key("EmailSmtpPassword"));
            SenderAddress = config.GetSettingAsString(Key("EmailSenderAddress"));
            SenderName = config.GetSettingAsString(Key("EmailSenderName"));
        }

        /// <summary>The settings of the invoice's sender: its company or its lawyer, by the office structure.</summary>
        public void LoadEmailSettingsForInvoice(Invoice invoice)
        {
            switch (Configuration.Instance.GetCompanyStructure())
            {
                case Configuration.CompanyStructure.Companies:
                    LoadEmailSettingsForLegalEntity(invoice.CompanyId);
                    break;
                case Configuration.CompanyStructure.OfficePerLawyer:
                    LoadEmailSettingsForLegalEntity(invoice.EmployeeId);
                    break;
                default:
                    LoadEmailSettingsForLegalEntity(Guid.Empty);
                    break;
            }
        }

        /// <summary>The settings of the sender of the reminder's (first) invoice; the office's without invoices.</summary>
        public void LoadEmailSettingsForReminder(Reminder reminder)
        {
            FinalInvoice invoice = reminder.GetInvoices().FirstOrDefault();
            if (invoice == null)
                LoadEmailSettingsForLegalEntity(Guid.Empty);
            else
                LoadEmailSettingsForInvoice(invoice);
        }

        public void Save()
        {
            Configuration config = Configuration.Instance;
            config.SetOfficeSetting(Key("EmailSmtpServer"), SmtpServer.Trim());
            config.SetOfficeSetting(Key("EmailSmtpPort"), SmtpPort);
            config.SetOfficeSetting(Key("EmailSmtpUseSsl"), UseSsl);
            config.SetOfficeSetting(Key("EmailSmtpUserName"), UserName.Trim());
            config.SetOfficeSetting(Key("EmailSmtpPassword"), Password);
            config.SetOfficeSetting(Key("EmailSenderAddress"), SenderAddress.Trim());
            config.SetOfficeSetting(Key("EmailSenderName"), SenderName.Trim());
        }
    }
}
