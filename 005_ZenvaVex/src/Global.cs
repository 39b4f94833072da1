using System.Drawing;
using System.IO;
using System.Windows.Forms;
using EConnectApi;
using Norlania.GUI;
using UriosCommon.BusinessLayer;

namespace ZenvaVex
{
    /// <summary>
    /// Program-wide colours (a light one for a screen's background, a dark one for its caption and
    /// tab), template folders and shared helpers of the screens.
    /// </summary>
    internal static class Global
    {
        public static readonly Color NeutralColor = Color.FromArgb(224, 224, 224);
        public static readonly Color WarningColor = Color.FromArgb(255, 192, 192);

        public static readonly Color ClientColor = Color.FromArgb(232, 240, 255);
        public static readonly Color ClientDarkColor = Color.FromArgb(176, 200, 240);
        public static readonly Color CaseColor = Color.FromArgb(255, 250, 224);
        public static readonly Color CaseDarkColor = Color.FromArgb(255, 230, 150);
        public static readonly Color ActivityColor = Color.FromArgb(232, 248, 232);
        public static readonly Color ActivityDarkColor = Color.FromArgb(176, 224, 176);
        public static readonly Color DisbursementColor = Color.FromArgb(240, 232, 248);
        public static readonly Color DisbursementDarkColor = Color.FromArgb(208, 184, 232);
        public static readonly Color InvoiceColor = Color.FromArgb(255, 240, 228);
        public static readonly Color InvoiceDarkColor = Color.FromArgb(255, 200, 160);
        public static readonly Color ReminderColor = Color.FromArgb(255, 236, 236);
        public static readonly Color ReminderDarkColor = Color.FromArgb(240, 176, 176);
        public static readonly Color DeadlineColor = Color.FromArgb(228, 248, 248);
        public static readonly Color DeadlineDarkColor = Color.FromArgb(160, 216, 216);
        public static readonly Color WeekAgendaColor = Color.FromArgb(232, 244, 252);
        public static readonly Color WeekAgendaDarkColor = Color.FromArgb(168, 208, 236);
        public static readonly Color ThirdPartyPaymentColor = Color.FromArgb(244, 244, 228);
        public static readonly Color ThirdPartyPaymentDarkColor = Color.FromArgb(216, 216, 160);

        /// <summary>Separates the items of a list kept in one setting string.</summary>
        public const string StringSeparator = ";";

        private static string AppPath => Path.GetDirectoryName(typeof(Global).Assembly.Location);

        /// <summary>Folder of the Word letter templates, beside the program.</summary>
        public static string LetterTemplatePath => Path.Combine(AppPath, "Templates", "Letters");

        /// <summary>Folder of the insolvency (Recofa) report templates, beside the program.</summary>
        public static string InsolvencyTemplatePath => Path.Combine(AppPath, "Templates", "Insolvency");

        /// <summary>A client of the eConnect e-invoicing service with the office's login settings.</summary>
        public static EConnectClient EConnectClient => new EConnectClient(new EConnectClientConfigBase
        {
            ConsumerKey = Configuration.Instance.GetSettingAsString("EConnectConsumerKey"),
            ConsumerSecret = Configuration.Instance.GetSettingAsString("EConnectConsumerSecret"),
            RequesterId = Configuration.Instance.GetSettingAsString("EConnectLoginEmail")
        });

        /// <summary>Fills an employee box with the logged-in employee (name shown, id in Tag).</summary>
        public static void SetDefaultUser(FlatTextBox textBox)
        {
            var employee = MainForm.Instance.Employee;
            if (employee == null || textBox == null) return;
            textBox.Text = employee.FullName;
            textBox.Tag = employee.Id;
        }

        /// <summary>Shown when Windows cannot open a document because no program (Word) is linked to it.</summary>
        public static void ShowWordErrorMessage()
        {
            MessageBox.Show("Het document kan niet worden geopend, omdat er geen programma aan dit bestandstype is gekoppeld. " +
                            "Controleer of Microsoft Word (of een ander programma voor Word-documenten) is geïnstalleerd.",
                            "Document openen", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>What is missing in the office's e-mail settings to send letters by e-mail; empty when they are complete.</summary>
        public static string CheckMailSettings()
        {
            var settings = new UriosCommon.Modules.EmailSettingsLegalEntity();
            settings.LoadEmailSettingsForLegalEntity(System.Guid.Empty);
            if (string.IsNullOrWhiteSpace(settings.SmtpServer))
                return "Er is geen mailserver (SMTP) ingesteld. Declaraties en herinneringen die per e-mail gaan, worden dan niet verzonden. Toch doorgaan?";
            if (string.IsNullOrWhiteSpace(settings.SenderAddress))
                return "Er is geen afzenderadres voor e-mail ingesteld. Declaraties en herinneringen die per e-mail gaan, worden dan niet verzonden. Toch doorgaan?";
            return string.Empty;
        }
    }
}
