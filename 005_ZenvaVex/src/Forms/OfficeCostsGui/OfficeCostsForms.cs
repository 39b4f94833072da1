/*
 * Entry and editing of office-cost percentages. The panel shows the percentage as a percent but
 * stores it on `OfficeCostsPercentage` as a fraction. `Save` writes into a new object with the
 * panel's fee policy id each time. The add form maps a null fee policy to `Guid.Empty`; the edit
 * form loads the record by id and reuses its `FeePolicyId`.
 */
using System;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.OfficeCostsGui
{
	/// <summary>An office-cost percentage from a start date, of the office or of one fee policy.</summary>
	internal class OfficeCostsPercentagePanel : WizardPanel, IRepetitiveInputPanel
	{
		private readonly FlatTextBox _textStartDate;
		private readonly FlatTextBox _textPercentage;
		/// <summary>
		/// `Guid.Empty` for the office's own percentages, otherwise the fee policy they belong to.
		/// </summary>
		private readonly Guid _feePolicyId;

		public OfficeCostsPercentagePanel(Guid feePolicyId)
		{
			_feePolicyId = feePolicyId;
			Controls.Add(GuiMethods.CreateLabel("Ingangsdatum", 0, 0));
			_textStartDate = GuiMethods.CreateTextBox(_x100 + _x20, 0, _x100);
			_textStartDate.Type = FlatTextBoxType.Date;
			Controls.Add(GuiMethods.CreateLabel("Percentage", 0, _lineHeight));
			_textPercentage = GuiMethods.CreateTextBox(_x100 + _x20, _lineHeight, _x75);
			_textPercentage.Type = FlatTextBoxType.TwoDecimals;
			Controls.Add(GuiMethods.CreateLabel("%", _textPercentage.Right + _x5, _lineHeight));
			Controls.Add(_textStartDate);
			Controls.Add(_textPercentage);
			_enterKeyList.Add(_textStartDate);
			_enterKeyList.Add(_textPercentage);
			Clean();
		}

		public override void ReadProperties(IBusinessObject obj)
		{
			// Objects of any other type are ignored.
			if (!(obj is OfficeCostsPercentage costs)) return;
			_textStartDate.DateValue = costs.StartDate;
			// Example: a stored 0.125 shows as 12.50.
			_textPercentage.DecimalValue = costs.Percentage * 100m;
		}

		public override void WriteProperties(IBusinessObject obj)
		{
			if (!(obj is OfficeCostsPercentage costs)) return;
			costs.StartDate = _textStartDate.DateValue;
			// Example: 12.5 entered is stored as 0.125.
			costs.Percentage = _textPercentage.DecimalValue / 100m;
		}

		public void Clean()
		{
			_textStartDate.DateValue = DateTime.Today;
			// The percentage is emptied rather than set to 0, so each entry needs a typed value.
			_textPercentage.Text = string.Empty;
		}

		public bool Save()
		{
			// Every `Save` builds a new object, so repeated entries create separate records.
			var costs = new OfficeCostsPercentage { FeePolicyId = _feePolicyId };
			WriteProperties(costs);
			// When this check fails, `Save` returns false and nothing is saved.
			if (!costs.Validate().ShowMessages()) return false;
			costs.Save();
			return true;
		}
	}

	/// <summary>Entry of office-cost percentages: the office's defaults (null) or those of a fee policy.</summary>
	internal class AddOfficeCostsPercentages : EnterItems
	{
		public AddOfficeCostsPercentages(Guid? feePolicyId)
			: base("Kantoorkostenpercentages invoeren", new OfficeCostsPercentagePanel(feePolicyId ?? Guid.Empty)) { }
	}

	internal class EditOfficeCostsPercentage : EditItem
	{
		public EditOfficeCostsPercentage(Guid id)
			: this(new OfficeCostsPercentage(id)) { }

		private EditOfficeCostsPercentage(OfficeCostsPercentage costs)
			: base("Kantoorkostenpercentage bewerken", "Verwijder percentage", "Kantoorkosten", costs, new OfficeCostsPercentagePanel(costs.FeePolicyId)) { }
	}
}
