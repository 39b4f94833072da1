/*
 * Edit panel for an employee's basic data, used both on the edit form tab and for repeated entry
 * of new employees. The constructor stacks label and text box rows downward. It adds a profession
 * choice and a date field only when the insolvency module is on. ReadProperties and
 * WriteProperties move values between these controls and an Employee under the same module check.
 * ValidateUserInput checks the name and the licensed employee count, using the edit flag that
 * ReadProperties sets. Clean and Save serve the repeated-entry interface.
 */
using System;
using System.Windows.Forms;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using Norlania.BusinessLogic;
using Norlania.GUI;

namespace ZenvaVex.Forms.EmployeeGui
{
	internal class EmployeePanel : WizardPanel, IRepetitiveInputPanel
	{

		private FlatTextBox _textShortName;
		private FlatTextBox _textFullName;

		private RadioButton _radioLawyer;
		private RadioButton _radioFaillissementsmedewerker;

		private FlatTextBox _textDateFirstOath;
		private Label _labelDateFirstOath;
		private Label _labelDateFirstOathInformation;

		private FlatTextBox _textPhoneNumber;
		private FlatTextBox _textEmail;

		/// <summary>
		/// Unscaled left edge of the input column. The constructor replaces it with its DPI-scaled
		/// value before any control uses it.
		/// </summary>
		private readonly int _leftMargin = 110;

		private const string DATE_FIRST_OATH = "Datum eerste beëdiging";
		private const string DATE_FIRST_INSOLVENCY = "Indicatiedatum start faillissementen";
		private const string DATE_FIRST_OATH_INFO = "De datum van de eerste beëdiging wordt gebruikt voor het bepalen van de ervaringsfactor volgens Recofa-richtlijn 25.";
		private const string DATE_FIRST_INSOLVENCY_INFO = "De startdatum wordt gebruikt voor het bepalen van de toepasselijke factor volgense Recofa-richtlijn 23, sub e.";

		public EmployeePanel()
		{
			_leftMargin = DpiAwareX(_leftMargin);
			// Vertical position of the next row, advanced by one line height after each row.
			int top = 0;

			_enterKeyList = new EnterControlList();

			// Verkorte naam
			Label lblShortName = GuiMethods.CreateLabel("Verkorte naam", 0, top);
			_textShortName = GuiMethods.CreateTextBox(_leftMargin, top, _x50);
			Controls.Add(lblShortName);
			Controls.Add(_textShortName);
			_enterKeyList.Add(_textShortName);

			top += _lineHeight;

			// Volledige naam
			Label lblName = GuiMethods.CreateLabel("Volledige naam", 0, top);
			_textFullName = GuiMethods.CreateTextBox(_leftMargin, top, DpiAwareX(250));
			Controls.Add(lblName);
			Controls.Add(_textFullName);
			_enterKeyList.Add(_textFullName);

			top += _lineHeight;

			// Telefoon
			Label lblTelephone = GuiMethods.CreateLabel("Telefoon", 0, top);
			_textPhoneNumber = GuiMethods.CreateTextBox(_leftMargin, top, DpiAwareX(250));
			Controls.Add(lblTelephone);
			Controls.Add(_textPhoneNumber);
			_enterKeyList.Add(_textPhoneNumber);

			top += _lineHeight;

			// E-mail
			Label lblEmail = GuiMethods.CreateLabel("E-mail", 0, top);
			_textEmail = GuiMethods.CreateTextBox(_leftMargin, top, DpiAwareX(250));
			Controls.Add(lblEmail);
			Controls.Add(_textEmail);
			_enterKeyList.Add(_textEmail);

			top += _lineHeight;

			if (Configuration.Instance.ModuleInsolvency)
			{
				// Advocaat / Faillissementsmedewerker
				Label lblFrameworkProductivitieBy = GuiMethods.CreateLabel("Beroep", 0, top);
				// Hosting the two radio buttons in their own panel makes them an exclusive group
				// of their own. The panel itself is added to _enterKeyList as a single entry.
				var panelBijschrijven = new Panel()
				{
					Left = _leftMargin,
					Height = DpiAwareY(60),
					Width = _x300,
					Top = top
				};

				_radioLawyer = GuiMethods.CreateRadioButton("Advocaat en/of Curator", 0, 0, _x200, _y20);
				_radioFaillissementsmedewerker = GuiMethods.CreateRadioButton("Faillissementsmedewerker", 0, _y20, _x200, _y20);
				_radioLawyer.CheckedChanged += new EventHandler(EmployeeTypeCheckedChanged);
				_radioFaillissementsmedewerker.CheckedChanged += new EventHandler(EmployeeTypeCheckedChanged);
				panelBijschrijven.Controls.Add(_radioLawyer);
				panelBijschrijven.Controls.Add(_radioFaillissementsmedewerker);

				Controls.Add(lblFrameworkProductivitieBy);
				Controls.Add(panelBijschrijven);
				_enterKeyList.Add(panelBijschrijven);
				// Steps past the 60-high radio panel, leaving a small gap.
				top += DpiAwareY(65);

				// Datum eerste beëdiging

				_labelDateFirstOath = GuiMethods.CreateLabel(DATE_FIRST_OATH, 0, top);
				// This date box sits further right than _leftMargin, leaving room for its longer
				// label.
				_textDateFirstOath = GuiMethods.CreateTextBox(DpiAwareX(230), top, DpiAwareX(150));
				_textDateFirstOath.Type = FlatTextBoxType.Date;
				top += _lineHeight;
				_labelDateFirstOathInformation = GuiMethods.CreateLabel(DATE_FIRST_OATH_INFO, 0, top);
				// With AutoSize off and a fixed size of _x400 by two lines, the long explanation
				// wraps instead of running off the panel.
				_labelDateFirstOathInformation.AutoSize = false;
				_labelDateFirstOathInformation.Width = _x400;
				_labelDateFirstOathInformation.Height = 2 * _lineHeight;
				Controls.Add(_labelDateFirstOath);
				Controls.Add(_textDateFirstOath);
				_enterKeyList.Add(_textDateFirstOath);
				Controls.Add(_labelDateFirstOathInformation);
				top += 2 * _lineHeight;
			}
		}

		/// <summary>
		/// Both radios call this, so it runs for the button being unchecked and for the one being
		/// checked. The final text follows the insolvency-worker radio. It relabels the same date
		/// box between the first oath date and the insolvency start date, and both meanings are
		/// stored in DateFirstOath. The null checks cover calls made before the date labels exist,
		/// since the handlers are attached before the labels are created.
		/// </summary>
		private void EmployeeTypeCheckedChanged(object sender, EventArgs e)
		{
			if (_labelDateFirstOath == null)
			{
				return;
			}
			if (_labelDateFirstOathInformation == null)
			{
				return;
			}

			if (_radioFaillissementsmedewerker.Checked)
			{
				_labelDateFirstOath.Text = DATE_FIRST_INSOLVENCY;
				_labelDateFirstOathInformation.Text = DATE_FIRST_INSOLVENCY_INFO;
			}
			else
			{
				_labelDateFirstOath.Text = DATE_FIRST_OATH;
				_labelDateFirstOathInformation.Text = DATE_FIRST_OATH_INFO;
			}

		}

		public override void ReadProperties(IBusinessObject obj)
		{
			// Set before the type check, so any call marks the panel as editing an existing
			// record. This relaxes the licence check in ValidateUserInput.
			_editMode = true;
			Employee employee = obj as Employee;

			if (employee == null)
			{
				return;
			}

			_textFullName.Text = employee.FullName;
			_textShortName.Text = employee.ShortName;
			_textPhoneNumber.Text = employee.PhoneNumber;
			_textEmail.Text = employee.Email;

			if (Configuration.Instance.ModuleInsolvency)
			{
				// Checking one radio clears the other and fires EmployeeTypeCheckedChanged, which
				// sets the matching label texts.
				if (employee.IsFaillissementsmedewerker)
				{
					_radioFaillissementsmedewerker.Checked = true;
				}
				else
				{
					_radioLawyer.Checked = true;
				}
				_textDateFirstOath.DateValue = employee.DateFirstOath;
			}
		}

		public override void WriteProperties(IBusinessObject obj)
		{
			Employee employee = obj as Employee;
			if (employee == null)
			{
				return;
			}

			employee.FullName = _textFullName.Text;
			employee.ShortName = _textShortName.Text;
			employee.PhoneNumber = _textPhoneNumber.Text;
			employee.Email = _textEmail.Text;

			if (Configuration.Instance.ModuleInsolvency)
			{
				// Choosing lawyer stores false here; so does having neither radio checked.
				employee.IsFaillissementsmedewerker = _radioFaillissementsmedewerker.Checked;
				employee.DateFirstOath = _textDateFirstOath.DateValue;
			}
		}

		public override DataValidation ValidateUserInput()
		{
			DataValidation validationResult = new DataValidation();

			if (_textFullName.TextLength == 0)
			{
				validationResult.AddMessage("U heeft geen naam ingevuld.", DataValidationEnumeration.Error);
			}

			// The active employees are read fresh on every validation.
			EmployeeList employeeList = new EmployeeList();
			employeeList.ReadActiveEmployees();
			// Editing tolerates a count equal to the maximum, while adding does not. For example,
			// with a maximum of 5 and 5 active employees, edit mode passes but a new entry gets
			// the message. It is added as a warning, not an error.
			if ((_editMode && employeeList.Count > LicenseManager.Instance.MaxNumberOfEmployees)
				|| (!_editMode && employeeList.Count >= LicenseManager.Instance.MaxNumberOfEmployees))
			{
				validationResult.AddMessage("Uw licentie is aangegaan voor maximaal " 
					+ LicenseManager.Instance.MaxNumberOfEmployees + " declarabele medewerkers. Wilt u Ixmemex voor meer medewerkers gebruikers dan dient u uw licentie uit te breiden, neem hiervoor contact op met Ixmemex. Is er een medewerker vertrokken, verwijder deze dan eerst alvorens u de nieuwe medewerker invoert.", DataValidationEnumeration.Warning);
			}

			return validationResult;
		}

		#region IRepetitiveInputPanel Members

		public void Clean()
		{
			_textFullName.Text = String.Empty;
			_textShortName.Text = String.Empty;
			// The date box exists only when the insolvency module was on at construction.
			if (_textDateFirstOath != null)
			{
				_textDateFirstOath.Text = String.Empty;
			}
			_textFullName.Text = String.Empty;
			_textEmail.Text = String.Empty;
			_textPhoneNumber.Text = String.Empty;
		}

		public bool Save()
		{
			// Validates the new Employee through its own Validate, not this panel's
			// ValidateUserInput, and saves it only when ShowMessages returns true. The return
			// value tells the caller whether a record was stored.
			Employee data = new Employee();
			WriteProperties(data);
			DataValidation validation = data.Validate();
			if (validation.ShowMessages())
			{
				data.Save();
				return true;
			}
			else
			{
				return false;
			}

		}
		#endregion
	}
}
