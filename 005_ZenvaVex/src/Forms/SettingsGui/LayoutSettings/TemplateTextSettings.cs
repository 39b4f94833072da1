/*
 * Settings tab that lists the header texts for invoices and reminders. It fills the
 * _configurationItems array of the MultiLanguageTab base with a caption and a settings key per
 * entry. Invoices use slots 0 and 1, and reminders use slots 100 to 102.
 */
using ZenvaVex.Forms.SettingsGui.Shared;

namespace ZenvaVex.Forms.SettingsGui.LayoutSettings
{
	class TemplateTextSettings : MultiLanguageTab, ISettingPanel
	{
		public TemplateTextSettings() : base()
		{
			// Fields are set on elements without creating them first, which works only because
			// ConfigurationItem is a value type; the unused slots keep their default values.
			_configurationItems = new ConfigurationItem[1000];
            _configurationItems[0].Caption = "Koptekst debet declaratie";
			_configurationItems[0].Key = "InvoiceHeadDebet";
            _configurationItems[1].Caption = "Koptekst credit declaratie";
			_configurationItems[1].Key = "InvoiceHeadCredit";
            _configurationItems[100].Caption = "Koptekst eerste herinnering";
            _configurationItems[100].Key = "ReminderHeadFirst";
            _configurationItems[101].Caption = "Koptekst tweede herinnering";
            _configurationItems[101].Key = "ReminderHeadSecond";
            _configurationItems[102].Caption = "Koptekst laatste herinnering";
            _configurationItems[102].Key = "ReminderHeadLast";
		}
	}
}
