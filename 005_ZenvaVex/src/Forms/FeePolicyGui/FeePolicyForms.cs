/*
 * Builds the forms for fee policies: the policy's own fields, its hour rates and its own
 * office-cost percentages. NewFeePolicyWizard shows only the policy panel, and after an OK close
 * it opens EditFeePolicy when the policy bills hours or has non-standard office costs.
 * EditFeePolicy combines FeePolicyPanel with two GridTabPanel tabs, whose add, edit and delete
 * actions are passed in as delegates. HourRatePanel serves both the repeated input of new rates
 * (EnterHourRates) and the editing of one rate (EditHourRate). Own percentages are deleted only
 * after the edit form closes with OK and "no office costs" is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using ZenvaVex.Forms.OfficeCostsGui;
using ZenvaVex.GridControls;

namespace ZenvaVex.Forms.FeePolicyGui
{
	/// <summary>Name, kind and amount of a fee policy, its reduction, and which office costs its cases bear.</summary>
	internal class FeePolicyPanel : WizardPanel
	{
		/// <summary>
		/// The order of this array fixes the combo box indices: the three fixed kinds first, then
		/// every subscription type.
		/// </summary>
		private static readonly FeePolicyType[] Types = new[] { FeePolicyType.OneHourFee, FeePolicyType.CompletePolicy, FeePolicyType.FixedPrice }
			.Concat(FeePolicyType.Subscriptions).ToArray();

		private readonly FlatTextBox _textName, _textAmount, _textReduction;
		private readonly ComboBox _comboType;
		private readonly Label _labelAmount;
		private readonly RadioButton[] _radioOfficeCosts;
		private FeePolicy _policy;

		public FeePolicyPanel()
		{
			int left = _x150, y = 0;
			Controls.Add(GuiMethods.CreateLabel("Naam", 0, y));
			_textName = GuiMethods.CreateTextBox(left, y, _x300);
			y += _lineHeight;
			Controls.Add(GuiMethods.CreateLabel("Soort", 0, y));
			_comboType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = left, Top = y, Width = _x200 };
			_comboType.Items.AddRange(Types.Select(t => (object)t.FullName).ToArray());
			// This handler refers to _labelAmount, which is created below, so it must not fire
			// before that; SelectedIndex is therefore set only at the end of the constructor.
			_comboType.SelectedIndexChanged += (sender, e) => _labelAmount.Text = SelectedType.AmountLabel;
			y += _lineHeight;
			_labelAmount = GuiMethods.CreateLabel("Uurtarief", 0, y);
			_textAmount = GuiMethods.CreateTextBox(left, y, _x100);
			_textAmount.Type = FlatTextBoxType.Money;
			y += _lineHeight;
			Controls.Add(GuiMethods.CreateLabel("Korting (%)", 0, y));
			_textReduction = GuiMethods.CreateTextBox(left, y, _x75);
			_textReduction.Type = FlatTextBoxType.TwoDecimals;
			y += _lineHeight;
			Controls.Add(GuiMethods.CreateLabel("Kantoorkosten", 0, y));
			_radioOfficeCosts = new[]
			{
				GuiMethods.CreateRadioButton("geen kantoorkosten", left, y, _x300),
				GuiMethods.CreateRadioButton("de standaard kantoorkosten", left, y + _y20, _x300),
				GuiMethods.CreateRadioButton("eigen percentages (tab Kantoorkosten)", left, y + 2 * _y20, _x300),
			};
			// The radio buttons are indexed by the numeric values of EnumOfficeCosts, so their
			// order must match the enum: none, standard, own.
			_radioOfficeCosts[(int)EnumOfficeCosts.StandardOfficeCosts].Checked = true;
			Controls.AddRange(new Control[] { _textName, _comboType, _labelAmount, _textAmount, _textReduction });
			Controls.AddRange(_radioOfficeCosts);
			_enterKeyList.Add(_textName);
			_enterKeyList.Add(_comboType);
			_enterKeyList.Add(_textAmount);
			_enterKeyList.Add(_textReduction);
			// Selecting index 0 raises SelectedIndexChanged, which sets the amount caption for the
			// first type.
			_comboType.SelectedIndex = 0;
		}

		/// <summary>
		/// With no selection (index -1) the first type, OneHourFee, is used.
		/// </summary>
		private FeePolicyType SelectedType => Types[Math.Max(0, _comboType.SelectedIndex)];

		/// <summary>
		/// Finds the checked radio button and casts its index to the enum; one button is checked
		/// from the constructor onward.
		/// </summary>
		private EnumOfficeCosts OfficeCostsChoice => (EnumOfficeCosts)Array.FindIndex(_radioOfficeCosts, r => r.Checked);

		public override void ReadProperties(IBusinessObject obj)
		{
			if (!(obj is FeePolicy policy)) return;
			_policy = policy;
			_textName.Text = policy.Name;
			// A type missing from Types gives IndexOf -1, which falls back to index 0.
			_comboType.SelectedIndex = Math.Max(0, Array.IndexOf(Types, policy.Type));
			_textAmount.DecimalValue = policy.DefaultAmount;
			// The rate is stored as a fraction and shown as a percentage: 0.15 shows as 15.
			_textReduction.DecimalValue = policy.ReductionRate * 100m;
			// OfficeCosts false means the standard costs; when true, existing own percentages pick
			// the own-percentages option and none picks "no office costs".
			EnumOfficeCosts choice = !policy.OfficeCosts ? EnumOfficeCosts.StandardOfficeCosts
				: OwnPercentages(policy).Count > 0 ? EnumOfficeCosts.DeviatingOfficeCosts : EnumOfficeCosts.NoOfficeCosts;
			_radioOfficeCosts[(int)choice].Checked = true;
		}

		public override void WriteProperties(IBusinessObject obj)
		{
			if (!(obj is FeePolicy policy)) return;
			policy.Name = _textName.Text.Trim();
			policy.Type = SelectedType;
			policy.DefaultAmount = _textAmount.DecimalValue;
			// The inverse of ReadProperties: an entered 15 is stored as 0.15.
			policy.ReductionRate = _textReduction.DecimalValue / 100m;
			// Both "none" and "own percentages" store true; the two are told apart only by whether
			// own percentages exist.
			policy.OfficeCosts = OfficeCostsChoice != EnumOfficeCosts.StandardOfficeCosts;
		}

		public override DataValidation ValidateUserInput()
		{
			var validation = new DataValidation();
			if (_textName.Text.Trim().Length == 0)
				validation.AddMessage("U heeft geen naam ingegeven.", DataValidationEnumeration.Error);
			if (_textAmount.DecimalValue < 0)
				validation.AddMessage("Het bedrag mag niet negatief zijn.", DataValidationEnumeration.Error);
			if (_textReduction.DecimalValue < 0 || _textReduction.DecimalValue > 100)
				validation.AddMessage("De korting moet tussen 0% en 100% liggen.", DataValidationEnumeration.Error);
			// Only a warning: the percentages are removed later by RemoveOwnPercentagesWhenNone,
			// and only for a policy that already exists.
			if (OfficeCostsChoice == EnumOfficeCosts.NoOfficeCosts && _policy != null && !_policy.IsNew && OwnPercentages(_policy).Count > 0)
				validation.AddMessage("Zonder kantoorkosten vervallen de eigen kantoorkostenpercentages van dit tariefbeleid.", DataValidationEnumeration.Warning);
			return validation;
		}

		/// <summary>Without office costs, the policy's own percentages go (they would apply otherwise).</summary>
		internal void RemoveOwnPercentagesWhenNone()
		{
			// New policies cannot have own percentages yet, and any other choice keeps them.
			if (OfficeCostsChoice != EnumOfficeCosts.NoOfficeCosts || _policy == null || _policy.IsNew) return;
			foreach (OfficeCostsPercentage percentage in OwnPercentages(_policy))
				OfficeCostsPercentage.Delete(percentage.Id);
		}

		private static List<OfficeCostsPercentage> OwnPercentages(FeePolicy policy)
		{
			var list = new OfficeCostsList();
			// Reads the office-cost percentages whose FeePolicyId is this policy's id.
			list.ReadList(new OfficeCostsFilter { FeePolicyId = policy.Id });
			return list;
		}
	}

	/// <summary>A tab with a grid and buttons to add, edit and delete its rows.</summary>
	internal class GridTabPanel : WizardPanel
	{
		private readonly UriosGrid _grid;
		private readonly Action _add;
		private readonly Action<Guid> _edit, _delete;

		public GridTabPanel(UriosGrid grid, Action add, Action<Guid> edit, Action<Guid> delete)
		{
			_grid = grid;
			_add = add;
			_edit = edit;
			_delete = delete;
		}

		/// <summary>
		/// The buttons and grid are created on first paint so the grid can be sized from the
		/// panel's ClientSize at that moment.
		/// </summary>
		public override void OnFirstPaint(PaintEventArgs e)
		{
			Button add = GuiMethods.CreateButton("Invoeren", 0, 0, Properties.Resources.add);
			add.Click += (sender, args) => _add();
			Button edit = GuiMethods.CreateButton("Bewerken", add.Right, 0, Properties.Resources.pencil);
			edit.Click += (sender, args) => EditSelected();
			Button delete = GuiMethods.CreateButton("Verwijderen", edit.Right, 0, _x100 + _x20, Properties.Resources.delete);
			delete.Click += (sender, args) => DeleteSelected();
			// The grid fills the space under the buttons and, anchored on all sides, grows with
			// the tab.
			_grid.SetBounds(0, add.Bottom, ClientSize.Width, ClientSize.Height - add.Bottom);
			_grid.Anchor = AllAnchorStyles();
			_grid.RowDoubleClicked += (sender, args) => EditSelected();
			Controls.AddRange(new Control[] { add, edit, delete, _grid });
		}

		private void EditSelected()
		{
			Guid id = _grid.GetSelectedRowId();
			if (id == Guid.Empty)
				MessageBox.Show("U heeft geen regel geselecteerd.");
			else
				_edit(id);
		}

		private void DeleteSelected()
		{
			ICollection<Guid> ids = _grid.GetSelectedRowIds();
			if (ids.Count == 0)
			{
				MessageBox.Show("U heeft geen regel geselecteerd.");
				return;
			}
			// One confirmation covers all selected rows; each id is then passed to the delete
			// delegate one by one.
			if (MessageBox.Show("Weet u zeker dat u de " + ids.Count + " geselecteerde regel(s) wilt verwijderen?", "Verwijderen",
				MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
			foreach (Guid id in ids)
				_delete(id);
		}
	}

	/// <summary>An hour rate of a fee policy: for all employees or one, from a start date.</summary>
	internal class HourRatePanel : WizardPanel, IRepetitiveInputPanel
	{
		private readonly Guid _feePolicyId;
		private readonly ComboBox _comboEmployee;
		private readonly FlatTextBox _textStartDate, _textFee;

		public HourRatePanel(Guid feePolicyId)
		{
			_feePolicyId = feePolicyId;
			Controls.Add(GuiMethods.CreateLabel("Medewerker", 0, 0));
			_comboEmployee = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = _x100 + _x20, Width = _x300 };
			// The first item is a text, not an Employee, and stands for a rate that applies to
			// every employee.
			_comboEmployee.Items.Add("(alle medewerkers)");
			var employees = new EmployeeList();
			employees.ReadActiveEmployees();
			_comboEmployee.Items.AddRange(employees.ToArray());
			Controls.Add(GuiMethods.CreateLabel("Ingangsdatum", 0, _lineHeight));
			_textStartDate = GuiMethods.CreateTextBox(_x100 + _x20, _lineHeight, _x100);
			_textStartDate.Type = FlatTextBoxType.Date;
			Controls.Add(GuiMethods.CreateLabel("Uurtarief", 0, 2 * _lineHeight));
			_textFee = GuiMethods.CreateTextBox(_x100 + _x20, 2 * _lineHeight, _x100);
			_textFee.Type = FlatTextBoxType.Money;
			Controls.AddRange(new Control[] { _comboEmployee, _textStartDate, _textFee });
			_enterKeyList.Add(_comboEmployee);
			_enterKeyList.Add(_textStartDate);
			_enterKeyList.Add(_textFee);
			Clean();
		}

		public override void ReadProperties(IBusinessObject obj)
		{
			if (!(obj is HourRate rate)) return;
			Employee employee = _comboEmployee.Items.OfType<Employee>().FirstOrDefault(e => e.Id == rate.EmployeeId);
			// An employee of the rate who is not among the active ones is loaded by id and added,
			// so the combo box can still show them.
			if (employee == null && rate.EmployeeId != Guid.Empty)
				_comboEmployee.Items.Add(employee = new Employee(rate.EmployeeId));
			// A rate for all employees (empty id) selects the text item at index 0.
			_comboEmployee.SelectedItem = (object)employee ?? _comboEmployee.Items[0];
			_textStartDate.DateValue = rate.StartDate;
			_textFee.DecimalValue = rate.HourFee;
		}

		public override void WriteProperties(IBusinessObject obj)
		{
			if (!(obj is HourRate rate)) return;
			// The text item is not an Employee, so it maps back to an empty id, meaning all
			// employees.
			rate.EmployeeId = (_comboEmployee.SelectedItem as Employee)?.Id ?? Guid.Empty;
			rate.StartDate = _textStartDate.DateValue;
			rate.HourFee = _textFee.DecimalValue;
		}

		public override DataValidation ValidateUserInput()
		{
			var validation = new DataValidation();
			if (Norlania.Library.Converters.NorlaniaTypeConverter.IsDateUnknown(_textStartDate.DateValue))
				validation.AddMessage("U heeft geen ingangsdatum ingevuld.", DataValidationEnumeration.Error);
			if (_textFee.DecimalValue < 0)
				validation.AddMessage("Het uurtarief mag niet negatief zijn.", DataValidationEnumeration.Error);
			return validation;
		}

		public void Clean()
		{
			_comboEmployee.SelectedIndex = 0;
			_textStartDate.DateValue = DateTime.Today;
			_textFee.Text = string.Empty;
		}

		/// <summary>
		/// Checks the panel input, writes it into a new rate for this fee policy and saves it,
		/// returning false when either the panel's or the rate's validation messages do not let it
		/// go on.
		/// </summary>
		public bool Save()
		{
			if (!ValidateUserInput().ShowMessages()) return false;
			var rate = new HourRate { FeePolicyId = _feePolicyId };
			WriteProperties(rate);
			if (!rate.Validate().ShowMessages()) return false;
			rate.Save();
			return true;
		}
	}

	internal class EnterHourRates : EnterItems
	{
		public EnterHourRates(Guid feePolicyId) : base("Uurtarieven invoeren", new HourRatePanel(feePolicyId)) { }
	}

	internal class EditHourRate : EditItem
	{
		public EditHourRate(Guid id) : this(new HourRate(id)) { }

		/// <summary>
		/// The rate is loaded once here so its FeePolicyId can be handed to the panel.
		/// </summary>
		private EditHourRate(HourRate rate)
			: base("Uurtarief bewerken", "Verwijder uurtarief", "Uurtarief", rate, new HourRatePanel(rate.FeePolicyId)) { }
	}

	/// <summary>Edit form of a fee policy: its data, its hour rates and its own office-cost percentages.</summary>
	internal class EditFeePolicy
	{
		private readonly EditForm _editForm = new EditForm();

		public EditFeePolicy(Guid id)
		{
			var policy = new FeePolicy(id);
			var panel = new FeePolicyPanel();
			_editForm.Caption = "Tariefbeleid bewerken";
			_editForm.CaptionColor = Global.NeutralColor;
			_editForm.CaptionDeleteButton = "Verwijder tariefbeleid";
			_editForm.BusinessObject = policy;
			_editForm.AddTab("Tariefbeleid", panel);
			var rates = new HourRateGrid { Name = "FeePolicyHourRateGrid" };
			// The hour-rate grid is filled from the policy object, the office-cost grid below from
			// its id.
			rates.Requery(policy);
			_editForm.AddTab("Uurtarieven", new GridTabPanel(rates, () => new EnterHourRates(id).Show(), rateId => new EditHourRate(rateId).Show(),
				rateId => new HourRate(rateId).Delete()));
			var costs = new OfficeCostsGrid { Name = "FeePolicyOfficeCostsGrid" };
			costs.Requery(id);
			// Any office-cost change refreshes this grid, including percentages added or edited in
			// their own forms.
			Norlania.DataAccess.AbstractClasses.DataChangedEventHandler onOfficeCostsChanged = (sender, e) => costs.Requery(id);
			UriosCommon.BusinessLayer.DataChangedEventListener.Instance.OfficeCostsChanged += onOfficeCostsChanged;
			// Removing the handler on Disposed stops the shared listener from requerying a grid of
			// a closed form.
			_editForm.Disposed += (sender, e) => UriosCommon.BusinessLayer.DataChangedEventListener.Instance.OfficeCostsChanged -= onOfficeCostsChanged;
			_editForm.AddTab("Kantoorkosten", new GridTabPanel(costs, () => new AddOfficeCostsPercentages(id).Show(),
				costsId => new EditOfficeCostsPercentage(costsId).Show(), OfficeCostsPercentage.Delete));
			_editForm.FormClosed += (sender, e) =>
			{
				// Deleting only on an OK close lets a cancelled edit keep the own percentages.
				if (_editForm.DialogResult == DialogResult.OK)
					panel.RemoveOwnPercentagesWhenNone();
			};
		}

		public void Show()
		{
			GuiMethods.ShowForm(_editForm);
		}
	}

	/// <summary>Makes a new fee policy: its data first, then (for hour fees) it opens for its rates and office costs.</summary>
	internal class NewFeePolicyWizard
	{
		public void StartWizard()
		{
			var policy = new FeePolicy();
			var editForm = new EditForm
			{
				Caption = "Nieuw tariefbeleid",
				CaptionColor = Global.NeutralColor,
				BusinessObject = policy,
			};
			editForm.AddTab("Tariefbeleid", new FeePolicyPanel());
			editForm.FormClosed += (sender, e) =>
			{
				// The policy object is the one the edit form worked on, so its Id is read only
				// after the form has closed.
				if (editForm.DialogResult == DialogResult.OK && (policy.BillsHours || policy.OfficeCosts))
					new EditFeePolicy(policy.Id).Show();
			};
			GuiMethods.ShowForm(editForm);
		}
	}
}
