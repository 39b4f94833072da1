/*
 * Sets up a repeated-entry form for disbursement abbreviations around one
 * DisbursementAbbreviationPanel.
 */
namespace ZenvaVex.Forms.DisbursementAbbreviationGui
{
	/// <summary>
	/// Enter disbursement abbreviations form.
	/// </summary>
    internal class EnterDisbursementAbbreviations
	{
		#region Private fields
		private RepetitiveInputForm _inputForm;
		#endregion
		
		#region Constructors
        public EnterDisbursementAbbreviations()
		{
			this._inputForm = new RepetitiveInputForm();
            this._inputForm.Panel = new DisbursementAbbreviationPanel();
            this._inputForm.Caption = "Afkortingen voor verschotten invoeren";
			this._inputForm.CaptionColor = Global.DisbursementColor;
		}
		#endregion
		
		#region Public methods
		public void Show()
		{
			// After ShowForm returns, the panel's boxes are emptied. The cast holds because
			// DisbursementAbbreviationPanel implements IRepetitiveInputPanel.
			GuiMethods.ShowForm(this._inputForm);
            ((IRepetitiveInputPanel)this._inputForm.Panel).Clean();
        }
		#endregion
	}
}
