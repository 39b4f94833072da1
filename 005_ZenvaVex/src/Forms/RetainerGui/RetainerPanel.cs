/*
 * Collects the fields of a retainer for one client: a case choice, a company or employee depending
 * on office structure, and the amount, office-cost and VAT fields. The constructor builds the
 * controls and their Enter-key order, and OnCreateControl attaches search lookups and fills
 * default percentages for new entries. ReadProperties loads an existing Retainer and switches to
 * edit mode, which hides the amount fields and keeps WriteProperties from writing them back.
 * SetClientId, Clean and Save support entering retainers one after another, and Save builds and
 * saves a new Retainer after validation.
 */
using System;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Forms.RetainerGui
{
	/// <summary>
	/// Panel voor de verschillende retainer kenmerken
	/// </summary>
	internal class RetainerPanel : WizardPanel, IRepetitiveInputPanel
	{
		/// <summary>
		/// Read once per panel; it decides whether the company box, the employee box or neither
		/// exists.
		/// </summary>
		private Configuration.CompanyStructure _officeStructure = Configuration.Instance.GetCompanyStructure();

		private readonly int _leftMargin;

		#region dataregion

		private FlatTextBox _textTotalAmount;
		private FlatTextBox _textOfficeCosts;
		private FlatTextBox _textVat;
		private FlatTextBox _textCompany;
		private FlatTextBox _textEmployee;

		private CoupleData _searchEmployee;
		private CoupleData _searchCompany;

		private Label _labelVat;
		private Label _labelOfficeCosts;

		private Label _labelTotalAmount;

		private RadioButtonList _listCases;
		private Guid _clientId;

		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		public RetainerPanel()
		{
			_leftMargin = _x130;
			var top = 0;

			_enterKeyList = new EnterControlList();

			Label label = GuiMethods.CreateLabel("Dossier:", 0, top);

			_listCases = new RadioButtonList();
			_listCases.Top = top;
			_listCases.Left = _leftMargin;
			_listCases.Width = ClientSize.Width - 135;
			_listCases.Height = DpiAwareY(97);
			// Anchored left and right so the case list stretches when the panel is resized.
			_listCases.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			top = DpiAwareY(100);

			Controls.Add(label);
			Controls.Add(_listCases);

			_enterKeyList.Add(_listCases);

			// At most one of _textCompany and _textEmployee is created and the other stays null,
			// which is why every later use checks them for null.
			if (_officeStructure == Configuration.CompanyStructure.BusinessLaw)
			{
				Label label7 = GuiMethods.CreateLabel("Onderneming", 0, top);
				_textCompany = GuiMethods.CreateTextBox(_leftMargin, top, _x200);
				_textCompany.Name = "_textCompany";

				Controls.Add(label7);
				Controls.Add(_textCompany);

				_enterKeyList.Add(_textCompany);

				top += _lineHeight;
			}
			else if (_officeStructure == Configuration.CompanyStructure.FamilyLaw)
			{
				Label label6 = GuiMethods.CreateLabel("Advocaat", 0, top);
				_textEmployee = GuiMethods.CreateTextBox(_leftMargin, top, _x200);
				_textEmployee.Name = "_textEmployee";

				Controls.Add(label6);
				Controls.Add(_textEmployee);

				_enterKeyList.Add(_textEmployee);

				top += _lineHeight;

				Global.SetDefaultUser(_textEmployee);
			}

			_labelTotalAmount = GuiMethods.CreateLabel("Totaal (" + Configuration.Instance.CurrencySymbol + ")", 0, top);

			_textTotalAmount = GuiMethods.CreateTextBox(_leftMargin, top, _x50);
			_textTotalAmount.Type = FlatTextBoxType.Decimal;

			Controls.Add(_labelTotalAmount);
			Controls.Add(_textTotalAmount);

			_enterKeyList.Add(_textTotalAmount);

			top += _lineHeight;

			#region percentages

			_labelOfficeCosts = GuiMethods.CreateLabel("Kantoorkosten (%)", 0, top);
			_textOfficeCosts = GuiMethods.CreateTextBox(_leftMargin, top, _x50);
			_textOfficeCosts.Type = FlatTextBoxType.Percentage;

			Controls.Add(_labelOfficeCosts);
			Controls.Add(_textOfficeCosts);

			_enterKeyList.Add(_textOfficeCosts);

			top += _lineHeight;

			_labelVat = GuiMethods.CreateLabel("Btw (%)", 0, top);
			_textVat = GuiMethods.CreateTextBox(_leftMargin, top, _x50);
			_textVat.Type = FlatTextBoxType.Percentage;

			Controls.Add(_labelVat);
			Controls.Add(_textVat);

			_enterKeyList.Add(_textVat);

			top += _lineHeight;

			#endregion
		}

		/// <summary>
		/// Event dat wordt uitgevoerd als het object wordt gecreeerd.
		/// </summary>
		protected override void OnCreateControl()
		{
			base.OnCreateControl();

			// The lookups are built here rather than in the constructor because they need
			// FindForm, which returns a form only once the panel is hosted. The null checks make
			// this run once and skip a box that does not exist.
			if (_searchEmployee == null && _textEmployee != null)
			{
				var employees = new EmployeeList();
				employees.ReadAll();

				_searchEmployee = new CoupleData(employees);
				_searchEmployee.InputForm = FindForm();
				_searchEmployee.InputBox = _textEmployee;

				// This applies an id that ReadProperties stored in Tag before the lookup existed.
				// ReadProperties also calls SetId directly when the lookup already exists, so both
				// orders work.
				if (_textEmployee.Tag != null && !_textEmployee.Tag.Equals(Guid.Empty))
				{
					_searchEmployee.SetId((Guid)_textEmployee.Tag);
				}
			}

			if (_searchCompany == null && _textCompany != null)
			{
				var companies = new CompanyList();
				companies.ReadAll();

				_searchCompany = new CoupleData(companies);
				_searchCompany.InputForm = FindForm();
				_searchCompany.InputBox = _textCompany;

				if (_textCompany.Tag != null && !_textCompany.Tag.Equals(Guid.Empty))
				{
					_searchCompany.SetId((Guid)_textCompany.Tag);
				}
			}

			// New entries get today's office-cost percentage and default VAT rate, while edit mode
			// keeps the values read from the retainer.
			if (_editMode == false)
			{
				_textOfficeCosts.DecimalValue = OfficeCosts.Instance.GetPercentage(DateTime.Now, Guid.Empty);
				_textVat.DecimalValue = Vat.GetDefaultRate(DateTime.Now);
			}
		}

		/// <summary>
		/// Leest de waarde van alle controls vanuit het object van het type Retainer.
		/// </summary>
		public override void ReadProperties(IBusinessObject obj)
		{
			var retainer = obj as Retainer;

			if (retainer == null)
			{
				throw new InvalidOperationException("obj is not a Retainer");
			}

			// Edit mode stops OnCreateControl from overwriting the percentages with defaults and
			// stops WriteProperties from changing the amounts.
			_editMode = true;

			SetCaseList(new Client(retainer.ClientId));
			CheckCaseInList(retainer.CaseId);

			_textTotalAmount.DecimalValue = retainer.Amount;
			_textOfficeCosts.DecimalValue = retainer.OfficeCostPercentage;
			_textVat.DecimalValue = retainer.VatPercentage;

			_labelTotalAmount.Visible = false;
			_textTotalAmount.Visible = false;
			_labelOfficeCosts.Visible = false;
			_textOfficeCosts.Visible = false;
			_labelVat.Visible = false;
			_textVat.Visible = false;

			if (_textEmployee != null)
			{
				_textEmployee.Tag = retainer.EmployeeId;
			}

			if (_searchEmployee != null)
			{
				_searchEmployee.SetId(retainer.EmployeeId);
			}

			if (_textCompany != null)
			{
				_textCompany.Tag = retainer.CompanyId;
			}

			if (_searchCompany != null)
			{
				_searchCompany.SetId(retainer.CompanyId);
			}
		}

		/// <summary>
		/// Zet de waarde van alle controls in het object van het type Retainer.
		/// </summary>
		public override void WriteProperties(IBusinessObject obj)
		{
			var retainer = obj as Retainer;

			if (retainer == null)
			{
				throw new InvalidOperationException("obj is not a Retainer");
			}

			var selectedItem = _listCases.SelectedItem as Case;
			// The grouped entry carries a null value, so choosing it or choosing nothing both give
			// Guid.Empty.
			retainer.CaseId = selectedItem == null ? Guid.Empty : selectedItem.Id;

			if (_editMode == false)
			{
				retainer.Amount = _textTotalAmount.DecimalValue;
				// A new retainer starts with its whole amount left.
				retainer.AmountLeft = _textTotalAmount.DecimalValue;
				retainer.OfficeCostPercentage = _textOfficeCosts.DecimalValue;
				retainer.VatPercentage = _textVat.DecimalValue;
			}

			if (_textCompany != null)
			{
				// A null Tag becomes Guid.Empty; otherwise the Tag must hold a Guid for the cast.
				retainer.CompanyId = _textCompany.Tag == null ? Guid.Empty : (Guid)_textCompany.Tag;
			}

			if (_textEmployee != null)
			{
				retainer.EmployeeId = _textEmployee.Tag == null ? Guid.Empty : (Guid)_textEmployee.Tag;
			}
		}

		private void SetCaseList(Client client)
		{
			_listCases.Clear();

			var relationships = client.GetAllCaseRelationships();

			var groupedName = string.Empty;
			foreach (var relationship in relationships)
			{
				// Cases billed separately, PGOO or Mediation cases, and pro deo relationships each
				// get their own radio button. All other cases share one comma-separated entry, so
				// cases A (billed separately), B and C give "A" and "B, C".
				if (relationship.Case.BillSeparately || relationship.Case.CaseType == CaseType.PGOO ||
					relationship.Case.CaseType == CaseType.Mediation || relationship.Relationship.IsProDeo == Trivalent.True)
				{
					_listCases.Add(relationship.Case.ToString(), relationship.Case);
				}
				else
				{
					if (groupedName.Length > 0)
					{
						groupedName += ", ";
					}
					groupedName += relationship.Case;
				}
			}

			if (groupedName.Length > 0)
			{
				// The grouped entry has a null value, which CheckCaseInList matches to an empty
				// case id.
				_listCases.Add(groupedName, null);
			}
		}

		private void CheckCaseInList(Guid caseId)
		{
			// The first match wins: an empty id checks the grouped entry and any other id checks
			// the button whose Case has that Id. With no match, nothing is checked.
			foreach (RadioButton radioButton in _listCases.RadioButtons)
			{
				if (caseId == Guid.Empty && radioButton.Tag == null)
				{
					radioButton.Checked = true;
					return;
				}

				if (caseId != Guid.Empty && radioButton.Tag != null && radioButton.Tag is Case && (radioButton.Tag as Case).Id == caseId)
				{
					radioButton.Checked = true;
					return;
				}
			}
		}

		#region IRepetitiveInputPanel implicitations

		public void SetClientId(Guid clientId)
		{
			// The client id is kept for Save, and the case list is rebuilt for this client.
			_clientId = clientId;
			SetCaseList(new Client(clientId));
		}

		public void Clean()
		{
			// Only the text of each box is cleared; Tag values and the case selection are left as
			// they are.
			_textTotalAmount.Text = string.Empty;
			_textOfficeCosts.Text = string.Empty;
			_textVat.Text = string.Empty;

			if (_textCompany != null)
			{
				_textCompany.Text = string.Empty;
			}

			if (_textEmployee != null)
			{
				_textEmployee.Text = string.Empty;
			}
		}

		public bool Save()
		{
			// Save always builds a new Retainer. It returns true after saving, or false without
			// saving when ShowMessages on the validation result returns false.
			var retainer = new Retainer();
			retainer.ClientId = _clientId;
			WriteProperties(retainer);

			if (retainer.Validate().ShowMessages())
			{
				retainer.Save();
				return true;
			}

			return false;
		}

		#endregion
	}
}
