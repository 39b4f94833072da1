/*
 * A tab panel with two text boxes that shows and stores an employee's VAT number and trade
 * register number. ReadProperties and WriteProperties ignore any object that is not an Employee,
 * and the values are trimmed when they are written back.
 */
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.EmployeeGui
{
	/// <summary>
	/// Tab "Ondernemer": the VAT and trade register number of an employee who bills as an
	/// independent entrepreneur (office structure Zelfstandige).
	/// </summary>
	internal class CompanyInfoPanel : WizardPanel
	{
		private readonly FlatTextBox _textVatNumber;
		private readonly FlatTextBox _textTradeRegisterNumber;

		public CompanyInfoPanel()
		{
			// The boxes start at a fixed DPI-scaled column of 130, so the labels have room on the
			// left.
			int left = DpiAwareX(130);
			Label labelVat = GuiMethods.CreateLabel("Btw-nummer", 0, 0);
			_textVatNumber = GuiMethods.CreateTextBox(left, 0, _x200);
			Label labelKvk = GuiMethods.CreateLabel("KvK-nummer", 0, _lineHeight);
			_textTradeRegisterNumber = GuiMethods.CreateTextBox(left, _lineHeight, _x200);
			Controls.AddRange(new Control[] { labelVat, _textVatNumber, labelKvk, _textTradeRegisterNumber });
			// Enter moves from the VAT number to the trade register number.
			_enterKeyList.Add(_textVatNumber);
			_enterKeyList.Add(_textTradeRegisterNumber);
		}

		public override void ReadProperties(IBusinessObject obj)
		{
			// A non-Employee object leaves the boxes unchanged.
			if (!(obj is Employee employee)) return;
			_textVatNumber.Text = employee.VatNumber;
			_textTradeRegisterNumber.Text = employee.TradeRegisterNumber;
		}

		public override void WriteProperties(IBusinessObject obj)
		{
			if (!(obj is Employee employee)) return;
			// Text made only of spaces is stored as an empty string.
			employee.VatNumber = _textVatNumber.Text.Trim();
			employee.TradeRegisterNumber = _textTradeRegisterNumber.Text.Trim();
		}
	}
}
