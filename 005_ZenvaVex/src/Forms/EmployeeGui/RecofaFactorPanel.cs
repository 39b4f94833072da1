/*
 * Entry panel for a single factor record holding a start date and a decimal factor. It serves
 * editing of an existing record through ReadProperties and WriteProperties, and repeated entry of
 * new records through Clean and Save.
 */
using System;
using System.Windows.Forms;
using Norlania.GUI;
using Norlania.BusinessLogic;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.EmployeeGui
{
	internal class RecofaFactorPanel : WizardPanel, IRepetitiveInputPanel
	{
		/// <summary>
		/// Owner assigned to records created by Save. Callers set it through EmployeeId before
		/// saving, since WriteProperties copies only the date and the factor.
		/// </summary>
		private Guid _employeeId;

		private FlatTextBox _textStartDate;
		private FlatTextBox _textFactor;

		public RecofaFactorPanel()
		{
			// Starts one line down, leaving the first row empty.
			int top = _lineHeight;

			_enterKeyList = new EnterControlList();

			Label labelStartDate = GuiMethods.CreateLabel("Ingangsdatum", 0, top);
			_textStartDate = GuiMethods.CreateTextBox(DpiAwareX(150), top, _x130);
			_textStartDate.Type = FlatTextBoxType.Date;
			_enterKeyList.Add(_textStartDate);
			Controls.Add(labelStartDate);
			Controls.Add(_textStartDate);

			top += _lineHeight;

			Label labelBoundaryDebtAmount = GuiMethods.CreateLabel("Factor", 0, top);
			_textFactor = GuiMethods.CreateTextBox(DpiAwareX(150), top, _x130);
			_textFactor.Type = FlatTextBoxType.Decimal;
			_enterKeyList.Add(_textFactor);
			Controls.Add(labelBoundaryDebtAmount);
			Controls.Add(_textFactor);

		}

		public override void ReadProperties(IBusinessObject obj)
		{
			RecofaFactor recofaFactor = obj as RecofaFactor;
			_textFactor.DecimalValue = recofaFactor.Factor;
			_textStartDate.DateValue = recofaFactor.StartDate;

		}

		public override void WriteProperties(IBusinessObject obj)
		{
			(obj as RecofaFactor).Factor = _textFactor.DecimalValue;
			(obj as RecofaFactor).StartDate = _textStartDate.DateValue;

		}

		public void Clean()
		{
			_textFactor.Text = String.Empty;
			_textStartDate.Text = String.Empty;
		}

		public bool Save()
		{
			// Builds a fresh record on each call, so Save never updates an existing one. The
			// record is stored only when ShowMessages on its validation result returns true.
			RecofaFactor data = new RecofaFactor();
			data.EmployeeId = _employeeId;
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

		public Guid EmployeeId
		{
			get { return _employeeId; }
			set { _employeeId = value; }
		}
	}
}
