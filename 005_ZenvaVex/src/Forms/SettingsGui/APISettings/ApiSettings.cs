/*
 * Four settings pages for links to outside services: the accounting export, VoIP and the phone
 * helper, Split-Online, and Yuki. Each page overrides Build to declare groups and keyed fields on
 * the KeySettingsPanel base. ViaVoipSettings also places a grid of lawyers and extends Save to
 * store the checked ones under its own key. YukiApiSettings extends Validate so that the daily
 * payment-reading time must be a valid time of day.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Norlania.BusinessLogic;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities.Lists;
using ZenvaVex.Forms.SettingsGui.Shared;
using ZenvaVex.GridControls;

namespace ZenvaVex.Forms.SettingsGui.APISettings
{
	/// <summary>Ledger accounts and journal of the exports to accounting packages.</summary>
	internal class AccountingSettings : KeySettingsPanel
	{
		protected override void Build()
		{
			Group("Export naar boekhouding");
			Text("Grootboekrekening omzet", "ExportLedgerRevenue", _x100, defaultValue: "8000");
			Text("Grootboekrekening debiteuren", "ExportLedgerDebtors", _x100, defaultValue: "1300");
			Text("Verkoopdagboek", "ExportJournalSales", _x100, defaultValue: "VRK");
		}
	}

	/// <summary>The VoIP account of this user, and the phone helper shown on an incoming call (how long, for which lawyers).</summary>
	internal class ViaVoipSettings : KeySettingsPanel
	{
		private const string ShowForLawyersKey = "IxmemexPhoneHelperShowForLawyers";
		private CheckLawyersGrid _gridLawyers;

		protected override void Build()
		{
			Group("VoIP-account (per gebruiker)");
			Text("Gebruikersnaam", "ViaVoipUserName", _x200, local: true);
			// The password field is masked on screen. The value itself is still read and stored
			// through the same key as any other text field.
			Text("Wachtwoord", "ViaVoipPassword", _x200, local: true).UseSystemPasswordChar = true;
			Group("Telefoonhulp");
			Number("Sluiten na (seconden)", "IxmemexPhoneHelperCloseAfterXSeconds", 120, local: true);
			Info("Telefoonhulp tonen bij oproepen voor:");
			// "ALL" is the stored value meaning every lawyer, so it is never handed to the grid as
			// a list of ids.
			string lawyerIds = Configuration.Instance.GetSettingAsString(ShowForLawyersKey, "ALL");
			_gridLawyers = new CheckLawyersGrid(lawyerIds == "ALL" ? string.Empty : lawyerIds) { Width = _x400, Height = _y100 * 2 };
			if (lawyerIds == "ALL")
				_gridLawyers.Requery(string.Join(Global.StringSeparator, ActiveEmployeeIds()));
			AddControl(_gridLawyers);
		}

		public override void Save()
		{
			base.Save();
			// Save can run when Build did not, and then there is no grid to read.
			if (_gridLawyers == null) return;
			string selection = _gridLawyers.GetSelectionLawyers();
			// RemoveEmptyEntries makes an empty selection count as 0 rather than 1. For example,
			// with 5 active employees, 5 checked stores "ALL" and 2 checked stores the joined ids.
			int checkedCount = selection.Split(new[] { Global.StringSeparator }, StringSplitOptions.RemoveEmptyEntries).Length;
			// None or all checked: the helper shows for every lawyer, also ones entered later.
			Configuration.Instance.SetLocalSetting(ShowForLawyersKey, checkedCount == 0 || checkedCount == ActiveEmployeeIds().Count ? "ALL" : selection);
		}

		/// <summary>
		/// Reads the active employees anew on each call, so Save compares against the list as it is
		/// at save time.
		/// </summary>
		private static List<Guid> ActiveEmployeeIds()
		{
			var employees = new EmployeeList();
			employees.ReadActiveEmployees();
			return employees.ConvertAll(e => e.Id);
		}
	}

	/// <summary>The account of the Split-Online alimony calculations.</summary>
	internal class SplitOnlineSettings : KeySettingsPanel
	{
		protected override void Build()
		{
			Group("Split-Online Alimentatie");
			Text("Gebruikersnaam", "SplitOnlineUserName", _x200);
			Text("Wachtwoord", "SplitOnlinePassword", _x200).UseSystemPasswordChar = true;
		}
	}

	/// <summary>The Yuki administration invoices go to, and when the payments are read from it.</summary>
	internal class YukiApiSettings : KeySettingsPanel
	{
		protected override void Build()
		{
			Group("Yuki");
			Text("API-sleutel", "YukiApiKey");
			Text("Administratie-ID", "YukiAdministrationId");
			Text("Betalingen dagelijks inlezen om (uu:mm)", "YukiReadingPaymentsTime", _x75, defaultValue: "11:00");
		}

		public override void Validate(DataValidation validation)
		{
			// Base checks run first; this page only adds its own message to the same validation.
			base.Validate(validation);
			string time = ReadText("YukiReadingPaymentsTime");
			// A null value skips the check. Any other text, including an empty one, must parse as
			// a time.
			if (time != null && !IsTimeOfDay(time))
				validation.AddMessage("Vul het tijdstip voor het inlezen van betalingen in als uu:mm, bijvoorbeeld 11:00.", DataValidationEnumeration.Error);
		}

		internal static bool IsTimeOfDay(string text)
		{
			// Trims the text and accepts hours without a leading zero: "9:05" and "11:00" pass,
			// "11" and "11.00" fail. A null text becomes empty and fails. The parsed time must
			// also lie under 24 hours.
			return TimeSpan.TryParseExact(text?.Trim() ?? string.Empty, @"h\:mm", CultureInfo.InvariantCulture, out TimeSpan time) && time < TimeSpan.FromDays(1);
		}
	}
}
