/*
 * Lets the user choose whether user settings are stored per computer-user combination or per user,
 * kept in the office setting OfficeSettingsType, where true means per computer-user. The radio
 * group is built lazily on the first paint and then loaded from configuration. Each radio change
 * writes the setting at once, and Save writes it again.
 */
using System;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;

namespace ZenvaVex.Forms.SettingsGui.Advanced
{
	internal class OtherSettings : NorlaniaScrollablePanel, ISettingPanel
	{
		#region FIELDS

		private          RadioButton _radioSettingsPerMachineUser;
		private          RadioButton _radioSettingsPerUser;
		/// <summary>
		/// Unscaled line height; the constructor replaces it with its DPI-scaled value.
		/// </summary>
		private readonly int         _lineHeight = 21;

		#endregion

		#region CONSTRUCTORS

		public OtherSettings()
		{
			_lineHeight = DpiAwareY(_lineHeight);
		}

		#endregion

		#region PUBLIC METHODS

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// The controls are built on paint, so Validate and Save do nothing until the panel has
			// been shown.
			InitializeControls();
		}

		protected void InitializeControls()
		{
			if (_initialized) return;

			int y = 0;
			y = CreateSettingsGroup(y);
			ReadConfiguration();

			_initialized = true;
		}

		#endregion

		#region PRIVATE METHODS

		private int CreateSettingsGroup(int tabY)
		{
			Control group = GuiMethods.CreateGroup("Opslaan gebruikersinstellingen", tabY, this);
			int     y     = _lineHeight;
			_radioSettingsPerMachineUser =
				GuiMethods.CreateRadioButton("opslaan per computer-gebruiker combinatie", _x10, y, _x600);
			_radioSettingsPerMachineUser.CheckedChanged += OnRadioSettingsCheckedChanged;
			group.Controls.Add(_radioSettingsPerMachineUser);
			y += _lineHeight;
			_radioSettingsPerUser = GuiMethods.CreateRadioButton("opslaan per gebruiker", _x10, y, _x600);
			_radioSettingsPerUser.CheckedChanged += OnRadioSettingsCheckedChanged;
			group.Controls.Add(_radioSettingsPerUser);
			group.Height = _radioSettingsPerUser.Bottom + _y5;

			return group.Bottom;
		}

		/// <summary>
		/// The handlers are already attached, so checking a radio button here fires CheckedChanged
		/// and writes the loaded value straight back. A missing setting defaults to per
		/// computer-user.
		/// </summary>
		private void ReadConfiguration()
		{
			// Algemeen
			if (Configuration.Instance.GetSettingAsBoolean("OfficeSettingsType", true))
				_radioSettingsPerMachineUser.Checked = true;
			else
				_radioSettingsPerUser.Checked = true;
		}

		#endregion

		#region PUBLIC METHODS

		public void Validate(DataValidation validation)
		{
			if (!_initialized) return;
		}

		public void Save()
		{
			if (!_initialized) return;
			Configuration.Instance.SetOfficeSetting("OfficeSettingsType", _radioSettingsPerMachineUser.Checked);
		}

		private void OnRadioSettingsCheckedChanged(object sender, EventArgs e)
		{
			Configuration.Instance.SetOfficeSetting("OfficeSettingsType", _radioSettingsPerMachineUser.Checked);
		}

		public UriosControl Panel => this;

		#endregion

	}
}
