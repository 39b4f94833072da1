/*
 * Collects a retainer amount for the client in the wizard session under ClientWithCase. It asks
 * how VAT applies unless that client is flagged NoVat. On next it stores the amount under a route
 * value and session key that depend on the VAT choice, followed by the disbursements flag under
 * the same route. The session must already hold the client billing information when the control is
 * created.
 */
using System;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Forms.InvoiceGui
{
    class RetainerPanel : InvoicePanel
    {
        /// <summary>
        /// Read when the panel is instantiated, with a default of 1 cast to the enum. NoCosts
        /// preselects the without-VAT radio and any other value preselects the exclusive one; the
        /// inclusive radio is never preselected.
        /// </summary>
        private InvoiceRetainerCharge _chargeRetainer = (InvoiceRetainerCharge)Configuration.Instance.GetSettingAsInteger("InvoiceRetainerCharge", 1);
        private FlatTextBox _textRetainer;
        private RadioButton _radioRetainerWithoutVat;
        private RadioButton _radioAmountIsInclVat;
        private RadioButton _radioAmountIsExclVat;
        private CheckBox _checkDisbursements;
        private Client _client;

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            _enterKeyList = new EnterControlList();
            int top = _lineHeight;

            Label labelRetainer = GuiMethods.CreateLabel("Voorschot", _leftMargin, top);
            _textRetainer = GuiMethods.CreateTextBox(_x200, top, _x100);
            _textRetainer.Type = FlatTextBoxType.Decimal;
            Controls.Add(labelRetainer);
            Controls.Add(_textRetainer);
            _enterKeyList.Add(_textRetainer);
            top += _lineHeight;

            // Assumes the session already holds billing information with a client; the client's
            // NoVat flag decides which controls are built.
            ClientBillingInformation billingInfo = _session.GetTypedValue<ClientBillingInformation>(InvoiceWizardSession.SessionKeys.ClientWithCase);
            _client = billingInfo.Client;

            // For NoVat clients the radio buttons are not created and stay null, and OnNextClick
            // takes its else branch.
            if (!_client.NoVat)
            {
                Panel vatInverserPanel = new Panel();
                vatInverserPanel.Top = top;
                vatInverserPanel.Width = DpiAwareX(400);
                vatInverserPanel.Height = DpiAwareY(85);

                Label vatInverserLabel = GuiMethods.CreateLabel("Btw in rekening brengen", _leftMargin, 0);
                _radioAmountIsExclVat = GuiMethods.CreateRadioButton("ja, bedrag is exclusief btw", _x200, 0);
                _radioAmountIsExclVat.Checked = _chargeRetainer != InvoiceRetainerCharge.NoCosts;
                _radioAmountIsInclVat = GuiMethods.CreateRadioButton("ja, bedrag is inclusief btw", _x200, _y20);
                _radioRetainerWithoutVat = GuiMethods.CreateRadioButton("nee, voorschot zonder btw", _x200, DpiAwareY(40));
                _radioRetainerWithoutVat.Checked = _chargeRetainer == InvoiceRetainerCharge.NoCosts;
                vatInverserPanel.Controls.Add(vatInverserLabel);
                vatInverserPanel.Controls.Add(_radioAmountIsExclVat);
                vatInverserPanel.Controls.Add(_radioAmountIsInclVat);
                vatInverserPanel.Controls.Add(_radioRetainerWithoutVat);

                Controls.Add(vatInverserPanel);
                _enterKeyList.Add(vatInverserPanel);
                // Advances 90 scaled units past an 85-unit panel, leaving a small gap before the
                // next row.
                top += DpiAwareY(90);
            }

            Label labelDIB = GuiMethods.CreateLabel("Verschotten declareren", 0, top);
            _checkDisbursements = GuiMethods.CreateCheckBox("ja", _x200, top, _x200, _y20);
            _checkDisbursements.Checked = true;
            Controls.Add(labelDIB);
            Controls.Add(_checkDisbursements);
            _enterKeyList.Add(_checkDisbursements);

            top += 2 * _lineHeight;
            Button nextButton = GuiMethods.CreateButton("Volgende", _x200, top, _x200, Properties.Resources.arrow_right);
            nextButton.BackColor = NorlaniaColors.OkGreen;
            nextButton.Click += OnNextClick;
            Controls.Add(nextButton);
        }

        /// <summary>
        /// A zero or negative amount shows a message and returns without touching the session.
        /// </summary>
        protected override void OnNextClick(object sender, EventArgs e)
        {
            if (_textRetainer.DecimalValue == 0)
            {
                MessageBox.Show("U heeft geen bedrag ingevoerd.");
                return;
            }
            else if (_textRetainer.DecimalValue < 0)
            {
                MessageBox.Show("Het bedrag kan niet negatief zijn.");
                return;
            }

            uint route = 0;

            // Each branch registers its route first and then stores the amount under the key that
            // matches the VAT choice.
            if ((_client == null) || !_client.NoVat)
            {
                if (_radioAmountIsInclVat.Checked)
                {
                    route = 8192u;
                    _session.AddToRoute(route);
                    _session.AddUserInput(route, InvoiceWizardSession.SessionKeys.AmountInclVat, _textRetainer.DecimalValue);
                }
                else if (_radioAmountIsExclVat.Checked)
                {
                    route = 32768u;
                    _session.AddToRoute(route);
                    _session.AddUserInput(route, InvoiceWizardSession.SessionKeys.AmountExclVat, _textRetainer.DecimalValue);
                }
                else if (_radioRetainerWithoutVat.Checked)
                {
                    route = 45056u;
                    _session.AddToRoute(route);
                    _session.AddUserInput(route, InvoiceWizardSession.SessionKeys.AmountWithoutVat, _textRetainer.DecimalValue);
                }
                else
                {
                    // Reached only if none of the three radio buttons is checked.
                    throw new InvalidOperationException();
                }
            }
            else
            {
                // A NoVat client uses the same route and key as the without-VAT radio choice.
                route = 45056u;
                _session.AddToRoute(route);
                _session.AddUserInput(route, InvoiceWizardSession.SessionKeys.AmountWithoutVat, _textRetainer.DecimalValue);
            }

            // Stored under whichever route was chosen above.
            _session.AddUserInput(route, InvoiceWizardSession.SessionKeys.Disbursements, _checkDisbursements.Checked);
            RaiseOkClickedEvent(sender, e);
        }
    }
}
