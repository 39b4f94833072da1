/*
 * Shows and edits whether one employee may use the web app and lists the mobile devices linked to
 * that employee. ReadProperties stores the employee's id, which ShowDevices and the licence check
 * in ValidateUserInput both rely on. The device list is rebuilt whenever the shared listener
 * raises MobileDeviceChanged, so devices entered or edited in their own forms appear here without
 * a manual refresh. WriteProperties copies only the check box back to the employee.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.Forms.EmployeeGui
{
	/// <summary>
	/// Tab "Web App": whether the employee may use the web app (the licence limits how many active
	/// employees may), and the mobile devices linked to the employee.
	/// </summary>
	internal class WebAppAccessPanel : WizardPanel
	{
		private readonly CheckBox _checkWebAppAccess;
		private readonly ListBox _listDevices;
		private Guid _employeeId;

		public WebAppAccessPanel()
		{
			_checkWebAppAccess = GuiMethods.CreateCheckBox("Deze medewerker heeft toegang tot de Web App", 0, 0);
			Controls.Add(_checkWebAppAccess);
			_enterKeyList.Add(_checkWebAppAccess);

			Controls.Add(GuiMethods.CreateLabel("Gekoppelde mobiele apparaten", 0, 2 * _lineHeight));
			Button buttonAdd = GuiMethods.CreateButton("Invoeren", 0, 3 * _lineHeight, Properties.Resources.add);
			// The new device form gets no employee id; this list is refreshed through
			// MobileDeviceChanged, not through the form.
			buttonAdd.Click += (sender, e) => new MobileDeviceGui.EnterMobileDevice().Show();
			Button buttonEdit = GuiMethods.CreateButton("Bewerken", buttonAdd.Right, buttonAdd.Top, Properties.Resources.pencil);
			buttonEdit.Click += (sender, e) => EditSelectedDevice();
			_listDevices = new ListBox { Left = 0, Top = buttonAdd.Bottom, Width = _x400, Height = _y100 };
			_listDevices.DoubleClick += (sender, e) => EditSelectedDevice();
			Controls.AddRange(new Control[] { buttonAdd, buttonEdit, _listDevices });
			// The listener outlives the panel, so the handler is removed on Disposed; otherwise it
			// would keep refreshing a disposed list.
			UriosCommon.BusinessLayer.DataChangedEventListener.Instance.MobileDeviceChanged += OnMobileDeviceChanged;
			Disposed += (sender, e) => UriosCommon.BusinessLayer.DataChangedEventListener.Instance.MobileDeviceChanged -= OnMobileDeviceChanged;
		}

		private void OnMobileDeviceChanged(object sender, EventArgs e)
		{
			ShowDevices();
		}

		private void ShowDevices()
		{
			var devices = new MobileDeviceList();
			// A new employee still has an empty id, so the list is cleared and left empty instead
			// of reading devices.
			if (_employeeId != Guid.Empty) devices.ReadForEmployee(_employeeId);
			_listDevices.Items.Clear();
			// The items are MobileDevice objects, which lets EditSelectedDevice pattern-match the
			// selection to get its id.
			_listDevices.Items.AddRange(devices.ToArray());
		}

		private void EditSelectedDevice()
		{
			if (_listDevices.SelectedItem is MobileDevice device)
				new MobileDeviceGui.EditMobileDevice(device.Id).Show();
			else
				MessageBox.Show("U heeft geen apparaat geselecteerd.");
		}

		public override void ReadProperties(IBusinessObject obj)
		{
			// Objects that are not an Employee are ignored and leave the panel unchanged.
			if (!(obj is Employee employee)) return;
			_employeeId = employee.Id;
			_checkWebAppAccess.Checked = employee.WebAppAccess;
			ShowDevices();
		}

		public override void WriteProperties(IBusinessObject obj)
		{
			if (obj is Employee employee)
				employee.WebAppAccess = _checkWebAppAccess.Checked;
		}

		public override DataValidation ValidateUserInput()
		{
			var validation = new DataValidation();
			// Removing or keeping access off never needs a licence check.
			if (!_checkWebAppAccess.Checked)
				return validation;
			var employees = new EmployeeList();
			employees.ReadActiveEmployees();
			// The employee being edited is excluded so re-saving someone who already has access is
			// not counted twice. With a maximum of 5: 4 others passes and makes 5, while 5 others
			// gives the error.
			int others = employees.Count(e => e.WebAppAccess && e.Id != _employeeId);
			int max = LicenseManager.Instance.MaxWebAppUsers;
			if (others >= max)
				validation.AddMessage("Uw licentie is aangegaan voor maximaal " + max + " webappgebruikers. Neem contact op om uw licentie uit te breiden, of neem eerst een andere medewerker de toegang af.", DataValidationEnumeration.Error);
			return validation;
		}
	}
}
