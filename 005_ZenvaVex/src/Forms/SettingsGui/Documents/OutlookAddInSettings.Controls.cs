using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace ZenvaVex.Forms.SettingsGui.Documents
{
	internal partial class OutlookAddInSettings
	{
		/// <summary>
		/// Builds the choices once: never, always, or only for the checked Outlook accounts (check
		/// boxes tagged with their account, placed on this control), and whether to ask for a time
		/// line. Making the Outlook application throws when Outlook is not installed.
		/// </summary>
		private void InitializeControls()
		{
			if (_initialized)
				return;
			_outlookApplication = new Microsoft.Office.Interop.Outlook.Application();

			int y = 0;
			Controls.Add(GuiMethods.CreateLabel("Na het verzenden van een e-mail vragen deze in een dossier op te slaan:", 0, y));
			y += _lineHeight;
			_radioNever = GuiMethods.CreateRadioButton("nooit", _x10, y, _x400);
			y += _lineHeight;
			_radioAlways = GuiMethods.CreateRadioButton("altijd", _x10, y, _x400);
			y += _lineHeight;
			Controls.Add(_radioNever);
			Controls.Add(_radioAlways);
			if (_outlookApplication.Session.Accounts.Count > 0)
			{
				_radioSelectedEmployees = GuiMethods.CreateRadioButton("alleen voor de volgende accounts:", _x10, y, _x400);
				Controls.Add(_radioSelectedEmployees);
				y += _lineHeight;
				foreach (Account account in _outlookApplication.Session.Accounts)
				{
					var checkBox = GuiMethods.CreateCheckBox(account.SmtpAddress, _x25 + _x5, y);
					checkBox.Tag = account;
					Controls.Add(checkBox);
					y += _lineHeight;
				}
			}
			y += _lineHeight;
			_checkBoxAskEnteringActivity = GuiMethods.CreateCheckBox("na het opslaan vragen een tijdregel in te voeren", 0, y);
			Controls.Add(_checkBoxAskEnteringActivity);

			ReadConfiguration();
			_initialized = true;
		}
	}
}
