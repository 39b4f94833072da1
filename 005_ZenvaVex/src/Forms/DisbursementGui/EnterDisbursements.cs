namespace ZenvaVex.Forms.DisbursementGui
{
    /// <summary>Entering disbursements one after another (details and labels); the panel keeps what the repeat keys bring back.</summary>
    internal class EnterDisbursements
    {
        private readonly RepetitiveInputForm _inputForm;

        public EnterDisbursements()
        {
            _inputForm = new RepetitiveInputForm();
            _inputForm.Height += _inputForm.DpiAwareY(60);
            _inputForm.Panel = new DisbursementMainPanel();
            _inputForm.Caption = "Verschotten invoeren";
            _inputForm.CaptionColor = Global.DisbursementColor;
        }

        public void Show() => GuiMethods.ShowForm(_inputForm);
    }
}
