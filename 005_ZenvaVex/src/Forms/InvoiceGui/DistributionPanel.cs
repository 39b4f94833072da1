using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;


namespace ZenvaVex.Forms.InvoiceGui
{
	/// <summary>
	/// This class extends the WizardPanel class by enabling input form the user.
	/// </summary>
	internal class DistributionPanel : WizardPanel
	{
		private FinalInvoice _invoice;
		private List<FixedTurnover> _fixedTurnoversList;
		private readonly List<IDictionary<Guid, decimal>> _distributionsList = new List<IDictionary<Guid, decimal>>();

		private List<DistributionControlsItem> _distributionControlsList;


		/// <summary>
		/// Creates the controls.
		/// </summary>
		protected override void OnCreateControl()
		{
			base.OnCreateControl();

			// Create the scrollable panel.
			var scrollPanel = new NorlaniaScrollablePanel { Top = 0, Dock = DockStyle.Fill };
			int row = 0, columnLeft = 0, columnRight = 1;
            var table = new TableLayoutPanel
            {
                Width = ClientSize.Width - _x20,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                ColumnCount = 2,
                GrowStyle = TableLayoutPanelGrowStyle.AddRows,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly
            };

            var employeeList = new EmployeeList();
			employeeList.ReadActiveEmployees();
			IEnumerator<Employee> employeeEnumerator = employeeList.GetEnumerator();

			// The turnover list must be loaded before the loop, because the loop count and amounts
			// come from it.
			PrepareDistributionsList();

			// Create the DistributionControlsItems
			_distributionControlsList = new List<DistributionControlsItem>(_distributionsList.Count);

			// Iterete over the fixedturnovers to create the list of these items.
			for(var i = 0; i < _fixedTurnoversList.Count; i++)
			{
				// Reset MoveNext() to the beginning
				employeeEnumerator.Reset();

				// Each turnover line gets one item holding its own employee controls, so the
				// arrays are sized to the active employee count and index j links label, text box
				// and employee id.
				var item = new DistributionControlsItem
				{ 
					DistributionId = _fixedTurnoversList[i].Id,
					Amount = _fixedTurnoversList[i].Amount,
					IsCredit = _fixedTurnoversList[i].Amount < 0,
					LabelEmployeeArray = new Label[employeeList.Count],
					TextEmployeeAmountArray = new FlatTextBox[employeeList.Count],
					EmployeeIdArray = new Guid[employeeList.Count]
				};
				var currentDistribution = _fixedTurnoversList[i].GetDistribution();

				// Create turnover row
				var localLabelTurnoverDescription = GuiMethods.CreateLabel(
					InvoiceLogic.SubstituteVariables(_invoice, _fixedTurnoversList[i].Description), 0, 0);
				item.LabelTurnoverDescription = localLabelTurnoverDescription;
				var localLabelTurnoverAmount = GuiMethods.CreateLabel(
					GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(_fixedTurnoversList[i].Amount), 0, 0);
				item.LabelTurnoverAmount = localLabelTurnoverAmount;
				table.Controls.Add(localLabelTurnoverDescription, columnLeft, row);
				table.Controls.Add(localLabelTurnoverAmount, columnRight, row);
				row++;

				// Create teh 'Still to distribute' fields
				var localLabelStillToDistribute = GuiMethods.CreateLabel("Nog te verdelen", 0, 0);
                item.LabelStillToDistributeAmount = GuiMethods.CreateLabel("", 0, 0);
				table.Controls.Add(localLabelStillToDistribute, columnLeft, row);
				table.Controls.Add(item.LabelStillToDistributeAmount, columnRight, row);
				row++;

				for(var j = 0; j < employeeList.Count; j++)
				{
					// If the enumerator yields fewer employees than Count, the loop stops early
					// and the remaining array slots stay null.
					if(!employeeEnumerator.MoveNext())
						break;
					
                    item.LabelEmployeeArray[j] = GuiMethods.CreateLabel(employeeEnumerator.Current.FullName, 0, 0);
					item.TextEmployeeAmountArray[j] = GuiMethods.CreateTextBox(0, 0, _x100);
					item.TextEmployeeAmountArray[j].Type = FlatTextBoxType.Decimal;
					// Employees missing from the stored distribution start at zero, so a newly
					// active lawyer shows 0 rather than failing the lookup.
					item.TextEmployeeAmountArray[j].Value = GetEmployeeAmount(currentDistribution, employeeEnumerator.Current.Id);
					// Any edit refreshes the remaining amount of every turnover line, not only the
					// edited one.
					item.TextEmployeeAmountArray[j].ValueChanged += OnEmployeeAmountChanged;
					item.EmployeeIdArray[j] = employeeEnumerator.Current.Id;
					table.Controls.Add(item.LabelEmployeeArray[j], columnLeft, row);
					table.Controls.Add(item.TextEmployeeAmountArray[j], columnRight, row);
					row++;
				}
				// Set after the employee boxes are filled, because the remaining amount is
				// computed from their values.
				item.LabelStillToDistributeAmount.Text = GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(item.StillToDistribute);
				_distributionControlsList.Add(item);
				// The extra increment leaves an empty row between turnover lines; it still gets a
				// fixed-height row style below.
				row++;
			}
			// Make the rows the standard height.
			for (var i = 0; i < row; i++)
			{
				// One absolute-height style per used row, including the blank separator rows, so
				// all rows share the standard line height.
				table.RowStyles.Add(new RowStyle { SizeType = SizeType.Absolute, Height = _lineHeight });
			}
			
			scrollPanel.AddControl(table);
			Controls.Add(scrollPanel);
		}

		private void PrepareDistributionsList()
		{
			// Requires ReadProperties to have run first; otherwise _invoice is null here.
			_fixedTurnoversList = _invoice.GetAllFixedTurnovers().ToList();
		}

		private decimal GetEmployeeAmount(IDictionary<Guid, decimal> distribution, Guid employeeId)
		{
			if (!distribution.ContainsKey(employeeId))
				return decimal.Zero;
			return distribution[employeeId];
		}
		#region Implementation of IBusinessObjectPanel

		/// <summary>
		/// Reads the properties of the given object and places the data in the controls of the panel. It is expected
		/// that this method is the reverse of the WriteProperties() method.
		/// </summary>
		/// <param name="obj">The BusinessObject that needs to be read.</param>
		/// <exception cref="ArgumentNullException">When the obj is null.</exception>
		public override void ReadProperties(IBusinessObject obj)
		{
			// A non-FinalInvoice object also ends up null here and is rejected by the same check.
			_invoice = obj as FinalInvoice;

			if (_invoice == null)
				throw new ArgumentNullException("obj", "The object to edit is null or not a Invoice.");
		}

		private void OnEmployeeAmountChanged(object sender, ValueChangedEventArgs e)
		{
			RefreshValues();
		}

		private void RefreshValues()
		{
			foreach (var items in _distributionControlsList)
			{
				items.LabelStillToDistributeAmount.Text = GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(items.StillToDistribute);
			}
		}
		/// <summary>
		/// Writes the properties of the forms to the business object. It is expected
		/// that this method is the reverse of the ReadProperties() method.
		/// </summary>
		/// <param name="obj">The BusinessObject to write the properties to.</param>
		public override void WriteProperties(IBusinessObject obj)
		{
			foreach (var distributionControlsItem in _distributionControlsList)
			{
				// Items are matched back by turnover id; an item whose turnover is no longer in
				// the list is skipped and nothing is saved for it.
				var turnover = _fixedTurnoversList.FirstOrDefault(x => x.Id == distributionControlsItem.DistributionId);
				if (turnover != null)
				{
					// Update the dict
					var dict = new Dictionary<Guid, decimal>(distributionControlsItem.EmployeeIdArray.Length);
					for (var j = 0; j < distributionControlsItem.EmployeeIdArray.Length; j++)
						dict.Add(distributionControlsItem.EmployeeIdArray[j], distributionControlsItem.TextEmployeeAmountArray[j].DecimalValue);

					turnover.SetDistribution(dict);
					// Each turnover is saved on its own, so a failure partway leaves earlier lines
					// saved.
					turnover.Save();
				}
			}
		}
		#endregion

		/// <summary>
		/// Used to validate the user input in the controls designed for the entering of the properties.
		/// </summary>
		/// <returns>Returns zero if there are no validation errors.</returns>
		public override DataValidation ValidateUserInput()
		{
			var validationResult = new DataValidation();

			// Iterate over the distribution controls (should be identical to the fixedturnover list, but you nerver know).
			foreach (var distributionControlsItem in _distributionControlsList)
			{
				// Create text that is used in all messages.
				var creditText = "Deze omzetregel " + distributionControlsItem.LabelTurnoverDescription.Text;
				creditText += " betreft een " + (distributionControlsItem.IsCredit ? "negatief" : "positief") + " bedrag. " + Environment.NewLine;
				creditText += "De verdeling over de verschillende advocaten moeten ook ";
				creditText += (distributionControlsItem.IsCredit ? "negatieve" : "positieve") + " bedragen bevatten.";

				// Check if all values are positive or negative.
				foreach (var employeeValue in distributionControlsItem.TextEmployeeAmountArray)
				{
					var value = employeeValue.DecimalValue;
					// Zero is allowed for both signs; only an amount of the opposite sign is
					// reported, once per offending box.
					if ((!distributionControlsItem.IsCredit && value < 0 || distributionControlsItem.IsCredit && value > 0))
					{
						validationResult.AddMessage("Het bedrag " + GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(value) +
							" is niet geldig." + Environment.NewLine + creditText, DataValidationEnumeration.Error);
					}
				}

				// Check if there is nothing remaining to distribute.
				var stillToDistribute = distributionControlsItem.StillToDistribute;
				// The remaining amount is rounded to cents, so for example 100.00 split as 33.333,
				// 33.333 and 33.334 passes.
				if (stillToDistribute != decimal.Zero)
				{
					validationResult.AddMessage(
						"De omzet " + distributionControlsItem.LabelTurnoverDescription.Text + " is niet correct verdeeld. " +
						Environment.NewLine + "Het nog te verdelen bedrag is " + GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(stillToDistribute) + "." +
						Environment.NewLine + "Zorg dat het \"Nog te verdelen\" bedrag 0 is.", DataValidationEnumeration.Error);
				}
			}
			return validationResult;
		}

		private sealed class DistributionControlsItem
		{ 
			/// <summary>Identification of the FixedTurnover</summary>
			public Guid DistributionId;
			public decimal Amount;
			public Label LabelTurnoverDescription;
			public Label LabelTurnoverAmount;
			public Label LabelStillToDistributeAmount;
			public bool IsCredit;
			public Label[] LabelEmployeeArray;
            public FlatTextBox[] TextEmployeeAmountArray;
			public Guid[] EmployeeIdArray;
			public decimal StillToDistribute
			{
				get
				{
					// Example: amount 100.00 with entries 60.00 and 39.99 leaves 0.01 still to
					// distribute.
					var still = Amount;
					for (var j = 0; j < TextEmployeeAmountArray.Length; j++)
					{
						still -= TextEmployeeAmountArray[j].DecimalValue;
					}
					// Make the value a money value to avoid rounding issues.
					return Math.Round(still, 2);
				}
			}
		}
	}
}
