/*
 * Settings panel for insolvency invoices where the user picks how unspecified disbursements are
 * compensated and to whom an invoice to the estate is addressed. Controls are built lazily on the
 * first paint and then filled from the office configuration. Save writes the chosen radio buttons
 * back as office settings under two keys. Because Save does nothing until the controls exist, a
 * panel that was never shown leaves the stored settings untouched.
 */
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.DataAccess;
using Norlania.GUI;
using UriosCommon;

namespace ZenvaVex.Forms.SettingsGui.Invoices
{
	class InsolvencySettings : UriosControl, ISettingPanel
	{
		RadioButton _radioRequestedSalaryWithExperience;
		RadioButton _radioBasicSalaryWithoutExperience;
		RadioButton _radioAddressToCourt;
		RadioButton _radioAddressToCuratorQq;
		RadioButton _radioAddressToClient;


		int _groupHeightRecofa;
		int _groupHeightAddressee;

		public InsolvencySettings()
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// Painting triggers the building of the controls; InitializeControls checks
			// _initialized, so repeated paints build them only once.
			InitializeControls();
		}

		void InitializeControls()
		{
			if (_initialized) return;
			MainForm.Instance.SetHourglass();
			// The finally releases the hourglass even if building the boxes or reading the
			// configuration throws. In that case _initialized stays false, so the next paint tries
			// again.
			try
			{
				SuspendLayout();
				_groupHeightRecofa = DpiAwareY(65);
				_groupHeightAddressee = DpiAwareY(85);
				CreateRecofaBox();
				CreateAddresseeBox();
				// Must run after both boxes are created, because it sets Checked on their radio
				// buttons.
				ReadConfiguration();

				ResumeLayout();
				_initialized = true;
			}
			finally
			{
				MainForm.Instance.ReleaseHourglass();
			}
		}

		void CreateRecofaBox()
		{
			NorlaniaControlBox box = new NorlaniaControlBox();
			box.Caption = "Recofa: Niet gespecificeerde verschotten (richtlijn 27/6.8)";
			box.Top = 0;
			box.Left = _x5;
			box.Height = _groupHeightRecofa;
			box.Width = ClientSize.Width - _x10;
			box.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			_radioRequestedSalaryWithExperience = GuiMethods.CreateRadioButton("4% over het salarisverzoek met boedel - en ervaringsfactor", _x5, _y20, box.Width - _x50);
			box.Controls.Add(_radioRequestedSalaryWithExperience);
			_radioBasicSalaryWithoutExperience = GuiMethods.CreateRadioButton("4% over het basissalaris zonder boedel - en ervaringsfactor", _x5, 2 * _y20, box.Width - _x50);
			box.Controls.Add(_radioBasicSalaryWithoutExperience);
			Controls.Add(box);
		}

		void CreateAddresseeBox()
		{
			NorlaniaGroupBox box = new NorlaniaGroupBox();
			box.Caption = "Nota aan boedel adresseren aan ...";
			// Places the addressee box below the Recofa box, with a gap of _y5.
			box.Top = _groupHeightRecofa + _y5;
			box.Left = _x5;
			box.Height = _groupHeightAddressee;
			box.Width = ClientSize.Width - _x10;
			box.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			_radioAddressToCourt = GuiMethods.CreateRadioButton("... de rechtbank", _x5, _y20, box.Width - _x50);
			box.Controls.Add(_radioAddressToCourt);
			_radioAddressToCuratorQq = GuiMethods.CreateRadioButton("... de curator q.q.", _x5, 2 * _y20, box.Width - _x50);
			box.Controls.Add(_radioAddressToCuratorQq);
			_radioAddressToClient = GuiMethods.CreateRadioButton("... de curandus/failliete relatie", _x5, 3 * _y20, box.Width - _x50);
			box.Controls.Add(_radioAddressToClient);
			Controls.Add(box);
		}

		public void Save()
		{
			// Without this guard the radio button fields would still be null if the panel was
			// never painted.
			if (!_initialized) return;

			// If neither radio button in a group is checked, that setting is not written at all.
			// After ReadConfiguration one button in each group is checked.
			if (_radioBasicSalaryWithoutExperience.Checked) UriosCommon.BusinessLayer.Configuration.Instance.SetOfficeSetting("OfficeDisbursementsCompensationMethod", (int)UriosCommon.BusinessLayer.Configuration.DisbursementsCompensationMethod.BasicSalaryWithoutProductivityAndClientsCirculation);
			else if (_radioRequestedSalaryWithExperience.Checked) UriosCommon.BusinessLayer.Configuration.Instance.SetOfficeSetting("OfficeDisbursementsCompensationMethod", (int)UriosCommon.BusinessLayer.Configuration.DisbursementsCompensationMethod.RequestedSalaryWithProductivityAndClientsCirculation);

			if (_radioAddressToCourt.Checked) UriosCommon.BusinessLayer.Configuration.Instance.SetOfficeSetting("InsolvencyAssetsAddressee", (int)UriosCommon.BusinessLayer.Configuration.InsolvencyAssetsAddressee.Court);
			else if (_radioAddressToCuratorQq.Checked) UriosCommon.BusinessLayer.Configuration.Instance.SetOfficeSetting("InsolvencyAssetsAddressee", (int)UriosCommon.BusinessLayer.Configuration.InsolvencyAssetsAddressee.CuratorQq);
			else if (_radioAddressToClient.Checked) UriosCommon.BusinessLayer.Configuration.Instance.SetOfficeSetting("InsolvencyAssetsAddressee", (int)UriosCommon.BusinessLayer.Configuration.InsolvencyAssetsAddressee.Client);
		}

		/// <summary>
		/// Nothing is checked here, because both groups are single choices with one option
		/// preselected.
		/// </summary>
		public void Validate(DataValidation validation)
		{
		}

		public UriosControl Panel => this;

		void ReadConfiguration()
		{
			// Any stored method other than BasicSalaryWithoutProductivityAndClientsCirculation
			// selects the requested-salary option. Likewise, any addressee other than Court or
			// CuratorQq selects the client option, so every group starts with one button checked.
			if (UriosCommon.BusinessLayer.Configuration.Instance.GetDisbursementsCompensationMethod == UriosCommon.BusinessLayer.Configuration.DisbursementsCompensationMethod.BasicSalaryWithoutProductivityAndClientsCirculation) _radioBasicSalaryWithoutExperience.Checked = true;
			else _radioRequestedSalaryWithExperience.Checked = true;

			if (UriosCommon.BusinessLayer.Configuration.Instance.GetInsolvencyAssetsAddressee == UriosCommon.BusinessLayer.Configuration.InsolvencyAssetsAddressee.Court) _radioAddressToCourt.Checked = true;
			else if (UriosCommon.BusinessLayer.Configuration.Instance.GetInsolvencyAssetsAddressee == UriosCommon.BusinessLayer.Configuration.InsolvencyAssetsAddressee.CuratorQq) _radioAddressToCuratorQq.Checked = true;
			else _radioAddressToClient.Checked = true;
		}
	}
}
