using System;
using System.Windows.Forms;
using Norlania.GUI;
using ZenvaVex.Properties;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.InvoiceGui
{
    // ----------------------------------------------------------------------------
    /// <summary>
    /// iui panel waarmee uurtarief en verschotprijs kunnen worden ingegeven
    /// </summary>
    internal class HourFeePanel : InvoicePanel
    {
        /// <summary>
        /// Route level pushed by this panel; all inputs below are stored under it.
        /// </summary>
        private const uint LevelHourFeePanel = 28672u;

        // ------------------------------------------------------------------------
        public override string Caption
        {
            get
            {
                return "Honorarium declareren";
            }
        }

        // ------------------------------------------------------------------------
        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            // Left edge shared by every input column and by the Next button.
            int pos = DpiAwareX(220);

            _enterKeyList = new EnterControlList();

            int lineTop = _lineHeight;

            Label labelInvoiceEnd = GuiMethods.CreateLabel("Tijdregels declareren tot en met", _leftMargin, lineTop);
            _textPeriodEnd = GuiMethods.CreateTextBox(pos, lineTop, _x200);
            _textPeriodEnd.Type = FlatTextBoxType.Date;
            // Each new end date recalculates the fee and the reduction.
            _textPeriodEnd.ValueChanged += OnPeriodEndValueChanged;
            Controls.Add(labelInvoiceEnd);
            Controls.Add(_textPeriodEnd);
            _enterKeyList.Add(_textPeriodEnd);

            lineTop += _lineHeight;

            Label labelSalary = GuiMethods.CreateLabel("Honorarium", _leftMargin, lineTop);
            Controls.Add(labelSalary);
            _textSalary = GuiMethods.CreateTextBox(pos, lineTop, _x100);
            // The fee is calculated from the time entries, not typed in; only the reduction can be
            // edited.
            _textSalary.ReadOnly = true;
            _textSalary.Type = FlatTextBoxType.Decimal;
            Controls.Add(_textSalary);
            lineTop += _lineHeight;

            Label labelReduction = GuiMethods.CreateLabel("Reductie", _leftMargin, lineTop);
            _textReduction = GuiMethods.CreateTextBox(pos, lineTop, _x100);
            _textReduction.Type = FlatTextBoxType.Decimal;
            Controls.Add(labelReduction);
            Controls.Add(_textReduction);
            _enterKeyList.Add(_textReduction);

            lineTop += _lineHeight;

            Label labelDisbursements = GuiMethods.CreateLabel("Verschotten declareren", _leftMargin, lineTop);
            Controls.Add(labelDisbursements);
            _checkDisbursements = GuiMethods.CreateCheckBox("ja", pos, lineTop, _x100, _y20);
            _checkDisbursements.Checked = true;
            Controls.Add(_checkDisbursements);

            lineTop += _lineHeight;

            _applyRetainer = new SettleRetainerPanel();
            _applyRetainer.Top = lineTop;
            _applyRetainer.Left = _leftMargin;
            Controls.Add(_applyRetainer);
            lineTop += _applyRetainer.Height + _y5;

            // Adds two blank lines of space before the Next button.
            lineTop += 2 * _lineHeight;

            Button buttonNext = GuiMethods.CreateButton("Volgende", pos, lineTop, 200, Resources.arrow_right);
            buttonNext.BackColor = NorlaniaColors.OkGreen;
            buttonNext.Click += OnNextClick;
            Controls.Add(buttonNext);

            // The end date defaults to the invoice date, but is never later than today: an invoice
            // date of next week gives today.
            DateTime periodEnd = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.InvoiceDate, DateTime.Today);
            if (periodEnd < DateTime.Today) {
                // Setting DateValue here fires OnPeriodEndValueChanged, and _textSalary already
                // exists at this point, so the fee is filled at once.
                _textPeriodEnd.DateValue = periodEnd;
            } else {
                _textPeriodEnd.DateValue = DateTime.Today;
            }
        }

        // --------------------------------------------------------------------------
        private void OnPeriodEndValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Guards against a value change that fires before the fee box exists.
            if (_textSalary == null) {
                return;
            }

            var clientBillingInformation = _session.GetTypedValue<ClientBillingInformation>(InvoiceWizardSession.SessionKeys.ClientWithCase);

            // A missing lawyer or company id is passed as Guid.Empty.
            Guid userId = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.LawyerId, Guid.Empty);
            Guid companyId = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.CompanyId, Guid.Empty);

            _textSalary.DecimalValue = InvoiceLogic.CalculateNetSalaryToBill(_textPeriodEnd.DateValue, userId, companyId, clientBillingInformation.ClientId, clientBillingInformation.CaseId);

            if (clientBillingInformation.UseSeparateCase) {
                var feePolicy = new FeePolicy(clientBillingInformation.Case.FeePolicyId);
                // For a separate case the reduction is proposed as fee times the policy rate, for
                // example 1000 × 0.1 gives 100; otherwise it is zero. The user may overwrite it.
                _textReduction.DecimalValue = _textSalary.DecimalValue*feePolicy.ReductionRate;
            } else {
                _textReduction.DecimalValue = decimal.Zero;
            }
        }

        // ------------------------------------------------------------------------
        protected override void OnNextClick(object sender, EventArgs e)
        {
            // The calculated fee itself is not stored, only the end date and the reduction.
            _session.AddToRoute(LevelHourFeePanel);
            _session.AddUserInput(LevelHourFeePanel, InvoiceWizardSession.SessionKeys.PeriodEnd, _textPeriodEnd.DateValue);
            _session.AddUserInput(LevelHourFeePanel, InvoiceWizardSession.SessionKeys.Reduction, _textReduction.DecimalValue);
            _session.AddUserInput(LevelHourFeePanel, InvoiceWizardSession.SessionKeys.Disbursements, _checkDisbursements.Checked);
            _session.AddUserInput(LevelHourFeePanel, InvoiceWizardSession.SessionKeys.ApplyRetainer, _applyRetainer.Value);
            RaiseOkClickedEvent(sender, e);
        }

        FlatTextBox _textPeriodEnd;
        FlatTextBox _textSalary;
        FlatTextBox _textReduction;
        CheckBox _checkDisbursements;
        SettleRetainerPanel _applyRetainer;
    }
}
