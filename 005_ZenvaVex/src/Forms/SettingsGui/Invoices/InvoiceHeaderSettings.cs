/*
 * Supplies the multi-language tab base with the configuration items for the debit and credit
 * invoice header texts. Both items share the same pay-online URL and payable-amount codes.
 */
using ZenvaVex.Forms.SettingsGui.Shared;

namespace ZenvaVex.Forms.SettingsGui.Invoices
{
	class InvoiceHeaderSettings : MultiLanguageTab, ISettingPanel
	{
		public InvoiceHeaderSettings()
		{
			// Only the first two of the 50 entries are filled in; the rest are left unset.
			_configurationItems                  = new ConfigurationItem[50];
			_configurationItems[0].Caption       = "Koptekst debet declaratie";
			_configurationItems[0].Key           = "InvoiceHeadDebet";
			_configurationItems[0].PayOnlineUrl = "invoice.pay-online-url";
			_configurationItems[0].PayableAmountCode = "declaratie.tebetalen";
			_configurationItems[1].Caption       = "Koptekst credit declaratie";
			_configurationItems[1].Key           = "InvoiceHeadCredit";
			_configurationItems[1].PayOnlineUrl = "invoice.pay-online-url";
			_configurationItems[1].PayableAmountCode = "declaratie.tebetalen";
		}
	}
}
