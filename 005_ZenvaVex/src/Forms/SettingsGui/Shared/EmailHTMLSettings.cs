/*
 * Settings tab with a single field: one HTML message per language under the given configuration
 * key, with an optional pay-online button in the editor.
 */
namespace ZenvaVex.Forms.SettingsGui.Shared
{
	internal class EmailHTMLSettings : MultiLanguageTab
	{
		public const string InvoicePayOnlineUrl = "invoice.pay-online-url";
		public const string ReminderPayOnlineUrl = "reminder.pay-online-url";

		public const string InvoicePayableAmountCode = "declaratie.tebetalen";
		public const string ReminderPayableAmountCode = "herinnering.bedrag";

		private EmailHTMLSettings()
		{
		}
		public EmailHTMLSettings(string configurationKey, bool showPayOnlineButton, string payOnlineUrl, string codeButtonIDeal)
		{
			// ConfigurationItem is a struct, so indexing the array writes into the element itself.
			// Its unset fields keep their defaults, leaving DefaultValue null and SentenceType
			// Unknown.
			_configurationItems = new ConfigurationItem[1];

			_configurationItems[0].Caption = "Bericht";
			_configurationItems[0].Key = configurationKey;
			_configurationItems[0].ControlType = EnumControlType.HtmlMultiLine;
			_configurationItems[0].ShowPayOnlineButton = showPayOnlineButton;
			_configurationItems[0].PayOnlineUrl = payOnlineUrl;
			_configurationItems[0].PayableAmountCode = codeButtonIDeal;
		}
	}
}
