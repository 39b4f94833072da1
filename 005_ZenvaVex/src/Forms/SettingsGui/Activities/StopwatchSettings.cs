/*
 * Settings panel for the stopwatch that builds two stacked groups of controls on first paint and
 * fills them from the stored configuration. Save writes them back, storing the rounding choices as
 * office settings and the autostart choices as local settings. The _initialized flag ties these
 * steps together, so controls are created and read once, and Save does nothing before the panel
 * has ever painted.
 */
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer;

namespace ZenvaVex.Forms.SettingsGui.Activities
{
	internal class StopwatchSettings : NorlaniaScrollablePanel, ISettingPanel
	{
		/// <summary>
		/// Vertical step between rows inside a group, set from _y25 in the constructor.
		/// </summary>
		private readonly int _lineHeight;

		private RadioButton _radioRoundToMinute;
		private RadioButton _radioRoundToThreeMinutes;
		private RadioButton _radioRoundToFiveMinutes;
		private RadioButton _radioRoundToSixMinutes;
		private CheckBox _checkBoxAlwaysRoundUp;

		private CheckBox _checkBoxAutostartForEmail;
		private CheckBox _checkBoxAutostartForLetter;
		private CheckBox _checkBoxAutostartForCall;

		public StopwatchSettings()
		{
			_lineHeight = _y25;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// Painting triggers the lazy build; later paints return at once because of
			// _initialized.
			InitializeControls();
		}

		protected void InitializeControls()
		{
			if (_initialized) return;

			int groupY = 0;
			// Each Create method returns its group's Bottom, so the next group starts right below
			// it.
			groupY = CreateRoundGroup(groupY);
			groupY = CreateAutostartGroup(groupY);

			// Reading the settings must follow creation, since it sets Checked on the controls
			// built above.
			ReadConfiguration();
			_initialized = true;
		}

		private int CreateRoundGroup(int tabY)
		{
			var group = GuiMethods.CreateGroup("Afronden", tabY, this);
			var y = group.InnerTop;
			var x = group.InnerLeft;

			_radioRoundToMinute = GuiMethods.CreateRadioButton("afronden op minuten", x, y, _x600);
			group.Controls.Add(_radioRoundToMinute);
			y += _lineHeight;

			_radioRoundToThreeMinutes = GuiMethods.CreateRadioButton("afronden op eenheden van 3 minuten", x, y, _x600);
			group.Controls.Add(_radioRoundToThreeMinutes);
			y += _lineHeight;

			_radioRoundToFiveMinutes = GuiMethods.CreateRadioButton("afronden op eenheden van 5 minuten", x, y, _x600);
			group.Controls.Add(_radioRoundToFiveMinutes);
			y += _lineHeight;

			_radioRoundToSixMinutes = GuiMethods.CreateRadioButton("afronden op eenheden van 6 minuten", x, y, _x600);
			group.Controls.Add(_radioRoundToSixMinutes);
			y += _lineHeight;

			_checkBoxAlwaysRoundUp = GuiMethods.CreateCheckBox("altijd omhoog afronden", x, y);
			group.Controls.Add(_checkBoxAlwaysRoundUp);

			// Height is fitted to the last control plus a _y5 margin, so group.Bottom gives the
			// next group's top.
			group.Height = _checkBoxAlwaysRoundUp.Bottom + _y5;
			return group.Bottom;
		}

		private int CreateAutostartGroup(int tabY)
		{
			var group = GuiMethods.CreateGroup("Automatisch starten", tabY, this);
			var y = group.InnerTop;
			var x = group.InnerLeft;

			_checkBoxAutostartForEmail = GuiMethods.CreateCheckBox("bij schrijven van e-mail", x, y);
			group.Controls.Add(_checkBoxAutostartForEmail);
			y += _lineHeight;

			_checkBoxAutostartForLetter = GuiMethods.CreateCheckBox("bij schrijven van brief / document", x, y);
			group.Controls.Add(_checkBoxAutostartForLetter);
			y += _lineHeight;

			_checkBoxAutostartForCall = GuiMethods.CreateCheckBox("bij bellen", x, y);
			group.Controls.Add(_checkBoxAutostartForCall);

			group.Height = _checkBoxAutostartForCall.Bottom + _y5;
			return group.Bottom;
		}

		private void ReadConfiguration()
		{
			// A missing setting falls back to Minute; a stored number matching none of the three
			// cases also lands in the default branch and checks the minute radio.
			var roundTo = (Configuration.StopwatchRoundTo)Configuration.Instance.GetSettingAsInteger("ActivityRoundTo", (int)Configuration.StopwatchRoundTo.Minute);
			switch (roundTo)
			{
				case Configuration.StopwatchRoundTo.ThreeMinutes:
					_radioRoundToThreeMinutes.Checked = true;
					break;
				case Configuration.StopwatchRoundTo.FiveMinutes:
					_radioRoundToFiveMinutes.Checked = true;
					break;
				case Configuration.StopwatchRoundTo.SixMinutes:
					_radioRoundToSixMinutes.Checked = true;
					break;
				default:
					_radioRoundToMinute.Checked = true;
					break;
			}
			var alwaysRoundUp = Configuration.Instance.GetSettingAsBoolean("ActivityAlwaysRoundUp", false);
			_checkBoxAlwaysRoundUp.Checked = alwaysRoundUp;

			var autostartEmail = Configuration.Instance.GetSettingAsBoolean("ActivityAutostartEmail", false);
			_checkBoxAutostartForEmail.Checked = autostartEmail;
			var autostartLetter = Configuration.Instance.GetSettingAsBoolean("ActivityAutostartLetter", false);
			_checkBoxAutostartForLetter.Checked = autostartLetter;
			var autostartCall = Configuration.Instance.GetSettingAsBoolean("ActivityAutostartCall", false);
			_checkBoxAutostartForCall.Checked = autostartCall;
		}

		public void Validate(DataValidation validation)
		{
		}

		public void Save()
		{
			// Before the first paint the controls are null, so this return keeps Save from
			// touching them or the stored settings.
			if (!_initialized) return;

			// Minute is kept unless another radio is checked; the tests run in order, so with the
			// six-minute radio checked, roundTo ends as SixMinutes.
			var roundTo = Configuration.StopwatchRoundTo.Minute;
			if (_radioRoundToThreeMinutes.Checked)
				roundTo = Configuration.StopwatchRoundTo.ThreeMinutes;
			else if (_radioRoundToFiveMinutes.Checked)
				roundTo = Configuration.StopwatchRoundTo.FiveMinutes;
			else if (_radioRoundToSixMinutes.Checked)
				roundTo = Configuration.StopwatchRoundTo.SixMinutes;
			// Rounding is stored with SetOfficeSetting, while the three autostart flags below use
			// SetLocalSetting, so the two groups are saved through different setters.
			Configuration.Instance.SetOfficeSetting("ActivityRoundTo", (int)roundTo);
			Configuration.Instance.SetOfficeSetting("ActivityAlwaysRoundUp", _checkBoxAlwaysRoundUp.Checked);

			Configuration.Instance.SetLocalSetting("ActivityAutostartEmail", _checkBoxAutostartForEmail.Checked);
			Configuration.Instance.SetLocalSetting("ActivityAutostartLetter", _checkBoxAutostartForLetter.Checked);
			Configuration.Instance.SetLocalSetting("ActivityAutostartCall", _checkBoxAutostartForCall.Checked);
		}

		public UriosControl Panel
		{
			get { return this; }
		}
	}
}
