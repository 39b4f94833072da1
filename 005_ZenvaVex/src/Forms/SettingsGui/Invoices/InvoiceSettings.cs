/*
 * Three invoice settings pages. VatSettings stores enum values as ints through Choice, each with
 * its default. InvoiceTextSettings fills a MultiLanguageTab with one multi-line sentence item for
 * each kind of invoice, split into introductions and closings. ElectronicBillingSettings passes
 * its subject and body keys and two placeholder codes to the shared e-mail message page.
 */
using UriosCommon.DatabaseLayer.Enumerations;
using ZenvaVex.Forms.SettingsGui.Shared;
using static ZenvaVex.Forms.SettingsGui.Shared.MultiLanguageTab;

namespace ZenvaVex.Forms.SettingsGui.Invoices
{
	/// <summary>VAT: whether the office charges Dutch VAT, and how retainers and legal aid are charged.</summary>
	internal class VatSettings : KeySettingsPanel
	{
		protected override void Build()
		{
			Group("Btw");
			Check("het kantoor berekent Nederlandse btw", "VatNetherlands", true);
			// Each option pairs the int of an enum value with its caption. The third argument is
			// the value used when nothing is stored yet, here "met btw".
			Choice("Voorschotdeclaraties", "InvoiceRetainerCharge", (int)InvoiceRetainerVat.OwnVatBtw,
				((int)InvoiceRetainerVat.WithoutVat, "zonder btw"), ((int)InvoiceRetainerVat.OwnVatBtw, "met btw"));
			// Legal aid uses its own enum, InvoiceProDeoVat, with "met btw" as its default.
			Choice("Toevoegingen (pro deo)", "InvoiceProDeoCharge", (int)InvoiceProDeoVat.WithVat,
				((int)InvoiceProDeoVat.WithoutVat, "zonder btw"), ((int)InvoiceProDeoVat.WithVat, "met btw"));
		}
	}

	/// <summary>The standard introducing and closing sentences of each kind of invoice, per language.</summary>
	internal class InvoiceTextSettings : MultiLanguageTab
	{
		public InvoiceTextSettings()
		{
			// Turns on the separate introduction and closing handling of the base tab, which
			// matches the EnumSentenceType of each item below.
			_useIntroductionAndClosingTab = true;
			// Each key is the configuration key of one sentence. Introductions and closings can
			// share a caption, such as "Creditdeclaratie", because their keys and types differ.
			_configurationItems = new[]
			{
				Sentence("IntroductionHourBasedFee", "Declaratie op uurbasis", EnumSentenceType.Introduction),
				Sentence("IntroductionFixedFee", "Vaste prijs", EnumSentenceType.Introduction),
				Sentence("IntroductionSubscription", "Abonnement", EnumSentenceType.Introduction),
				Sentence("IntroductionDisbursementsOnly", "Alleen verschotten", EnumSentenceType.Introduction),
				Sentence("IntroductionRetainer", "Voorschot", EnumSentenceType.Introduction),
				Sentence("IntroductionCredit", "Creditdeclaratie", EnumSentenceType.Introduction),
				Sentence("IntroductionInsolvency", "Insolventie", EnumSentenceType.Introduction),
				Sentence("IntroductionProcureursnota", "Procureursnota", EnumSentenceType.Introduction),
				Sentence("IntroductionRaadVoorRechtsbijstand", "Raad voor Rechtsbijstand", EnumSentenceType.Introduction),
				Sentence("IntroductionEigenBijdrage", "Eigen bijdrage", EnumSentenceType.Introduction),
				Sentence("ClosingDefaultInvoice", "Declaratie", EnumSentenceType.Closing),
				Sentence("ClosingRetainerInvoice", "Voorschotdeclaratie", EnumSentenceType.Closing),
				Sentence("ClosingCreditInvoice", "Creditdeclaratie", EnumSentenceType.Closing),
				Sentence("ClosingInsolvency", "Insolventie", EnumSentenceType.Closing),
			};
		}

		internal static ConfigurationItem Sentence(string key, string caption, EnumSentenceType type)
		{
			// Every sentence is a plain multi-line text. Only the key, caption and sentence type
			// vary; the other arguments are the same for all items.
			return new ConfigurationItem(key, caption, EnumControlType.PlainMultiLine, false, type, string.Empty, string.Empty);
		}
	}

	/// <summary>The e-mail an invoice is sent with.</summary>
	internal class ElectronicBillingSettings : EmailMessageSettings
	{
		/// <summary>
		/// Subject and HTML body keys of the invoice e-mail, plus the pay-online URL and payable
		/// amount codes offered in it.
		/// </summary>
		public ElectronicBillingSettings()
			: base("EmailSubject", "EmailHTMLBody", EmailHTMLSettings.InvoicePayOnlineUrl, EmailHTMLSettings.InvoicePayableAmountCode) { }
	}
}
