/*
 * Edits the e-mail settings used for sending e-invoices and reminders, either on one office tab or
 * on one tab per legal entity. CreateControls builds the header, the optional scope radio buttons
 * and an empty tab control, and InitializeTabControl then fills it from the stored office
 * structure and the radio state. Switching scope rebuilds the tabs and copies one entity's
 * settings into every new tab. Save and Validate are passed on to each EMailControl tab, and
 * ChooseLegalEntityForSendEmail lets callers pick an entity through the LegalEntitySelected event.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using Ookii.Dialogs.WinForms;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.Modules;

namespace ZenvaVex.Forms.SettingsGui.Advanced
{
	internal class EMailSettings : UriosControl, ISettingPanel
	{
		#region FIELDS

		private RadioButton _radioOneOfficeSettings;
		private RadioButton _radioForEachLawyerCompany;
		/// <summary>
		/// Read once in CreateControls; when it is IndividualOffice, the radio buttons are never
		/// created and stay null.
		/// </summary>
		private CompanyStructure _officeStructure;
		private int _heightLine = GuiMethods.DpiAwareY(25);
		private int _left       = GuiMethods.DpiAwareX(5);
		private NorlaniaTab _tabControl;

		#endregion

		#region CONSTRUCTORS

		public EMailSettings()
		{
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl();

			// The controls are built only on the first creation; later calls return early.
			if (_initialized) return;

			CreateControls();
			InitializeTabControl();
			ResumeLayout();

			_initialized = true;
		}

		private int CreateControls()
		{
			int y = 0;

			Label label = GuiMethods.CreateLabel("Deze e-mail instellingen worden gebruikt voor het versturen van e-facturen en e-herinneringen.", _left, y);
			Controls.Add(label);
			y += _heightLine;

			_officeStructure = (CompanyStructure) Configuration.Instance.GetSettingAsByte("OfficeStructure", (byte) CompanyStructure.IndividualOffice);
			// The scope radio buttons appear only for structures other than IndividualOffice.
			if (_officeStructure != CompanyStructure.IndividualOffice)
			{
				_radioOneOfficeSettings = GuiMethods.CreateRadioButton("dezelfde instellingen voor het gehele kantoor", 2 * _left, y, _x400);
				Controls.Add(_radioOneOfficeSettings);
				y += _heightLine;
				_radioForEachLawyerCompany = GuiMethods.CreateRadioButton("verschillende instellingen per advocaat/onderneming", 2 * _left, y, _x400);
				Controls.Add(_radioForEachLawyerCompany);
				y += (int) (1.5 * _heightLine); // extra space

				var settingPerLegalEntity = Configuration.Instance.IsSettingPerLegalEntity("EmailSettings");
				_radioOneOfficeSettings.Checked = !settingPerLegalEntity;
				_radioForEachLawyerCompany.Checked = settingPerLegalEntity;

				// Only one radio button gets the handler, because in a two-button group its
				// CheckedChanged fires on every switch in either direction. The handler is
				// attached after the initial state is set, so loading does not trigger a rebuild.
				_radioOneOfficeSettings.CheckedChanged += OnRadioOfficeSettingsCheckedChanged;
			}

			_tabControl = new NorlaniaTab
				{
					Name = "tabControl",
					Width = Width - _left * 2,
					Left = _left,
					Top = y,
					Height = Height - y,
					Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
				};
			// Keeps every tab panel sized to the tab control's client area, less 10 scaled pixels
			// in width and two line heights in height.
			_tabControl.Resize += (sender, e) =>
			{
				var tabOrganization = (NorlaniaTab) sender;
				foreach (TabItem tabItem in tabOrganization)
				{
					tabItem.Panel.Width  = tabOrganization.ClientSize.Width  - GuiMethods.DpiAwareX(10);
					tabItem.Panel.Height = tabOrganization.ClientSize.Height - _heightLine * 2;
				}
			};
			Controls.Add(_tabControl);

			return y;
		}

		private void OnRadioOfficeSettingsCheckedChanged(object sender, EventArgs e)
		{
			var emailSettingsLegalEntity = new EmailSettingsLegalEntity();
			// When switching to one set for the whole office, the user may keep one entity's
			// settings. Yes stays disabled until a radio button is picked, and choosing No or
			// closing the dialog keeps the new, empty settings object.
			if (_radioOneOfficeSettings.Checked)
			{
				var buttonNo  = new TaskDialogButton(ButtonType.No);
				var buttonYes = new TaskDialogButton(ButtonType.Yes) { Enabled = false };

				var dialog =
					new TaskDialog
						{
							WindowTitle = "Kopieer instellingen van advocaat/onderneming",
							MainInstruction = "Wilt u de instellingen van één van de huidige advocaten/ondernemingen behouden?"
						};
				dialog.Buttons.Add(buttonNo);
				dialog.Buttons.Add(buttonYes);
				dialog.RadioButtonClicked += (sender2, args2) =>
				{
					buttonYes.Enabled = true;
				};
				foreach (EMailControl control in _tabControl.Panels)
				{
					var taskDialogRadioButton = new TaskDialogRadioButton { Text = control.GetNameLegalEntity };
					dialog.RadioButtons.Add(taskDialogRadioButton);
				}
				if (dialog.ShowDialog() == buttonYes)
				{
					var selectedRadioButton = dialog.RadioButtons.Single(radioButton => radioButton.Checked);
					// The tab is matched by position, because the radio buttons were added in the
					// same order as the panels.
					var selectedIndex = dialog.RadioButtons.IndexOf(selectedRadioButton);
					emailSettingsLegalEntity = _tabControl.Panels.Cast<EMailControl>().ElementAt(selectedIndex).GetEmailSettings();
				}
			}
			else
			{
				// When switching to per-entity settings, the tabs still hold only the single
				// office tab, so Single() finds it and its settings become the starting values for
				// every entity.
				emailSettingsLegalEntity = ((EMailControl) _tabControl.Panels.Single()).GetEmailSettings();
			}
			MainForm.Instance.SetHourglass();
			// The tabs are rebuilt from the new radio state before the copy, so the settings go
			// into the new panels rather than the old ones.
			InitializeTabControl();
			foreach (EMailControl control in _tabControl.Panels)
			{
				control.CopyEmailSettings(emailSettingsLegalEntity);
			}
			_tabControl.SetPanel();
			MainForm.Instance.ReleaseHourglass();
		}

		private void InitializeTabControl()
		{
			_tabControl.SuspendLayout();
			_tabControl.Clear();
			// The short-circuit keeps the null radio button from being read for an individual
			// office. That single tab loads the settings stored under Guid.Empty.
			if (_officeStructure == CompanyStructure.IndividualOffice || _radioOneOfficeSettings.Checked)
			{
				var emailSettings = new EmailSettingsLegalEntity();
				emailSettings.LoadEmailSettingsForLegalEntity(Guid.Empty);
				CreateTab(nameTab: "Kantoor", emailSettings, nameLegalEntity: string.Empty);
			}
			else if (_officeStructure == CompanyStructure.PartnershipsBv)
			{
				// Partnerships get one tab per active employee, sorted by full name; every other
				// structure gets one tab per company.
				var lawyers = new EmployeeList();
				lawyers.ReadActiveEmployees();

				foreach (var lawyer in lawyers.OrderBy(e => e.FullName))
				{
					var emailSettings = new EmailSettingsLegalEntity();
					emailSettings.LoadEmailSettingsForLegalEntity(lawyer.Id);
					CreateTab(nameTab: lawyer.FullName, emailSettings, nameLegalEntity: lawyer.FullName);
				}
			}
			else
			{
				var companies = new CompanyList();
				companies.ReadAll();

				foreach (var company in companies.OrderBy(c => c.FullName))
				{
					var emailSettings = new EmailSettingsLegalEntity();
					emailSettings.LoadEmailSettingsForLegalEntity(company.Id);
					CreateTab(nameTab: company.FullName, emailSettings, nameLegalEntity: company.FullName);
				}
			}
			_tabControl.ResumeLayout();
			Refresh();
		}

		private void CreateTab(string nameTab, EmailSettingsLegalEntity emailSettings, string nameLegalEntity)
		{
			var tabEMail = new TabItem(nameTab, new EMailControl(emailSettings, nameLegalEntity));
			tabEMail.Panel.Width = _tabControl.Width;
			_tabControl.AddTab(tabEMail);
		}

		#endregion

		#region PUBLIC METHODS

		public UriosControl Panel => this;

		/// <summary>
		/// Opslaan.
		/// </summary>
		public void Save()
		{
			foreach (EMailControl panel in _tabControl.Panels)
			{
				panel.Save();
			}
		}

		/// <summary>
		/// Uitvoeren validatie en door geven aan alle gebruikte gegevens controls.
		/// </summary>
		public void Validate(DataValidation validation)
		{
			foreach (EMailControl panel in _tabControl.Panels)
			{
				panel.Validate(validation);
			}
		}

		public delegate void LegalEntitySelectedHandler(Guid guid);

		public event LegalEntitySelectedHandler LegalEntitySelected;

		/// <summary>
		/// Reads the stored configuration, not this panel's radio buttons. When settings are not
		/// kept per entity, the event fires at once with Guid.Empty, the key used for office-wide
		/// settings. Otherwise a context menu opens at the control's top-left corner, listing
		/// employees for partnerships or companies for any other structure.
		/// </summary>
		public void ChooseLegalEntityForSendEmail(Control control)
		{
			var officeStructure = (CompanyStructure) Configuration.Instance.GetSettingAsByte("OfficeStructure", (byte) CompanyStructure.IndividualOffice);
			if (!Configuration.Instance.IsSettingPerLegalEntity("EmailSettings"))
			{
				LegalEntitySelected?.Invoke(Guid.Empty);
				return;
			}

			var contextMenu = new ContextMenu();
			if (officeStructure == CompanyStructure.PartnershipsBv)
			{
				var lawyers = new EmployeeList();
				lawyers.ReadActiveEmployees();

				foreach (var lawyer in lawyers.OrderBy(e => e.FullName))
				{
					// The entity Id is carried in Tag and read back in OnTestLetterMenuClick.
					var menuItem = new MenuItem(lawyer.FullName) { Tag = lawyer.Id };
					menuItem.Click += OnTestLetterMenuClick;
					contextMenu.MenuItems.Add(menuItem);
				}
			}
			else
			{
				var companies = new CompanyList();
				companies.ReadAll();

				foreach (var company in companies.OrderBy(c => c.FullName))
				{
					var menuItem = new MenuItem(company.FullName) { Tag = company.Id };
					menuItem.Click += OnTestLetterMenuClick;
					contextMenu.MenuItems.Add(menuItem);
				}
			}

			contextMenu.Show(control, new Point(0, 0));
		}

		private void OnTestLetterMenuClick(object sender, EventArgs e)
		{
			var menuItem = sender as MenuItem;
			LegalEntitySelected?.Invoke((Guid) menuItem.Tag);
		}

		#endregion
	}
}
