/*
 * Defines four reminder settings pages, each filled through its base class. The heading and text
 * pages only list configuration items, from which MultiLanguageTab builds an editor per item and
 * language. The costs page lays out keyed fields in Build with the KeySettingsPanel helpers. The
 * e-mail page passes its subject and body keys and two pay-online values to EmailMessageSettings.
 */
using Norlania.DataAccess.Database;
using UriosCommon.DatabaseLayer.ValueTypes;
using ZenvaVex.Forms.SettingsGui.Invoices;
using ZenvaVex.Forms.SettingsGui.Shared;
using static ZenvaVex.Forms.SettingsGui.Shared.MultiLanguageTab;

namespace ZenvaVex.Forms.SettingsGui.Reminders
{
	/// <summary>The heading of each level of reminder, per language.</summary>
	internal class ReminderHeaderSettings : MultiLanguageTab
	{
		/// <summary>
		/// MultiLanguageTab reads _configurationItems to build its language pages, skipping any
		/// item without a key, so each item here gets one editor per language.
		/// </summary>
		public ReminderHeaderSettings()
		{
			_configurationItems = new[]
			{
				new ConfigurationItem("ReminderHeadFirst", "Koptekst eerste herinnering"),
				new ConfigurationItem("ReminderHeadSecond", "Koptekst tweede herinnering"),
				new ConfigurationItem("ReminderHeadLast", "Koptekst aanmaning"),
			};
		}
	}

	/// <summary>The standard introducing and closing sentences of each level of reminder, per language.</summary>
	internal class ReminderTextSettings : MultiLanguageTab
	{
		public ReminderTextSettings()
		{
			// With the introduction and closing tabs on, each language page shows only the items
			// whose sentence type matches the tab, so the EnumSentenceType given to each Sentence
			// decides its tab.
			_useIntroductionAndClosingTab = true;
			_configurationItems = new[]
			{
				InvoiceTextSettings.Sentence("ReminderIntroductionFirst", "Eerste herinnering", EnumSentenceType.Introduction),
				InvoiceTextSettings.Sentence("ReminderIntroductionSecond", "Tweede herinnering", EnumSentenceType.Introduction),
				InvoiceTextSettings.Sentence("ReminderIntroductionLast", "Aanmaning", EnumSentenceType.Introduction),
				InvoiceTextSettings.Sentence("ReminderClosingFirst", "Eerste herinnering", EnumSentenceType.Closing),
				InvoiceTextSettings.Sentence("ReminderClosingSecond", "Tweede herinnering", EnumSentenceType.Closing),
				InvoiceTextSettings.Sentence("ReminderClosingLast", "Aanmaning", EnumSentenceType.Closing),
			};
		}
	}

	/// <summary>When each reminder is due and what it adds: administrative costs, collection costs and statutory interest.</summary>
	internal class ReminderCostsSettings : KeySettingsPanel
	{
		protected override void Build()
		{
			Group("Termijnen");
			// An empty stored value or an empty box counts as the default, so a new office starts
			// at 14 days.
			Number("Eerste herinnering na (dagen)", "ReminderDaysAfterInvoice", 14);
			// The default true means an empty stored value shows the box checked.
			Check("te rekenen vanaf de vervaldatum van de declaratie (anders vanaf de declaratiedatum)", "ReminderFirstAfterInvoiceDue", true);
			Number("Tweede herinnering na (dagen)", "ReminderDaysAfterFirstReminder", 14);
			Number("Aanmaning na (dagen)", "ReminderDaysAfterSecondReminder", 14);
			// Each call ends the open group and starts a new one; the suffix builds keys such as
			// "ReminderAdministrativeCostsFirst".
			Levels("Eerste herinnering", "First");
			Levels("Tweede herinnering", "Second");
			Levels("Aanmaning", "Last");
			Group("Wettelijke rente");
			Number("Rente vanaf (dagen na declaratiedatum)", Constants.ReminderLegalInterestDays, 30);
			// The stored value is the enum's integer. A value that does not parse falls back to
			// ActualDays, but a number matching no option leaves the list unselected, which then
			// reads back as an empty string.
			Choice("Berekening", Constants.ReminderLegalInterestMethod, (int)InterestMethod.ActualDays,
				((int)InterestMethod.ActualDays, "enkelvoudig, werkelijke dagen"), ((int)InterestMethod.YearlyCompound, "jaarlijks samengesteld"));
		}

		/// <summary>
		/// For "Tweede herinnering" and "Second" this gives the group "Kosten tweede herinnering"
		/// and keys ending in "Second"; the amount defaults to 0.
		/// </summary>
		private void Levels(string caption, string suffix)
		{
			Group("Kosten " + caption.ToLowerInvariant());
			Amount("Administratiekosten", "ReminderAdministrativeCosts" + suffix);
			Check("buitengerechtelijke incassokosten berekenen", "ReminderLegalCollectionCost" + suffix);
			Check("wettelijke rente berekenen", "ReminderLegalInterest" + suffix);
		}
	}

	/// <summary>The e-mail a reminder is sent with.</summary>
	internal class ElectronicReminderSettings : EmailMessageSettings
	{
		/// <summary>
		/// The last two arguments come from EmailHTMLSettings and set up the pay-online part of the
		/// HTML editor.
		/// </summary>
		public ElectronicReminderSettings()
			: base("EmailReminderSubject", "EmailReminderHTMLBody", EmailHTMLSettings.ReminderPayOnlineUrl, EmailHTMLSettings.ReminderPayableAmountCode) { }
	}
}
