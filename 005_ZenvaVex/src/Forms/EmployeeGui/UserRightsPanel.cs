/*
 * Tab that sets an employee's permission level and changes their password. Five radio buttons,
 * each followed by an explanation label, and three password boxes are stacked in a one-column
 * table inside a scrollable panel. ReadProperties maps the stored permission to a radio, and
 * WriteProperties maps it back and applies a password change. ValidateUserInput checks the
 * password fields against the employee read last, so ReadProperties must run before validation.
 */
using System;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using static System.Environment;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Forms.EmployeeGui
{
	internal class UserRightsPanel : WizardPanel
	{
		/// <summary>
		/// Employee from the last ReadProperties call; ValidateUserInput checks the current
		/// password against it.
		/// </summary>
		Employee _employee;
		System.Windows.Forms.RadioButton _radioAllRights;
		System.Windows.Forms.RadioButton _radioActivitiesDisbursementsAndFullAgenda;
		System.Windows.Forms.RadioButton _radioActivitiesDisbursementsAndFullAgendaAndViewAllHours;
		System.Windows.Forms.RadioButton _radioAllPermissionOwnInvoicesReminders;
		System.Windows.Forms.RadioButton _radioOnlyActivities;

		FlatTextBox _textCurrentPassword;
		FlatTextBox _textNewPassword;
		FlatTextBox _textRepeatPassword;

		/// <summary>
		/// Read from the configuration on every access, not cached.
		/// </summary>
		CompanyStructure CompanyStructure { get { return Configuration.Instance.GetCompanyStructure(); } }
		
		public UserRightsPanel()
		{
			InitializeControls();
		}

		private void InitializeControls()
		{
			// Prevents the controls from being built twice.
			if (_initialized)
			{
				return;
			}
			// One bold font shared by the five permission choices and the password heading.
			var boldFont = new System.Drawing.Font(UriosControl.DefaultFont, System.Drawing.FontStyle.Bold);
			_enterKeyList = new EnterControlList();

			// A single column with AddRows growth gives each added control its own row, in the
			// order added. GrowOnly lets the table grow taller but never shrink.
			var layoutPanel = new System.Windows.Forms.TableLayoutPanel();
			layoutPanel.Width = ClientSize.Width - _x20;
			layoutPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			layoutPanel.ColumnCount = 1;
			layoutPanel.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.AddRows;
			layoutPanel.AutoSize = true;
			layoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;

			Controls.Add(layoutPanel);

			// Alleen tijdschrijven
			_radioOnlyActivities = GuiMethods.CreateRadioButton("Alleen tijdschrijven");
			_radioOnlyActivities.Font = boldFont;
			// All five radios share this table as their parent, so WinForms treats them as one
			// exclusive group.
			layoutPanel.Controls.Add(_radioOnlyActivities);
			_enterKeyList.Add(_radioOnlyActivities);
			layoutPanel.Controls.Add(CreateInfoLabel("Geeft deze gebruiker volledige rechten tot de tabbladen Dossiers en Relaties. "
				+ NewLine + "Kan op tabblad Tijdregels alleen zijn eigen tijd zien en bewerken."));

			// Activiteiten, verschotten en agenda
			_radioActivitiesDisbursementsAndFullAgenda = GuiMethods.CreateRadioButton("Tijdschrijven, verschotten en agenda (I)");
			_radioActivitiesDisbursementsAndFullAgenda.Font = boldFont;
			layoutPanel.Controls.Add(_radioActivitiesDisbursementsAndFullAgenda);
			_enterKeyList.Add(_radioActivitiesDisbursementsAndFullAgenda);
			layoutPanel.Controls.Add(CreateInfoLabel("Geeft deze gebruiker volledige rechten tot de tabbladen Dossiers, Relaties, Verschotten en Agenda. "
				+ NewLine + "Kan op tabblad Tijdregels alleen zijn eigen tijd zien en bewerken."));

			//Activiteiten, verschotten en agenda tijden zien
			_radioActivitiesDisbursementsAndFullAgendaAndViewAllHours = GuiMethods.CreateRadioButton("Tijdschrijven, verschotten en agenda (II)");
			_radioActivitiesDisbursementsAndFullAgendaAndViewAllHours.Font = boldFont;
			layoutPanel.Controls.Add(_radioActivitiesDisbursementsAndFullAgendaAndViewAllHours);
			_enterKeyList.Add(_radioActivitiesDisbursementsAndFullAgendaAndViewAllHours);
			layoutPanel.Controls.Add(CreateInfoLabel("Geeft deze gebruiker volledige rechten tot de tabbladen Dossiers, Relaties, Verschotten en Agenda. "
				+ NewLine + "Kan op tabblad Tijdregels ieders tijd zien en alleen zijn eigen bewerken."));

			// Alleen declaraties en herinneringen
			_radioAllPermissionOwnInvoicesReminders = GuiMethods.CreateRadioButton("Alleen eigen omzet");
			_radioAllPermissionOwnInvoicesReminders.Font = boldFont;
			layoutPanel.Controls.Add(_radioAllPermissionOwnInvoicesReminders);
			_enterKeyList.Add(_radioAllPermissionOwnInvoicesReminders);
			// Selectable only when the company structure is Zelfstandige. It stays visible either
			// way, and ReadProperties can still check it.
			_radioAllPermissionOwnInvoicesReminders.Enabled = CompanyStructure == CompanyStructure.Zelfstandige;
			layoutPanel.Controls.Add(CreateInfoLabel("Geeft deze gebruiker volledige rechten tot de tabbladen Dossiers, Relaties, Tijdregels, Verschotten en Agenda. "
				+ NewLine + "Kan op tabblad Declaraties en Herinneringen alleen zijn eigen gegevens zien. "
				+ NewLine + "Dit niveau is alleen beschikbaar voor rechtsvorm 'zelfstandige advocaten'.", 3));

			// Alle rechten
			_radioAllRights = GuiMethods.CreateRadioButton("Alle rechten");
			_radioAllRights.Font = boldFont;
			layoutPanel.Controls.Add(_radioAllRights);
			_enterKeyList.Add(_radioAllRights);
			// This shorter text needs one line; the other labels use two, and the previous one
			// three.
			layoutPanel.Controls.Add(CreateInfoLabel("Geeft deze gebruiker alle rechten in Ixmemex, inclusief het volledige instellingenscherm.", 1));

			// Wachtwoord wijzigen
			System.Windows.Forms.Label labelChangePassword = GuiMethods.CreateLabel("Wachtwoord wijzigen", 0, 0);
			labelChangePassword.Font = boldFont;
			layoutPanel.Controls.Add(labelChangePassword);
			layoutPanel.Controls.Add(GuiMethods.CreateLabel("Huidig wachtwoord:", 0, 0));
			_textCurrentPassword = GuiMethods.CreateTextBox(0, 0);
			// Masks the typed characters in all three password boxes.
			_textCurrentPassword.TextBox.UseSystemPasswordChar = true;
			layoutPanel.Controls.Add(_textCurrentPassword);
			_enterKeyList.Add(_textCurrentPassword);
			layoutPanel.Controls.Add(GuiMethods.CreateLabel("Nieuw wachtwoord:", 0, 0));
			_textNewPassword = GuiMethods.CreateTextBox(0, 0);
			_textNewPassword.TextBox.UseSystemPasswordChar = true;
			layoutPanel.Controls.Add(_textNewPassword);
			_enterKeyList.Add(_textNewPassword);
			layoutPanel.Controls.Add(GuiMethods.CreateLabel("Herhaal wachtwoord:", 0, 0));
			_textRepeatPassword = GuiMethods.CreateTextBox(0, 0);
			_textRepeatPassword.TextBox.UseSystemPasswordChar = true;
			layoutPanel.Controls.Add(_textRepeatPassword);
			_enterKeyList.Add(_textRepeatPassword);

			var scrollablePanel = new NorlaniaScrollablePanel();
			scrollablePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			scrollablePanel.AddControl(layoutPanel);
			base.Controls.Add(scrollablePanel);
			// The width is set again once the table sits in the scrollable panel, now from that
			// panel's client width less _x50. This replaces the width set earlier.
			layoutPanel.Width = scrollablePanel.ClientSize.Width - _x50;
			_initialized = true;
		}

		/// <summary>
		/// Makes a fixed-height explanation label, lines times _y20 high, indented _x20 from the
		/// left with _y20 of space below. For example, lines = 3 gives a height of 3 * _y20. Dock
		/// Fill stretches it across its table cell, so the text wraps within that width.
		/// </summary>
		private System.Windows.Forms.Label CreateInfoLabel(string text, int lines = 2)
		{
			var padding = new System.Windows.Forms.Padding(_x20, 0, 0, _y20);
			var label = new System.Windows.Forms.Label();
			label.Text = text;
			label.Margin = padding;
			label.AutoSize = false;
			label.Height = _y20 * lines;
			label.Dock = System.Windows.Forms.DockStyle.Fill;
			return label;
		}
		
		public override void ReadProperties(IBusinessObject obj)
		{
			_employee = obj as Employee;
			if (_employee == null)
			{
				return;
			}
			// A raw value of -1 is also shown as all rights. A value matching none of the cases
			// leaves every radio as it was.
			if (_employee.UserRights == LawyerPermission.AllRights || (int)_employee.UserRights == -1)
			{
				_radioAllRights.Checked = true;
			}
			else if (_employee.UserRights == LawyerPermission.ActivitiesDisbursementsAndFullAgenda)
			{
				_radioActivitiesDisbursementsAndFullAgenda.Checked = true;
			}
			else if (_employee.UserRights == LawyerPermission.OnlyActivities)
			{
				_radioOnlyActivities.Checked = true;
			}
			else if (_employee.UserRights == LawyerPermission.ActivitiesDisbursementsAndFullAgendaAndViewAllHours)
			{
				_radioActivitiesDisbursementsAndFullAgendaAndViewAllHours.Checked = true;
			}
			else if(_employee.UserRights == LawyerPermission.AllPermissionOwnInvoicesReminders)
			{
				_radioAllPermissionOwnInvoicesReminders.Checked = true;
			}	
		}

		public override void WriteProperties(IBusinessObject obj)
		{
			Employee employee = obj as Employee;
			if (employee == null)
			{
				return;
			}
			// If no radio is checked, UserRights keeps its previous value.
			if (_radioAllRights.Checked)
			{
				employee.UserRights = LawyerPermission.AllRights;
			}
			else if (_radioActivitiesDisbursementsAndFullAgenda.Checked)
			{
				employee.UserRights = LawyerPermission.ActivitiesDisbursementsAndFullAgenda;
			}
			else if (_radioOnlyActivities.Checked)
			{
				employee.UserRights = LawyerPermission.OnlyActivities;
			}
			else if (_radioActivitiesDisbursementsAndFullAgendaAndViewAllHours.Checked)
			{
				employee.UserRights = LawyerPermission.ActivitiesDisbursementsAndFullAgendaAndViewAllHours;
			}
			else if (_radioAllPermissionOwnInvoicesReminders.Checked)
			{
				employee.UserRights = LawyerPermission.AllPermissionOwnInvoicesReminders;
			}

			// A password change is attempted only when the new or current box has text. It needs
			// the new and repeated entries to match exactly, untrimmed, and SetNewPassword to
			// return true.
			if (!string.IsNullOrEmpty(_textNewPassword.Text) || !string.IsNullOrEmpty(_textCurrentPassword.Text))
			{
				if (_textNewPassword.Text.Equals(_textRepeatPassword.Text)
					&& employee.SetNewPassword(_textCurrentPassword.Text, _textNewPassword.Text))
				{
					// Clearing all three boxes after success means a later WriteProperties finds
					// them empty and does not try the same change again.
					_textCurrentPassword.Text = string.Empty;
					_textNewPassword.Text = string.Empty;
					_textRepeatPassword.Text = string.Empty;
				}
			}
		}

		public override DataValidation ValidateUserInput()
		{
			DataValidation validation = new DataValidation();
			// Allow giving someone who had no password a password
			string passwordText = _textCurrentPassword.Text.Trim();
			string passwordNewText = _textNewPassword.Text.Trim();
			string passwordNewRepeatText = _textRepeatPassword.Text.Trim();
			// Compared after trimming, so surrounding spaces do not count as a mismatch.
			if (passwordNewText != passwordNewRepeatText)
			{
				validation.AddMessage("Het nieuwe wachtwoord, en het herhaalde wachtwoord zijn niet gelijk.", DataValidationEnumeration.Warning);
			}
			// Uses _employee, so ReadProperties must have run first; the untrimmed text is passed
			// to ValidatePassword.
			if (!string.IsNullOrEmpty(passwordText) && !_employee.ValidatePassword(_textCurrentPassword.Text))
			{
				validation.AddMessage("U heeft een verkeerd huidig wachtwoord ingevoerd", DataValidationEnumeration.Warning);
			}
			// The removal question is asked only when nothing else was reported. For example, a
			// correct current password with empty new and repeat boxes yields just this
			// Information message.
			if (validation.MessageCount == 0)
			{
				if (!string.IsNullOrEmpty(passwordText) && string.IsNullOrEmpty(passwordNewText))
				{
					validation.AddMessage("Weet u zeker dat u het wachtwoord wilt verwijderen?", DataValidationEnumeration.Information);
				}
			}
			return validation;
		}
	}
}
