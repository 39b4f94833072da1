/*
 * Builds a tabbed edit window for one employee and shows it on request. The constructor binds the
 * Employee to an EditForm and adds the tabs that are always present plus the ones the
 * configuration switches on. It then sizes the window; Show displays it through GuiMethods.
 */
using System;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.EmployeeGui
{
	internal class EditEmployee
	{
		EditForm _editForm;

		private EditEmployee()
		{
		}

		/// <summary>
		/// Wraps the id in a new Employee and runs the main constructor with it.
		/// </summary>
		public EditEmployee(Guid id)
			: this(new Employee(id))
		{
		}

		public EditEmployee(Employee employee)
		{
			_editForm = new EditForm();
			_editForm.Caption = "Advocaat / medewerker bewerken";
			_editForm.CaptionColor = ZenvaVex.Global.NeutralColor;
			_editForm.CaptionDeleteButton = "Verwijder advocaat";
			_editForm.BusinessObject = employee;
			_editForm.AddTab("Advocaat", new EmployeePanel());
			if (Configuration.Instance.GetCompanyStructure() == CompanyStructure.Zelfstandige)
			{
				_editForm.AddTab("Ondernemer", new CompanyInfoPanel());
			}
			if (Configuration.Instance.ModuleInsolvency)
			{
				_editForm.AddTab("Recofa-factor", new RecofaPanel());
			}
			if (Configuration.Instance.ModuleDataProtection)
			{
				_editForm.AddTab("Gebruiker", new UserRightsPanel());
			}
			_editForm.AddTab("BARnummer", new BarRegistrationPanel());
			_editForm.AddTab("Web App", new WebAppAccessPanel());
			// The width fits six tabs whatever the actual tab count, plus the window border (outer
			// width minus client width). For example, a tab width of 100 and a border of 16 give
			// 616.
			_editForm.Width = 6 * _editForm.Tab.TabWidth + (_editForm.Width - _editForm.ClientSize.Width);
		}

		public void Show()
		{
			GuiMethods.ShowForm(_editForm);
		}
	}
}
