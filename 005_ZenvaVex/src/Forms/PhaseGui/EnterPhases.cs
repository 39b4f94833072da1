/*
 * Shows a repeated-entry form that uses a phase panel, then clears that panel's name box once the
 * show call returns.
 */
using Norlania.GUI;

namespace ZenvaVex.Forms.PhaseGui
{
	internal class EnterPhases
	{
		private RepetitiveInputForm _inputForm;

		public EnterPhases()
		{
			_inputForm = new RepetitiveInputForm();
			_inputForm.Panel = new PhasePanel();
			_inputForm.Caption = "Fasen invoeren";
			_inputForm.CaptionColor = Global.NeutralColor;
		}

		public void Show()
		{
			GuiMethods.ShowForm(_inputForm);
			((IRepetitiveInputPanel)_inputForm.Panel).Clean();
		}
	}
}
