/*
 * Builds the numbering page. Shared tuples pair each NumberMethod value with its caption, and each
 * Choice lists only the methods that apply to its kind of number, with its own default. Patterns
 * and archive rules are plain keyed fields.
 */
using ZenvaVex.Forms.SettingsGui.Shared;
using M = UriosCommon.BusinessLayer.Configuration.NumberMethod;

namespace ZenvaVex.Forms.SettingsGui.OfficeSettings
{
	/// <summary>How case, archive, invoice and debtor numbers are given, and their patterns.</summary>
	internal class NumberSettings : KeySettingsPanel
	{
		/// <summary>
		/// One tuple per method, reused across the choices. Which ones a Choice passes decides what
		/// the user can pick, so "Semiautomatic" appears only for cases and "Monthly" only for
		/// invoices and debtors.
		/// </summary>
		private static readonly (int, string) None = ((int)M.None, "geen nummering"), Manual = ((int)M.Manual, "handmatig"),
			Automatic = ((int)M.Automatic, "automatisch"), Semiautomatic = ((int)M.Semiautomatic, "halfautomatisch (voorstel, aan te passen)"),
			Monthly = ((int)M.MonthlyIncreaseNumbering, "automatisch, oplopend per maand");

		protected override void Build()
		{
			Group("Dossiers");
			// Case numbers cannot be switched off, since "None" is not offered; the default is
			// automatic.
			Choice("Dossiernummering", "CasesNumberMethod", (int)M.Automatic, Manual, Automatic, Semiautomatic);
			Choice("Archiefnummering", "CasesArchiveNumberMethod", (int)M.None, None, Manual, Automatic);
			// When nothing is stored, the default comes from NumberGenerator rather than from a
			// literal here.
			Text("Patroon archiefnummer", "CasesArchiveNumberPattern", _x200, defaultValue: UriosCommon.BusinessLayer.NumberGenerator.DefaultArchiveNumberPattern);
			Check("een archiefnummer mag vaker voorkomen", "ArchiveNumberAllowNonUnique");
			Check("vrijgekomen archiefnummers opnieuw uitgeven", "ArchiveNumberRenumber");
			// The info line explains the placeholders of both patterns above and below it.
			Info("In een patroon staat {YYYY} of {YY} voor het jaar, {MM} voor de maand, {EMPLOYEE} en {COMPANY} voor de afkorting van behandelaar en onderneming, {NNNN} voor het volgnummer.");

			Group("Declaraties");
			Choice("Declaratienummering", "InvoicesNumberMethod", (int)M.Automatic, Manual, Automatic, Monthly);
			Text("Patroon declaratienummer", "InvoicesNumberPattern", _x200);

			Group("Relaties");
			// Debtor numbering starts as "None", so relations get no number until a method is
			// chosen.
			Choice("Debiteurnummering", "ClientsNumberMethod", (int)M.None, None, Manual, Automatic, Monthly);
		}
	}
}
