using System;
using System.Windows.Forms;
using Norlania.GUI;
using ZenvaVex.Properties;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Forms.InvoiceGui
{
    // ----------------------------------------------------------------------------
    /// <summary>
    /// iui panel waarmee de vaste prijs kan worden ingegeven
    /// </summary>
    internal class FixedPricePanel : InvoicePanel
    {
        /// <summary>
        /// If the session's Level3 holds this value the panel was reached from a case, which
        /// switches the next level, hides the incl/excl option and stores a plain fixed price.
        /// </summary>
        private const uint LevelFixedPriceFromCase = 4194304u;
        private const uint LevelFixedPriceFromCasePanel = 36864u;
        private const uint LevelFixedPricePanel = 40960u;

        public FixedPricePanel()
        {}

        // ------------------------------------------------------------------------
        public override string Caption
        {
            get
            {
                return "Vaste prijs declareren";
            }
        }

        // ------------------------------------------------------------------------
        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            _enterKeyList = new EnterControlList();

            int lineTop = _lineHeight;

            // The wizard must have stored ClientWithCase before this panel is created; _c is taken
            // from it.
            var clientBillingInformation = _session.GetTypedValue<ClientBillingInformation>(InvoiceWizardSession.SessionKeys.ClientWithCase);
            _c = clientBillingInformation.Case;

            _textSalary = GuiMethods.CreateTextBox(_x200, lineTop, _x100);
            _textSalary.Type = FlatTextBoxType.Decimal;

            Label labelSalary;
            if (_c.CaseType == CaseType.Proces) {
                // Bij processen kan geen declaratie worden gemaakt op het zaak-declaratieschema maar moet het zaak-honorariumschema worden gebruikt,
                //indien het salaris met vaste prijs zou worden gedeclareerd dan bevat de declaratie het vaste bedrag plus een extra vast bedrag als gevolg van
                //het honorarium schema waarop het bedrag uit het zaak-declaratieschema wordt opgeteld. Dit is derhalve altijd het honorarium van de procesvoerende advocaat
                labelSalary = GuiMethods.CreateLabel("Honorarium procesadvocaat", _leftMargin, lineTop);
            } else {
                labelSalary = GuiMethods.CreateLabel(_c.FeePolicy.Type.AmountLabel, _leftMargin, lineTop);
            }
            // Prefills the amount with the billable fixed fee of the case for this client.
            _textSalary.DecimalValue = _c.GetBillableFixedFeeForClient(clientBillingInformation.ClientId);
            Controls.Add(labelSalary);
            Controls.Add(_textSalary);
            _enterKeyList.Add(_textSalary);

            lineTop += _lineHeight;

            // The inclusive/exclusive choice is offered only outside the from-case route and only
            // for a fixed-price fee policy; otherwise its radio buttons stay null.
            if (_session.Level3 != LevelFixedPriceFromCase && _c.FeePolicy.Type == FeePolicyType.FixedPrice)
            {
                _panelInclusiveOrExclusive = CreateInclusiveOrExclusiveOptionPanel(lineTop);
                Controls.Add(_panelInclusiveOrExclusive);
                lineTop += _panelInclusiveOrExclusive.Height;
            }
            // The VAT choice exists only for Dutch VAT; otherwise _radioVat19 stays null and no
            // VatPercentage is stored.
            if (Vat.VatNetherlands) {
                var panelVatRate = new Panel();
                panelVatRate.Top = lineTop;
                panelVatRate.Width = _x400;
                panelVatRate.Height = _lineHeight;
                Label labelVatRate = GuiMethods.CreateLabel("Btw-tarief", 0, 0);
                _radioVat19 = GuiMethods.CreateRadioButton("19%", _x200, 0, _x100);
                _radioVat21 = GuiMethods.CreateRadioButton("21%", _x300, 0, _x100);

                panelVatRate.Controls.Add(labelVatRate);
                panelVatRate.Controls.Add(_radioVat19);
                panelVatRate.Controls.Add(_radioVat21);
                
                // vat-rate
                if (Vat.IsOldDefaultRate(Vat.GetDefaultRate(_session.GetTypedValue<DateTime>(InvoiceWizardSession.SessionKeys.InvoiceDate)))) {
                    _radioVat19.Checked = true;
                } else {
                    _radioVat21.Checked = true;
                }
                Controls.Add(panelVatRate);
                lineTop += _lineHeight;
            }

            Label labelDisbursements = GuiMethods.CreateLabel("Verschotten declareren", 0, lineTop);
            _checkDisbursements = GuiMethods.CreateCheckBox("ja", _x200, lineTop, _x200, _y20);
            _checkDisbursements.Checked = true;
            Controls.Add(labelDisbursements);
            Controls.Add(_checkDisbursements);
            _enterKeyList.Add(_checkDisbursements);

            lineTop += _lineHeight;

            _applyRetainer = new SettleRetainerPanel();
            _applyRetainer.ValueColumnLeft = _x200;
            _applyRetainer.Top = lineTop;
            Controls.Add(_applyRetainer);
            lineTop += _applyRetainer.Height + _y5;

            lineTop += _lineHeight;

            Button buttonNext = GuiMethods.CreateButton("Volgende", _x200, lineTop, _x200, Resources.arrow_right);
            buttonNext.BackColor = NorlaniaColors.OkGreen;
            buttonNext.Click += OnNextClick;
            Controls.Add(buttonNext);
        }

        private Panel CreateInclusiveOrExclusiveOptionPanel(int y)
        {
            var panel = new Panel { Top = y, Width = _x600, Height = 2 * _lineHeight };
            Label labelInclBtwKantoorkosten = GuiMethods.CreateLabel("Btw en/of kantoorkosten", 0, 0);
            _radioExclVatAndOfficeExpenses = GuiMethods.CreateRadioButton("bedrag is exclusief btw en/of kantoorkosten", _x200, 0, _x400);
            _radioExclVatAndOfficeExpenses.Checked = true;
            _radioInclVatAndOfficeExpenses = GuiMethods.CreateRadioButton("bedrag is inclusief btw en/of kantoorkosten", _x200,
                _lineHeight, _x400);
            panel.Controls.Add(labelInclBtwKantoorkosten);
            panel.Controls.Add(_radioExclVatAndOfficeExpenses);
            panel.Controls.Add(_radioInclVatAndOfficeExpenses);

            return panel;
        }

        // ------------------------------------------------------------------------
        protected override void OnNextClick(object sender, EventArgs e)
        {
            // Zero and negative amounts are rejected before the route is touched, so a failed
            // check leaves the session unchanged.
            if (_textSalary.DecimalValue == decimal.Zero) {
                MessageBox.Show("U heeft geen bedrag ingevoerd.");
                return;
            }

            if (_textSalary.DecimalValue < decimal.Zero) {
                MessageBox.Show("Het bedrag kan niet negatief zijn.");
                return;
            }

            uint level3;

            // Both the route level and the key under which inputs are stored follow from how the
            // panel was reached.
            if (_session.Level3 == LevelFixedPriceFromCase) {
                level3 = LevelFixedPriceFromCasePanel;
            }
            else {
                level3 = LevelFixedPricePanel;
            }

            _session.AddToRoute(level3);
            if (_session.Level3 == LevelFixedPriceFromCase) {
                _session.AddUserInput(level3, InvoiceWizardSession.SessionKeys.FixedPrice, _textSalary.DecimalValue);
            } else {
                // The null check covers the case where the option panel was not built; the amount
                // then counts as excluding VAT.
                if (_radioInclVatAndOfficeExpenses != null && _radioInclVatAndOfficeExpenses.Checked) {
                    _session.AddUserInput(level3, InvoiceWizardSession.SessionKeys.AmountInclVat, _textSalary.DecimalValue);
                } else {
                    _session.AddUserInput(level3, InvoiceWizardSession.SessionKeys.AmountExclVat, _textSalary.DecimalValue);
                }
            }

            if (_radioVat19 != null) {
                // Stored as a fraction: 19% becomes 0.19, 21% becomes 0.21.
                var vatPercentage = _radioVat19.Checked ? 19m / 100m : 21m / 100m;
                _session.AddUserInput(level3, InvoiceWizardSession.SessionKeys.VatPercentage, vatPercentage);
            }

            _session.AddUserInput(level3, InvoiceWizardSession.SessionKeys.Disbursements, _checkDisbursements.Checked);
            _session.AddUserInput(level3, InvoiceWizardSession.SessionKeys.ApplyRetainer, _applyRetainer.Value);
            RaiseOkClickedEvent(sender, e);
        }

        Case _c;
        FlatTextBox _textSalary;
        CheckBox _checkDisbursements;
        SettleRetainerPanel _applyRetainer;
        RadioButton _radioVat19;
        RadioButton _radioVat21;
        Panel _panelInclusiveOrExclusive;
        RadioButton _radioExclVatAndOfficeExpenses;
        RadioButton _radioInclVatAndOfficeExpenses;
    }
}
