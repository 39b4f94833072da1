/*
 * Collects the input for a succession fee declaration: the client, the fee with an exclusive- or
 * inclusive-VAT choice, the client's own contribution and the legal-aid number. The client and
 * case pair is read from the session when the controls are built, so an earlier step must have
 * stored it. The session client, if it has an id, prefills the client box. The legal-aid number is
 * prefilled only for a separate case. Next checks the input in a fixed order and stops at the
 * first failure with a message, before anything is written. On success it appends route 0xE000,
 * replaces the session's client-and-case entry with the chosen client and the same case, and
 * stores the amounts and number under that route. Then it raises OK.
 */
using System;
using System.Windows.Forms;

using Norlania.GUI;

using ZenvaVex.Properties;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.Forms.InvoiceGui
{
    /// <summary>
    /// Panel whereby the user inputs the relevant details of a declaration for
    /// a succession fee.
    /// </summary>
    internal class SuccessionFeePanel : InvoicePanel
    {
        private FlatTextBox _textClientSearch;
        private FlatTextBox _textCouncilsCaseNumber;
        private FlatTextBox _textSuccessionFee;
        private RadioButton _radioExclVat;
        private RadioButton _radioInclVat;
        private FlatTextBox _textClientContributionInclVat;
        private CoupleData _searchClient;
        /// <summary>
        /// Read from the session when the controls are built and replaced on Next; its Case carries
        /// over unchanged.
        /// </summary>
        private ClientBillingInformation clientWithCase;

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            clientWithCase = _session.GetTypedValue<ClientBillingInformation>(InvoiceWizardSession.SessionKeys.ClientWithCase);
            _enterKeyList = new EnterControlList();
            // Opvolgingsvergoeding & Te besteden bedrag.
            int y = _lineHeight;
            // Klant om berekeningsgrondslag op te halen.
            Label labelClient = GuiMethods.CreateLabel("Relatie", 0, y);
            _textClientSearch = GuiMethods.CreateTextBox(_x150, y, _x200);
            ClientList allClients = new ClientList();
            // Every client is loaded as the search source, so any client can be chosen, not only
            // the case's parties.
            allClients.ReadAll();
            _searchClient = new CoupleData(allClients);
            _searchClient.InputBox = _textClientSearch;
            _searchClient.InputForm = this.FindForm();
            Controls.Add(labelClient);
            Controls.Add(_textClientSearch);
            _enterKeyList.Add(_textClientSearch);
            // Prefill happens only when the session client has a non-empty id. The client is
            // reloaded to get its display text, and its id goes in Tag, which Next reads.
            if (clientWithCase.Client.Id != Guid.Empty)
            {
                Client client = new Client(clientWithCase.Client.Id);
                _textClientSearch.Text = client.CompanyNamePersonNameAndAddress;
                _textClientSearch.Tag = client.Id;
            }
            y += _lineHeight;

            // Opvolgingsvergoeding.
            Label labelSuccessionFee = GuiMethods.CreateLabel("Opvolgingsvergoeding", _leftMargin, y);
            _textSuccessionFee = GuiMethods.CreateTextBox(_x150, y, _x100);
            _textSuccessionFee.Type = FlatTextBoxType.Money;
            y += _lineHeight;
            _radioExclVat = GuiMethods.CreateRadioButton("bedrag is exclusief btw", _x150, y, _x400);
            // Exclusive VAT is the default; the two radio buttons share a parent, so checking one
            // unchecks the other.
            _radioExclVat.Checked = true;
            y += _lineHeight;
            _radioInclVat = GuiMethods.CreateRadioButton("bedrag is inclusief btw", _x150, y, _x400);
            Controls.Add(labelSuccessionFee);
            Controls.Add(_textSuccessionFee);
            Controls.Add(_radioExclVat);
            Controls.Add(_radioInclVat);
            _enterKeyList.Add(_textSuccessionFee);

            // Te besteden bedrag.
            y += _lineHeight;
            Label labelClientContribution = GuiMethods.CreateLabel("Af: eigen bijdrage", _leftMargin, y);
            _textClientContributionInclVat = GuiMethods.CreateTextBox(_x150, y, _x100);
            _textClientContributionInclVat.Type = FlatTextBoxType.Money;
            Controls.Add(labelClientContribution);
            Controls.Add(_textClientContributionInclVat);
            _enterKeyList.Add(_textClientContributionInclVat);

            // Councils case nr.
            y += _lineHeight;
            Label labelCouncilsCaseNumber = GuiMethods.CreateLabel("Toevoegingsnummer", _leftMargin, y);
            _textCouncilsCaseNumber = GuiMethods.CreateTextBox(_x150, y, _x100);
            // The legal-aid number is prefilled only when UseSeparateCase is set; otherwise the
            // box starts empty.
            _textCouncilsCaseNumber.Text = clientWithCase.UseSeparateCase ? clientWithCase.Case.LegalAidNumber : string.Empty;
            Controls.Add(labelCouncilsCaseNumber);
            Controls.Add(_textCouncilsCaseNumber);
            _enterKeyList.Add(_textCouncilsCaseNumber);


            y += 2 * _lineHeight;

            // This panel builds its own Next button and wires it to OnNextClick.
            Button buttonNext = GuiMethods.CreateButton("Volgende", _x150, y, 200, Resources.arrow_right);
            buttonNext.BackColor = NorlaniaColors.OkGreen;
            buttonNext.Click += this.OnNextClick;
            Controls.Add(buttonNext);
        }

        protected override void OnNextClick(object sender, EventArgs e)
        {
            if (_textClientSearch.Tag == null ||
                Guid.Empty.Equals(_textClientSearch.Tag))
            {
                MessageBox.Show("U heeft geen relatie geselecteerd.");
                return;
            }
            // Checks run in order: client, fee zero, fee negative, contribution negative. For
            // example, fee 100 with contribution -5 passes the first three and stops at the
            // fourth. A contribution of 0 is accepted.
            if (_textSuccessionFee.DecimalValue == 0)
            {
                MessageBox.Show("U heeft geen bedrag ingevoerd.");
                return;
            }
            if (_textSuccessionFee.DecimalValue < 0)
            {
                MessageBox.Show("Het bedrag kan niet negatief zijn.");
                return;
            }
            if (_textClientContributionInclVat.DecimalValue < 0)
            {
                MessageBox.Show("De eigen bijdrage dient een positief bedrag te zijn.");
                return;
            }

            // The route is appended before the inputs keyed by it are added.
            uint route = 0xE000u;
            _session.AddToRoute(route);

            // Refresh variables because client and/or case have changed.
            Client newClient = new Client((Guid)_textClientSearch.Tag);
            UriosCommon.BusinessLayer.Entities.Case newCase = clientWithCase.Case;
            clientWithCase = new ClientBillingInformation(newClient, newCase, newCase.EmployeeId, newCase.CompanyId);
            // ChangeUserInput replaces the existing session entry for this key instead of adding
            // one under this route.
            _session.ChangeUserInput(InvoiceWizardSession.SessionKeys.ClientWithCase, clientWithCase);

            _session.AddUserInput(route, InvoiceWizardSession.SessionKeys.CouncilsCaseNumber, _textCouncilsCaseNumber.Text);
            // Only one of the two fee keys is written, so which key is present records whether the
            // amount includes VAT.
            if (_radioInclVat != null && _radioInclVat.Checked)
                _session.AddUserInput(route, InvoiceWizardSession.SessionKeys.SuccessionFeeInclVat, _textSuccessionFee.DecimalValue);
            else
                _session.AddUserInput(route, InvoiceWizardSession.SessionKeys.SuccessionFeeExclVat, _textSuccessionFee.DecimalValue);
            // The contribution is stored even when it is 0.
            _session.AddUserInput(route, InvoiceWizardSession.SessionKeys.ClientContribution, _textClientContributionInclVat.DecimalValue);

            this.RaiseOkClickedEvent(sender, e);
        }
    }
}
