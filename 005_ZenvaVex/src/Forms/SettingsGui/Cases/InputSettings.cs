/*
 * Shows and stores the case input preferences: how users collaborate in cases, whether cases are
 * billed together or separately, the default legal-aid state, which extra case fields appear, and
 * how legal-aid reimbursement is shown on invoices. Controls are built lazily on the first paint,
 * stacked group by group, and then filled from Configuration. Save writes the radio and checkbox
 * states back, using local settings for collaboration and legal aid and office settings for
 * everything else. Save does nothing until the controls exist.
 */
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using Norlania.Library.DataTypes;

using ZenvaVex.Controls;

using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;

using Configuration = UriosCommon.BusinessLayer.Configuration;

namespace ZenvaVex.Forms.SettingsGui.Cases
{
	internal class InputSettings : NorlaniaScrollablePanel, ISettingPanel
	{
		/// <summary>
		/// Vertical step between rows inside each group, taken from the base panel's _y25 spacing.
		/// </summary>
		private readonly int _lineHeight;

		#region Collaboration
		private RadioButton _radioCollaborationNotWorkingTogether;
		private RadioButton _radioCollaborationWarnIfWorkingTogether;
		private RadioButton _radioCollaborationNoWarning;
		#endregion

		#region Bill Cases
		private RadioButton _radioBillDifferentCasesOfClientOnOneInvoice;
		private RadioButton _radioBillCasesByDefaultOnDedicatedInvoice;
		#endregion

		#region LegalAid
		private RadioButton _radioProDeoRequested;
		private RadioButton _radioPayingClient;
		private RadioButton _radioProDeoGranted;
		private CheckBox _checkProsecutionNumber;
		private CheckBox _checkProcedureNumber;
		private CheckBox _checkYourReference;
		private CheckBox _checkAlienNumber;
		#endregion

		#region LegalAidSpecification
		private RadioButton _radioTotalReimbursement;
		private RadioButton _radioSpecifyReimbursement;
		#endregion

		public InputSettings()
		{
			_lineHeight = _y25;
		}

		/// <summary>
		/// Building the controls here defers the work until the panel is first drawn. The
		/// _initialized guard keeps later repaints from rebuilding them.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			InitializeControls();
		}

		protected void InitializeControls()
		{
			// _initialized is also read by Save, so it stays false until every control has been
			// created and filled.
			if (_initialized)
			{
				return;
			}

			// Each Create method places its group at tabY and returns that group's Bottom, so the
			// groups stack without overlap. For example, if the first group ends at 100, the
			// billing group starts at Y 100.
			int tabY = 0;

			tabY = CreateCollaborationGroup(tabY);
			tabY = CreateBillCasesGroup(tabY);
			tabY = CreateCaseFieldsGroup(tabY);
			tabY = CreateLegalAidGroup(tabY);
			tabY = CreateLegalAidSpecificationGroup(tabY);

			// This must run after all groups exist, because it sets Checked on radio and checkbox
			// fields that are null until the Create methods assign them.
			ReadConfiguration();

			// The flag is set only after ReadConfiguration, so Save cannot overwrite stored
			// settings with default control states.
			_initialized = true;
		}
		
		/// <summary>
		/// The rows start one _lineHeight down, measured inside the group because the controls are
		/// added to the group. The group's height is then set to the last control's Bottom plus
		/// _y5, which is also the Bottom returned as the next group's Y.
		/// </summary>
		private int CreateCollaborationGroup(int tabY)
		{
			var collaborationGroup = GuiMethods.CreateGroup("Samenwerken in dossiers", tabY, this);

			int controlY = _lineHeight;

			_radioCollaborationNotWorkingTogether = GuiMethods.CreateRadioButton("wij werken niet samen, toon alleen de eigen dossiers", _x10, controlY, _x600);
			collaborationGroup.Controls.Add(_radioCollaborationNotWorkingTogether);

			controlY += _lineHeight;

			_radioCollaborationWarnIfWorkingTogether = GuiMethods.CreateRadioButton("wij werken af en toe samen, toon een waarschuwing als ik in andermans dossier werk", _x10, controlY, _x600);
			collaborationGroup.Controls.Add(_radioCollaborationWarnIfWorkingTogether);

			controlY += _lineHeight;

			_radioCollaborationNoWarning = GuiMethods.CreateRadioButton("wij werken regelmatig samen, toon geen waarschuwing", _x10, controlY, _x600);
			collaborationGroup.Controls.Add(_radioCollaborationNoWarning);

			collaborationGroup.Height = _radioCollaborationNoWarning.Bottom + _y5;

			return collaborationGroup.Bottom;
		}

		private int CreateBillCasesGroup(int tabY)
		{
			var casesGroup = GuiMethods.CreateGroup("Dossiers separaat declareren", tabY, this);

			int controlY = _lineHeight;

            _radioBillDifferentCasesOfClientOnOneInvoice = GuiMethods.CreateRadioButton("standaard meerdere dossiers van een relatie op één nota", _x10, controlY, _x600);
			casesGroup.Controls.Add(_radioBillDifferentCasesOfClientOnOneInvoice);

			controlY += _lineHeight;

            _radioBillCasesByDefaultOnDedicatedInvoice = GuiMethods.CreateRadioButton("standaard voor elk dossier een losse nota", _x10, controlY, _x600);
			casesGroup.Controls.Add(_radioBillCasesByDefaultOnDedicatedInvoice);

			casesGroup.Height = _radioBillCasesByDefaultOnDedicatedInvoice.Bottom + _y5;

			return casesGroup.Bottom;
		}

		/// <summary>
		/// These checkboxes map one-to-one to boolean office settings. Note that the fourth one is
		/// read and stored under the key ClientAlienNumber, not a Cases key.
		/// </summary>
		private int CreateCaseFieldsGroup(int tabY)
		{
			var caseFieldsGroup = GuiMethods.CreateGroup("Vaste extra velden", tabY, this);

			int controlY = _lineHeight;

			_checkProsecutionNumber = GuiMethods.CreateCheckBox("Parketnummer", _x10, controlY, -1, -1);
			caseFieldsGroup.Controls.Add(_checkProsecutionNumber);

			controlY += _lineHeight;

			_checkProcedureNumber = GuiMethods.CreateCheckBox("Rolnummer", _x10, controlY, -1, -1);
			caseFieldsGroup.Controls.Add(_checkProcedureNumber);

			controlY += _lineHeight;

			_checkYourReference = GuiMethods.CreateCheckBox("Kenmerk van cliënt", _x10, controlY, -1, -1);
			caseFieldsGroup.Controls.Add(_checkYourReference);

			controlY += _lineHeight;

			_checkAlienNumber = GuiMethods.CreateCheckBox("Vreemdelingennummer", _x10, controlY, -1, -1);
			caseFieldsGroup.Controls.Add(_checkAlienNumber);

			caseFieldsGroup.Height = _checkAlienNumber.Bottom + _y5;

			return caseFieldsGroup.Bottom;
		}

		private int CreateLegalAidGroup(int tabY)
		{
			var legalAidGroup = GuiMethods.CreateGroup("Toevoeging", tabY, this);

			int controlY = _lineHeight;

			_radioProDeoRequested = GuiMethods.CreateRadioButton("standaard op onbekend (toevoeging in aanvraag)", _x10, controlY, _x600);
			legalAidGroup.Controls.Add(_radioProDeoRequested);

			controlY += _lineHeight;

			_radioPayingClient = GuiMethods.CreateRadioButton("standaard op betalend", _x10, controlY, _x600);
			legalAidGroup.Controls.Add(_radioPayingClient);

			controlY += _lineHeight;

			_radioProDeoGranted = GuiMethods.CreateRadioButton("standaard op toevoeging", _x10, controlY, _x600);
			legalAidGroup.Controls.Add(_radioProDeoGranted);

			legalAidGroup.Height = _radioProDeoGranted.Bottom + _y5;

			return legalAidGroup.Bottom;
		}

		private int CreateLegalAidSpecificationGroup(int tabY)
		{
            var saveGroup = GuiMethods.CreateGroup("Toevoeging specificeren", tabY, this);

			int controlY = _lineHeight;

            _radioTotalReimbursement = GuiMethods.CreateRadioButton("totaalvergoeding als één regel op declaratie", _x10, controlY, _x600);
			saveGroup.Controls.Add(_radioTotalReimbursement);

			controlY += _lineHeight;

			_radioSpecifyReimbursement = GuiMethods.CreateRadioButton("vergoeding specificeren op declaratie", _x10, controlY, _x600);
			saveGroup.Controls.Add(_radioSpecifyReimbursement);

			saveGroup.Height = _radioSpecifyReimbursement.Bottom + _y5;

			return saveGroup.Bottom;
		}

		/// <summary>
		/// Missing settings fall back to the defaults passed to each getter, which are cast
		/// straight to the enums.
		/// </summary>
		private void ReadConfiguration()
		{
            var collaboration = (Configuration.Collaboration)Configuration.Instance.GetSettingAsInteger("Collaboration", 2);

			// Three cases map to the middle radio: Yes, YesWarnIfWorkingTogetherInEachOthersCases
			// and any unlisted value. Save writes YesWarnIfWorkingTogetherInEachOthersCases for
			// that radio, so a stored Yes becomes that value after the next save.
			switch (collaboration)
			{
				case Configuration.Collaboration.No:
					_radioCollaborationNotWorkingTogether.Checked = true;
					break;
				case Configuration.Collaboration.YesWarnIfWorkingTogetherInEachOthersCases:
					_radioCollaborationWarnIfWorkingTogether.Checked = true;
					break;
				case Configuration.Collaboration.Yes:
					_radioCollaborationWarnIfWorkingTogether.Checked = true;
					break;
				case Configuration.Collaboration.YesWorkingTogetherHappensOften:
					_radioCollaborationNoWarning.Checked = true;
					break;
				default:
					_radioCollaborationWarnIfWorkingTogether.Checked = true;
					break;
			}

            var casesBillMethod = (Configuration.CaseBillMethod)Configuration.Instance.GetSettingAsInteger("CasesBillMethod", 1);

			// There is no default branch. A stored value that matches neither member leaves both
			// radios unchecked, and Save then stores BillOnDedicatedInvoice.
			switch(casesBillMethod)
			{
				case Configuration.CaseBillMethod.BillDifferentCasesOfClientOnOneInvoice:
					_radioBillDifferentCasesOfClientOnOneInvoice.Checked = true;
					break;
				case Configuration.CaseBillMethod.BillOnDedicatedInvoice:
					_radioBillCasesByDefaultOnDedicatedInvoice.Checked = true;
					break;
			}

            // The integer is narrowed to byte before the cast to Trivalent. If the result matches
            // none of True, False or Unknown, all three radios stay unchecked, and Save later
            // writes Unknown.
            var legalAid = (Trivalent)(byte)Configuration.Instance.GetSettingAsInteger("CasesLegalAid", 0);

			_radioProDeoGranted.Checked = legalAid == Trivalent.True;
			_radioPayingClient.Checked = legalAid == Trivalent.False;
			_radioProDeoRequested.Checked = legalAid == Trivalent.Unknown;

			_checkProsecutionNumber.Checked = Configuration.Instance.GetSettingAsBoolean("CasesProsecutionNumber", false);
			_checkProcedureNumber.Checked = Configuration.Instance.GetSettingAsBoolean("CasesProcedureNumber", false);
			_checkYourReference.Checked = Configuration.Instance.GetSettingAsBoolean("CasesYourReference", false);
			_checkAlienNumber.Checked = Configuration.Instance.GetSettingAsBoolean("ClientAlienNumber", false);

			// The two reimbursement radios are set as complements, so exactly one of them is
			// always checked.
			var specifyReimbursement = Configuration.Instance.GetSettingAsBoolean("AccountingSpecifyLegalAidSalary", false);
			_radioSpecifyReimbursement.Checked = specifyReimbursement;
			_radioTotalReimbursement.Checked = !specifyReimbursement;
		}

		#region ISettingPanel Members

		/// <summary>
		/// Adds nothing to the validation, so every combination of choices is accepted.
		/// </summary>
		public void Validate(DataValidation validation)
		{
		}

		public void Save()
		{
			// Before the first paint, the controls are still null, and returning here leaves every
			// stored setting unchanged.
			if (!_initialized)
				return;

            // This starting value stands for the warn radio, and it also applies when none of the
            // collaboration radios is checked.
            var collaboration = Configuration.Collaboration.YesWarnIfWorkingTogetherInEachOthersCases;

			if (_radioCollaborationNotWorkingTogether.Checked)
			{
                collaboration = Configuration.Collaboration.No;
			}
			else if (_radioCollaborationNoWarning.Checked)
			{
                collaboration = Configuration.Collaboration.YesWorkingTogetherHappensOften;
			}

			Configuration.Instance.SetLocalSetting("Collaboration", (int)collaboration);

            // Unknown corresponds to the "requested" radio, and it also applies when no legal-aid
            // radio is checked.
            var legalAid = Trivalent.Unknown;

			if (_radioProDeoGranted.Checked)
			{
				legalAid = Trivalent.True;
			}
			else if (_radioPayingClient.Checked)
			{
				legalAid = Trivalent.False;
			}

			Configuration.Instance.SetLocalSetting("CasesLegalAid", (int)legalAid);

            // Dedicated invoices are chosen whenever the one-invoice radio is unchecked, including
            // when neither billing radio is checked.
            var billMethod = Configuration.CaseBillMethod.BillOnDedicatedInvoice;
			
			if (_radioBillDifferentCasesOfClientOnOneInvoice.Checked)
			{
                billMethod = Configuration.CaseBillMethod.BillDifferentCasesOfClientOnOneInvoice;
			}

			Configuration.Instance.SetOfficeSetting("CasesBillMethod", (int)billMethod);

			Configuration.Instance.SetOfficeSetting("CasesProsecutionNumber", _checkProsecutionNumber.Checked);
			Configuration.Instance.SetOfficeSetting("CasesProcedureNumber", _checkProcedureNumber.Checked);
			Configuration.Instance.SetOfficeSetting("CasesYourReference", _checkYourReference.Checked);
			Configuration.Instance.SetOfficeSetting("ClientAlienNumber", _checkAlienNumber.Checked);

			// Only the specify radio is stored; the total radio is its complement and is rebuilt
			// from this value on the next read.
			Configuration.Instance.SetOfficeSetting("AccountingSpecifyLegalAidSalary", _radioSpecifyReimbursement.Checked);
		}

		/// <summary>
		/// The panel exposes itself as the control that the settings host displays.
		/// </summary>
		public UriosControl Panel
		{
			get { return this; }
		}

		#endregion
	}
}
