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
	/// Tab "Web App": whether the employee may use the web app. The licence limits how many active
	/// employees may.
	/// </summary>
	internal class WebAppAccessPanel : WizardPanel
	{
		private readonly CheckBox _checkWebAppAccess;
		private Guid _employeeId;

		public WebAppAccessPanel()
		{
			_checkWebAppAccess = GuiMethods.CreateCheckBox("Deze medewerker heeft toegang tot de Web App", 0, 0);
			Controls.Add(_checkWebAppAccess);
			_enterKeyList.Add(_checkWebAppAccess);
		}

		public override void ReadProperties(IBusinessObject obj)
		{
			if (!(obj is Employee employee)) return;
			_employeeId = employee.Id;
			_checkWebAppAccess.Checked = employee.WebAppAccess;
		}

		public override void WriteProperties(IBusinessObject obj)
		{
			if (obj is Employee employee)
				employee.WebAppAccess = _checkWebAppAccess.Checked;
		}

		public override DataValidation ValidateUserInput()
		{
			var validation = new DataValidation();
			if (!_checkWebAppAccess.Checked)
				return validation;
			var employees = new EmployeeList();
			employees.ReadActiveEmployees();
			int others = employees.Count(e => e.WebAppAccess && e.Id != _employeeId);
			int max = LicenseManager.Instance.MaxWebAppUsers;
			if (others >= max)
				validation.AddMessage("Uw licentie is aangegaan voor maximaal " + max + " webappgebruikers. Neem contact op om uw licentie uit te breiden, of neem eerst een andere medewerker de toegang af.", DataValidationEnumeration.Error);
			return validation;
		}
	}
}
