/*
 * Settings panel for how activity time is entered, shown and billed. Three stacked groups of radio
 * buttons are built on first paint, filled from the stored configuration, and written back by Save
 * as office settings. The time-unit radios relabel the second billable option so its example value
 * matches the chosen unit. UserInputTimeUnit turns the checked time-unit radio into a
 * Configuration.TimeUnit, which both that label and Save use.
 */
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer;

namespace ZenvaVex.Forms.SettingsGui.Activities
{
	internal class TimeNotation : NorlaniaScrollablePanel, ISettingPanel
	{
		/// <summary>
		/// Vertical spacing between rows, and also the offset of each group's first row from the
		/// group's top.
		/// </summary>
		private readonly int _lineHeight;

		private RadioButton _radioTimeUnitPerMinute;
		private RadioButton _radioTimeUnitPerFiveMinutes;
		private RadioButton _radioTimeUnitPerSixMinutes;
		private RadioButton _radioTimeUnitPerOneDecimalHour;
		private RadioButton _radioTimeUnitPerTwoDecimalHour;
		private RadioButton _radioTimeNotationDigital;
		private RadioButton _radioTimeNotationOneDecimal;
		private RadioButton _radioTimeNotationTwoDecimals;
		private RadioButton _radioEnterFactorBillableUnits;
		private RadioButton _radioEnterTimeBillableUnits;

		public TimeNotation()
		{
			_lineHeight = _y25;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			InitializeControls();
		}

		protected void InitializeControls()
		{
			if (_initialized) return;

			int groupY = 0;
			// Groups stack in this order, each starting at the previous group's Bottom.
			groupY = CreateTimeUnitGroup(groupY);
			groupY = CreateTimeNotationGroup(groupY);
			groupY = CreateTimeBillableUnitGroup(groupY);

			// This must come after all three groups exist. Checking a time-unit radio fires the
			// handler that sets the text of _radioEnterTimeBillableUnits, which is created only in
			// CreateTimeBillableUnitGroup.
			ReadConfiguration();
			_initialized = true;
		}

		private int CreateTimeUnitGroup(int tabY)
		{
			var group = GuiMethods.CreateGroup("Invoeren en bewerken in tijdseenheden", tabY, this);
			var x = _x10;
			var y = _lineHeight;

			_radioTimeUnitPerMinute = GuiMethods.CreateRadioButton("per minuut", x, y, DpiAwareX(600));
			group.Controls.Add(_radioTimeUnitPerMinute);
			y += _lineHeight;

			_radioTimeUnitPerFiveMinutes = GuiMethods.CreateRadioButton("per tik van 5 minuten (12 tikken = 1 uur)", x, y, _x600);
			group.Controls.Add(_radioTimeUnitPerFiveMinutes);
			y += _lineHeight;

			_radioTimeUnitPerSixMinutes = GuiMethods.CreateRadioButton("per tik van 6 minuten (10 tikken = 1 uur)", x, y, _x600);
			group.Controls.Add(_radioTimeUnitPerSixMinutes);
			y += _lineHeight;

			_radioTimeUnitPerOneDecimalHour = GuiMethods.CreateRadioButton("per uur in 1 decimaal (0,1 uur = 6 minuten)", x, y, _x600);
			group.Controls.Add(_radioTimeUnitPerOneDecimalHour);
			y += _lineHeight;

			_radioTimeUnitPerTwoDecimalHour = GuiMethods.CreateRadioButton("per uur in 2 decimalen (afronding op veelvouden van 0,05 uur = 3 minuten)", x, y, _x600);
			group.Controls.Add(_radioTimeUnitPerTwoDecimalHour);
			group.Height = _radioTimeUnitPerTwoDecimalHour.Bottom + _y5;

			// Every radio in this group gets the handler, so any change of time unit refreshes the
			// example in the billable-time label. A switch fires it twice, once for the radio
			// being unchecked and once for the one being checked, and both calls give the same
			// text.
			foreach (Control ctrl in group.Controls)
			{
				var radio = ctrl as RadioButton;
				if (radio != null) radio.CheckedChanged += (s,e) => UpdateRadioEnterTimeBillableUnits();
			}

			return group.Bottom;
		}

		private int CreateTimeBillableUnitGroup(int tabY)
		{
			var group = GuiMethods.CreateGroup("Declarabel / niet-declarabel invoeren", tabY, this);
			var y = _lineHeight;
			var x = _x10;

			_radioEnterFactorBillableUnits = GuiMethods.CreateRadioButton("middels een factor (0,5 betekent dat de helft in rekening wordt gebracht)", x, y, DpiAwareX(600));
			group.Controls.Add(_radioEnterFactorBillableUnits);
			y += _lineHeight;

			// Placeholder text; UpdateRadioEnterTimeBillableUnits replaces it once a time-unit
			// radio becomes checked.
			_radioEnterTimeBillableUnits = GuiMethods.CreateRadioButton("--------------", x, y, _x600);
			group.Controls.Add(_radioEnterTimeBillableUnits);
			group.Height = _radioEnterTimeBillableUnits.Bottom + _y5;

			return group.Bottom;
		}

		private int CreateTimeNotationGroup(int tabY)
		{
			var group = GuiMethods.CreateGroup("Tijdnotatie", tabY, this);
			var y = _lineHeight;
			var x = _x10;

			_radioTimeNotationDigital = GuiMethods.CreateRadioButton("digitaal (6 minuten als 0:06)", x, y, _x600);
			group.Controls.Add(_radioTimeNotationDigital);
			y += _lineHeight;

			_radioTimeNotationOneDecimal = GuiMethods.CreateRadioButton("1 decimaal (6 minuten als 0,1)", x, y, _x600);
			group.Controls.Add(_radioTimeNotationOneDecimal);
			y += _lineHeight;

			_radioTimeNotationTwoDecimals = GuiMethods.CreateRadioButton("2 decimalen (6 minuten als 0,10)", x, y, _x600);
			group.Controls.Add(_radioTimeNotationTwoDecimals);
			group.Height = _radioTimeNotationTwoDecimals.Bottom + _y5;

			return group.Bottom;
		}

		private void UpdateRadioEnterTimeBillableUnits()
		{
			string notationExample;

			// Decimal-hour units express half an hour as 0,5; every other unit, including the 5-
			// and 6-minute ticks, uses 30. For example, choosing per uur in 1 decimaal gives the
			// label invoer van 0,5, and choosing per tik van 6 minuten gives invoer van 30.
			switch (this.UserInputTimeUnit)
			{
				case Configuration.TimeUnit.DecimalHours1:
				case Configuration.TimeUnit.DecimalHours2:
					notationExample = "0,5";
					break;

				default:
					notationExample = "30";
					break;
			}

			_radioEnterTimeBillableUnits.Text = "middels tijd (invoer van " + notationExample + " betekent dat een half uur in rekening wordt gebracht)";
		}

		private void ReadConfiguration()
		{
			// Defaults to Minute when no setting is stored; unlike the notation switch below, this
			// switch has no default branch.
			var timeUnit = (Configuration.TimeUnit)Configuration.Instance.GetSettingAsInteger("ActivityTimeUnit", (int)Configuration.TimeUnit.Minute);
			switch (timeUnit)
			{
				case Configuration.TimeUnit.Minute:
					_radioTimeUnitPerMinute.Checked = true;
					break;
				case Configuration.TimeUnit.Ticks5Min:
					_radioTimeUnitPerFiveMinutes.Checked = true;
					break;
				case Configuration.TimeUnit.Ticks6Min:
					_radioTimeUnitPerSixMinutes.Checked = true;
					break;
				case Configuration.TimeUnit.DecimalHours1:
					_radioTimeUnitPerOneDecimalHour.Checked = true;
					break;
				case Configuration.TimeUnit.DecimalHours2:
					_radioTimeUnitPerTwoDecimalHour.Checked = true;
					break;
			}

			// Missing and unrecognized values both end with the digital radio checked.
			var timeNotation = (Configuration.TimeNotation)Configuration.Instance.GetSettingAsInteger("ActivityTimeNotation", (int)Configuration.TimeNotation.Hours);
			switch (timeNotation)
			{
				case Configuration.TimeNotation.Hours:
					_radioTimeNotationDigital.Checked = true;
					break;
				case Configuration.TimeNotation.DecimalOne:
					_radioTimeNotationOneDecimal.Checked = true;
					break;
				case Configuration.TimeNotation.DecimalTwo:
					_radioTimeNotationTwoDecimals.Checked = true;
					break;
				default:
					_radioTimeNotationDigital.Checked = true;
					break;	
			}

			var timeBillableUnit = (Configuration.TimeBillableUnit)Configuration.Instance.GetSettingAsInteger(
				"ActivityBillableTimeUnit", (int)Configuration.TimeBillableUnit.Factor);

			// Only an exact Factor value checks the factor radio; any other stored value selects
			// the time radio, so exactly one of the two is checked.
			_radioEnterFactorBillableUnits.Checked = (timeBillableUnit == Configuration.TimeBillableUnit.Factor);
			_radioEnterTimeBillableUnits.Checked = !_radioEnterFactorBillableUnits.Checked;
		}

		public void Validate(DataValidation validation)
		{
		}

		public Configuration.TimeUnit UserInputTimeUnit
		{
			get
			{
				// Starts at Minute and is replaced by the first other radio found checked; with no
				// other radio checked, including none at all, the result is Minute.
				var timeUnit = Configuration.TimeUnit.Minute;
				if (_radioTimeUnitPerFiveMinutes.Checked)
					timeUnit = Configuration.TimeUnit.Ticks5Min;
				else if (_radioTimeUnitPerSixMinutes.Checked)
					timeUnit = Configuration.TimeUnit.Ticks6Min;
				else if (_radioTimeUnitPerOneDecimalHour.Checked)
					timeUnit = Configuration.TimeUnit.DecimalHours1;
				else if (_radioTimeUnitPerTwoDecimalHour.Checked)
					timeUnit = Configuration.TimeUnit.DecimalHours2;
				return timeUnit;
			}
		}

		public void Save()
		{
			// Before the first paint the controls are null, so this return keeps Save from reading
			// them or writing settings.
			if (!_initialized) return;

			// All three choices go to office settings, each enum stored as its int value.
			Configuration.Instance.SetOfficeSetting("ActivityTimeUnit", (int)this.UserInputTimeUnit);

			var timeNotation = Configuration.TimeNotation.Hours;
			if (_radioTimeNotationOneDecimal.Checked)
				timeNotation = Configuration.TimeNotation.DecimalOne;
			else if (_radioTimeNotationTwoDecimals.Checked)
				timeNotation = Configuration.TimeNotation.DecimalTwo;
			Configuration.Instance.SetOfficeSetting("ActivityTimeNotation", (int)timeNotation);

			// Factor unless the time radio is checked, mirroring how ReadConfiguration maps the
			// stored value back.
			var timeBillableUnit = Configuration.TimeBillableUnit.Factor;
			if (_radioEnterTimeBillableUnits.Checked)
				timeBillableUnit = Configuration.TimeBillableUnit.Time;

			Configuration.Instance.SetOfficeSetting("ActivityBillableTimeUnit", (int)timeBillableUnit);
		}

		public UriosControl Panel
		{
			get { return this; }
		}
	}
}
