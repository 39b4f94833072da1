/*
 * Edits the sender and SMTP server of one legal entity on an EmailSettingsLegalEntity object
 * passed in by the caller. The constructor lays out labelled rows from top to bottom and fills
 * them through Show. GetEmailSettings writes the screen back into that same object, and Save
 * persists it. CopyEmailSettings and Show only change what is on screen, so another entity's
 * values are kept only once Save or GetEmailSettings runs. Validate names the entity in each
 * message so that errors from several controls can be told apart.
 */
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon;
using UriosCommon.Modules;

namespace ZenvaVex.Forms.SettingsGui.Advanced
{
	/// <summary>The SMTP server and sender of the e-mails of one legal entity (the office, a lawyer or a company).</summary>
	internal class EMailControl : UriosControl
	{
		private readonly EmailSettingsLegalEntity _settings;
		private readonly FlatTextBox _textServer, _textPort, _textUserName, _textPassword, _textSenderAddress, _textSenderName;
		private readonly CheckBox _checkSsl;

		public EMailControl(EmailSettingsLegalEntity settings, string nameLegalEntity)
		{
			_settings = settings;
			GetNameLegalEntity = nameLegalEntity;
			// Running vertical offset. The local Box function captures it and moves it down by
			// _y25 for each row it adds.
			int y = _y10;
			FlatTextBox Box(string caption, int width)
			{
				// The label sits _y2 lower than its text box so that the two line up.
				Controls.Add(GuiMethods.CreateLabel(caption, _x10, y + _y2));
				FlatTextBox box = GuiMethods.CreateTextBox(_x150 + _x10, y, width);
				Controls.Add(box);
				y += _y25;
				return box;
			}
			_textSenderName = Box("Naam afzender", _x300);
			_textSenderAddress = Box("E-mailadres afzender", _x300);
			_textServer = Box("SMTP-server", _x300);
			_textPort = Box("Poort", _x75);
			// The port box accepts integers only; Show and GetEmailSettings go through
			// DecimalValue.
			_textPort.Type = FlatTextBoxType.Integer;
			// The SSL check box has no label of its own and sits in the input column, so y is
			// advanced here by hand.
			_checkSsl = GuiMethods.CreateCheckBox("beveiligde verbinding (SSL/TLS)", _x150 + _x10, y);
			Controls.Add(_checkSsl);
			y += _y25;
			_textUserName = Box("Gebruikersnaam", _x300);
			_textPassword = Box("Wachtwoord", _x200);
			_textPassword.UseSystemPasswordChar = true;
			Show(settings);
		}

		/// <summary>The name of the lawyer or company (empty for the office).</summary>
		public string GetNameLegalEntity { get; }

		/// <summary>The settings with what is on screen now.</summary>
		public EmailSettingsLegalEntity GetEmailSettings()
		{
			// Text values are trimmed before storing, except the password, which keeps any spaces.
			_settings.SenderName = _textSenderName.Text.Trim();
			_settings.SenderAddress = _textSenderAddress.Text.Trim();
			_settings.SmtpServer = _textServer.Text.Trim();
			// The decimal value is cast to int, which drops any fraction.
			_settings.SmtpPort = (int)_textPort.DecimalValue;
			_settings.UseSsl = _checkSsl.Checked;
			_settings.UserName = _textUserName.Text.Trim();
			_settings.Password = _textPassword.Text;
			return _settings;
		}

		/// <summary>Shows the values of other settings (e.g. when one entity's settings are taken over by all), to be saved as this entity's.</summary>
		public void CopyEmailSettings(EmailSettingsLegalEntity other)
		{
			if (other != null) Show(other);
		}

		public void Validate(DataValidation validation)
		{
			// A name N gives " (N)" after the subject of each message; the office, with an empty
			// name, gets nothing.
			string who = string.IsNullOrEmpty(GetNameLegalEntity) ? string.Empty : " (" + GetNameLegalEntity + ")";
			string address = _textSenderAddress.Text.Trim();
			// An empty sender address is allowed. Only a filled-in address must be valid and needs
			// a server.
			if (address.Length > 0 && !MailTools.ValidateEmailAddress(address))
				validation.AddMessage("Het e-mailadres van de afzender" + who + " is ongeldig.", DataValidationEnumeration.Error);
			if (address.Length > 0 && _textServer.Text.Trim().Length == 0)
				validation.AddMessage("Vul de SMTP-server in" + who + ".", DataValidationEnumeration.Error);
			// The port is checked only when a server is filled in. For example, 0 or 70000 gives
			// an error, while 25 passes.
			if (_textServer.Text.Trim().Length > 0 && (_textPort.DecimalValue < 1 || _textPort.DecimalValue > 65535))
				validation.AddMessage("De poort" + who + " moet tussen 1 en 65535 liggen.", DataValidationEnumeration.Error);
		}

		public void Save()
		{
			// Screen values are copied into the settings object first, so what gets saved is
			// exactly what is shown.
			GetEmailSettings().Save();
		}

		/// <summary>
		/// Only fills the controls and does not replace _settings, so copied values still end up in
		/// this entity's object.
		/// </summary>
		private void Show(EmailSettingsLegalEntity settings)
		{
			_textSenderName.Text = settings.SenderName;
			_textSenderAddress.Text = settings.SenderAddress;
			_textServer.Text = settings.SmtpServer;
			_textPort.DecimalValue = settings.SmtpPort;
			_checkSsl.Checked = settings.UseSsl;
			_textUserName.Text = settings.UserName;
			_textPassword.Text = settings.Password;
		}
	}
}
