/*
 * Builds and runs the invoice wizard step for legal-aid cases: debtor checkboxes, amount fields, a
 * case number, a disbursement option and a retainer panel, whose checked input is written into the
 * shared wizard session. OnCreateControl reads the case and client from _session, loads the
 * granted legal-aid records and prefills the amounts from one of them, directly when there is
 * exactly one or through a combo box when there are several. OnPaint ticks the client and council
 * checkboxes once, and OnDebtorCheckedChanged then keeps field visibility in step with the three
 * debtor checkboxes. OnNextClick validates the amounts, stores only the values of visible fields
 * under its route code and raises the OK event. The AccountingSpecifyLegalAidSalary setting
 * chooses between one total field and four itemised fields, and every method branches on it the
 * same way because the other layout's controls are never created.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using ZenvaVex.Properties;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Forms.InvoiceGui
{
    class ProDeoPanel : InvoicePanel
    {
        private Label _labelClientContribution;
        private Label _labelTotalPaymentProDeoCase;
        private Label _labelBasicAmount;
        private Label _labelTravelTimeAllowance;
        private Label _labelTravelAllowance;
        private Label _labelFixedExpenseAllowance;
        private Label _labelDisbursements;
        private Label _labelLitigationCosts;
        private Label _labelSubtractCompensationLitigationCosts;
        private ComboBox _comboLegalAid;
        private FlatTextBox _textCouncilsCaseNumber;
        private FlatTextBox _textTotalPaymentInclVat;
        private FlatTextBox _textBasicAmount;
        private FlatTextBox _textTravelTimeAllowance;
        private FlatTextBox _textTravelAllowance;
        private FlatTextBox _textFixedExpenseAllowance;
        private FlatTextBox _textClientContributionInclVat;
        private FlatTextBox _textLitigationCosts;
        private FlatTextBox _textSubtractCompensationLitigationCosts;
        private CheckBox _checkBillClient;
        private CheckBox _checkBillCouncil;
        private CheckBox _checkBillLitigationCosts;
        private CheckBox _checkDisbursements;
        private Panel _panelClientRelationships;
        private SettleRetainerPanel _applyRetainer;
        /// <summary>
        /// The initializer keeps this list empty rather than null when the case has no party
        /// relationships, so the Any checks in OnNextClick still run and report that no party was
        /// chosen.
        /// </summary>
        private List<RadioButton> _listClientRelationships = new List<RadioButton>();

        /// <summary>
        /// Both flags are set once in OnCreateControl, and OnDebtorCheckedChanged reads them to
        /// decide whether the disbursement option and the retainer panel may appear at all.
        /// </summary>
        private bool _hasNonBilledDisbursements;
        private bool _hasRetainersForClient;
        /// <summary>
        /// Copy of the AccountingSpecifyLegalAidSalary setting, default false. True builds the four
        /// itemised text boxes and false builds the single total box; the controls of the layout
        /// not chosen stay null.
        /// </summary>
        private bool _specifyLegalAidSalary;

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // Shared left edge for every value control, so text boxes, radio buttons, the
            // disbursement checkbox and the next button line up in one column.
            var retainerColumnLeft = DpiAwareX(260);
            _enterKeyList = new EnterControlList();
            // Running vertical position: each section adds its own height, so the next one starts
            // below it and removing a section moves everything after it up.
            var top = 0;
            _specifyLegalAidSalary = Configuration.Instance.GetSettingAsBoolean("AccountingSpecifyLegalAidSalary", false);
            var clientWithCase = _session.GetTypedValue<ClientBillingInformation>(InvoiceWizardSession.SessionKeys.ClientWithCase);
            var legalAidList = GetLegalAidList(clientWithCase);
            // -------------------------------------------------------------
            // |  bestek of toevoeging
            // -------------------------------------------------------------
            if (legalAidList.Count > 1)
            {
                // The combo appears only with more than one granted legal aid. With exactly one,
                // the fields are filled at the end of this method; with none they stay empty and
                // _comboLegalAid stays null.
                var labelWhichLegalAid = GuiMethods.CreateLabel("Welke toevoeging wilt u declareren?", _leftMargin, top);
                // Set label bold and underline:
                labelWhichLegalAid.Font = new Font(labelWhichLegalAid.Font.Name, labelWhichLegalAid.Font.Size, FontStyle.Bold | FontStyle.Underline);
                top += _lineHeight;
                _comboLegalAid = new ComboBox { Left = _leftMargin + _x20, Top = top, Width = _x200 };
                Controls.Add(labelWhichLegalAid);
                Controls.Add(_comboLegalAid);
                top += (2 * _lineHeight);
                foreach (var legalAid in legalAidList)
                {
                    // Items are the LegalAid objects themselves, which OnLegalAidSelect casts back
                    // from SelectedItem.
                    _comboLegalAid.Items.Add(legalAid);
                }
                _comboLegalAid.SelectedValueChanged += OnLegalAidSelect;
            }
            // Only a positive unbilled amount counts. Zero or less keeps the disbursement option
            // hidden whatever is checked.
            _hasNonBilledDisbursements = clientWithCase.Case.CalculateAmountOfNonBilledDisbursements() > 0;
            _hasRetainersForClient = clientWithCase.Client.GetAllRetainers().Any();
            // -------------------------------------------------------------
            // |  waarvoor wilt u declareren?
            // -------------------------------------------------------------
            var labelWhatToInvoice = GuiMethods.CreateLabel("Wat wilt u declareren?", _leftMargin, top);
            Controls.Add(labelWhatToInvoice);
            top += labelWhatToInvoice.Height + _y10;
            // Set label bold and underline:
            labelWhatToInvoice.Font = new Font(labelWhatToInvoice.Font.Name, labelWhatToInvoice.Font.Size, FontStyle.Bold | FontStyle.Underline);
            var panelDebtors = new Panel
            {
                Left = _leftMargin + _x20,
                Top = top,
                Height = (3 * _y20),
                Width = DpiAwareX(400),
            };
            // The three checkboxes start unchecked and share one handler, so any single change
            // reapplies the whole visibility set. OnPaint ticks the first two.
            _checkBillCouncil = GuiMethods.CreateCheckBox("vergoeding RvR", 0, 0, _x150 + _x20);
            _checkBillClient = GuiMethods.CreateCheckBox("eigen bijdrage cliënt", 0, _y20, _x150 + _x20);
            _checkBillLitigationCosts = GuiMethods.CreateCheckBox("proceskostenvergoeding", 0, 2 * _y20, _x150 + _x20);
            _checkBillClient.CheckedChanged += OnDebtorCheckedChanged;
            _checkBillCouncil.CheckedChanged += OnDebtorCheckedChanged;
            _checkBillLitigationCosts.CheckedChanged += OnDebtorCheckedChanged;
            panelDebtors.Controls.Add(_checkBillClient);
            panelDebtors.Controls.Add(_checkBillCouncil);
            panelDebtors.Controls.Add(_checkBillLitigationCosts);
            Controls.Add(panelDebtors);
            _enterKeyList.Add(panelDebtors);
            top += panelDebtors.Height;
            // -------------------------------------------------------------
            // |  panel with choice 'relativie' for case
            // -------------------------------------------------------------
            _panelClientRelationships = new Panel
            {
                Left = _leftMargin + (2 * _x20),
                Top = top,
                Height = _lineHeight,
                Width = DpiAwareX(400),
                Visible = false
            };
            // The panel starts hidden at _lineHeight tall and grows by _y20 for each relationship.
            // It shows only while litigation costs are billed.
            var relationships = clientWithCase.Case.GetAllPartyRelationships();
            if (relationships.Any())
            {
                var labelRelationships = GuiMethods.CreateLabel("in rekening brengen bij", 0, 0);
                _panelClientRelationships.Controls.Add(labelRelationships);
                _listClientRelationships = new List<RadioButton>();
                var index = 0;
                foreach (var relationship in relationships)
                {
                    // Left is relative to the panel, so subtracting the panel's own Left puts the
                    // button at retainerColumnLeft in this control's coordinates. The first button
                    // shares row 0 with the label, to its right.
                    var radioRelationship = GuiMethods.CreateRadioButton(relationship.Relationship.Role.Name + " " + relationship.Client.CompanyOrPersonFullName, retainerColumnLeft - _panelClientRelationships.Left, index * _y20);
                    _panelClientRelationships.Height += _y20;
                    // Tag carries the relationship object, which OnNextClick stores in the session
                    // for the checked button.
                    radioRelationship.Tag = relationship;
                    _listClientRelationships.Add(radioRelationship);
                    _panelClientRelationships.Controls.Add(radioRelationship);
                    index++;
                }
            }
            Controls.Add(_panelClientRelationships);
            _enterKeyList.Add(_panelClientRelationships);
            top += _panelClientRelationships.Height + _y10;
            // -------------------------------------------------------------
            // |  bedragen
            // -------------------------------------------------------------
            var labelAmounts = GuiMethods.CreateLabel("Bedragen", _leftMargin, top);
            Controls.Add(labelAmounts);
            top += labelAmounts.Height + _y10;
            // Set label bold and underline:
            labelAmounts.Font = new Font(labelWhatToInvoice.Font.Name, labelWhatToInvoice.Font.Size, FontStyle.Bold | FontStyle.Underline);
            // The amount layout is fixed here, and FillLegalAidTextFields, OnDebtorCheckedChanged
            // and OnNextClick repeat this same branch, since only one set of these text boxes
            // exists.
            if (!_specifyLegalAidSalary)
            { 
                _labelTotalPaymentProDeoCase = GuiMethods.CreateLabel("Totaal vergoeding", _x20, top);
                _textTotalPaymentInclVat = GuiMethods.CreateTextBox(retainerColumnLeft, top, _x100);
                _textTotalPaymentInclVat.Type = FlatTextBoxType.OptionalDecimalNull;
                Controls.Add(_labelTotalPaymentProDeoCase);
                Controls.Add(_textTotalPaymentInclVat);
                _enterKeyList.Add(_textTotalPaymentInclVat);
                top += _lineHeight;
            }
            else
            {
                // Itemised layout: four separate amounts, each with its own session key in
                // OnNextClick.
                _labelBasicAmount = GuiMethods.CreateLabel("Basisbedrag", _x20, top);
                _textBasicAmount = GuiMethods.CreateTextBox(retainerColumnLeft, top, _x100);
                _textBasicAmount.Type = FlatTextBoxType.OptionalDecimalNull;
                Controls.Add(_labelBasicAmount);
                Controls.Add(_textBasicAmount);
                _enterKeyList.Add(_textBasicAmount);
                top += _lineHeight;
                _labelTravelTimeAllowance = GuiMethods.CreateLabel("Reistijdvergoeding", _x20, top);
                _textTravelTimeAllowance = GuiMethods.CreateTextBox(retainerColumnLeft, top, _x100);
                _textTravelTimeAllowance.Type = FlatTextBoxType.OptionalDecimalNull;
                Controls.Add(_labelTravelTimeAllowance);
                Controls.Add(_textTravelTimeAllowance);
                _enterKeyList.Add(_textTravelTimeAllowance);
                top += _lineHeight;
                _labelTravelAllowance = GuiMethods.CreateLabel("Reiskostenvergoeding", _x20, top);
                _textTravelAllowance = GuiMethods.CreateTextBox(retainerColumnLeft, top, _x100);
                _textTravelAllowance.Type = FlatTextBoxType.OptionalDecimalNull;
                Controls.Add(_labelTravelAllowance);
                Controls.Add(_textTravelAllowance);
                _enterKeyList.Add(_textTravelAllowance);
                top += _lineHeight;
                _labelFixedExpenseAllowance = GuiMethods.CreateLabel("Vaste kostenvergoeding", _x20, top);
                _textFixedExpenseAllowance = GuiMethods.CreateTextBox(retainerColumnLeft, top, _x100);
                _textFixedExpenseAllowance.Type = FlatTextBoxType.OptionalDecimalNull;
                Controls.Add(_labelFixedExpenseAllowance);
                Controls.Add(_textFixedExpenseAllowance);
                _enterKeyList.Add(_textFixedExpenseAllowance);
                top += _lineHeight;
            }
            _labelClientContribution = GuiMethods.CreateLabel("Eigen bijdrage cliënt", _x20, top);
            _textClientContributionInclVat = GuiMethods.CreateTextBox(retainerColumnLeft, top, _x100);
            _textClientContributionInclVat.Type = FlatTextBoxType.OptionalDecimalNull;
            Controls.Add(_labelClientContribution);
            Controls.Add(_textClientContributionInclVat);
            _enterKeyList.Add(_textClientContributionInclVat);
            top += _lineHeight;
            // This row and the litigation row below are created hidden. OnDebtorCheckedChanged
            // shows this one while the council is billed and the litigation row while litigation
            // costs are billed.
            _labelSubtractCompensationLitigationCosts = GuiMethods.CreateLabel("Af: vergoeding kosten rechtsbijstand", _x20, top);
            _labelSubtractCompensationLitigationCosts.Visible = false;
            _textSubtractCompensationLitigationCosts = GuiMethods.CreateTextBox(retainerColumnLeft, top, _x100);
            _textSubtractCompensationLitigationCosts.Type = FlatTextBoxType.OptionalDecimalNull;
            _textSubtractCompensationLitigationCosts.Visible = false;
            Controls.Add(_labelSubtractCompensationLitigationCosts);
            Controls.Add(_textSubtractCompensationLitigationCosts);
            _enterKeyList.Add(_textSubtractCompensationLitigationCosts);
            top += _lineHeight;
            _labelLitigationCosts = GuiMethods.CreateLabel("Proceskostenveroordeling door rechtbank", _x20, top);
            _labelLitigationCosts.Visible = false;
            _textLitigationCosts = GuiMethods.CreateTextBox(retainerColumnLeft, top, _x100);
            _textLitigationCosts.Type = FlatTextBoxType.OptionalDecimalNull;
            _textLitigationCosts.Visible = false;
            Controls.Add(_labelLitigationCosts);
            Controls.Add(_textLitigationCosts);
            _enterKeyList.Add(_textLitigationCosts);
            top += _lineHeight;
            // -------------------------------------------------------------
            // |  "overig"
            // -------------------------------------------------------------
            var labelOthers = GuiMethods.CreateLabel("Overig", _leftMargin, top);
            Controls.Add(labelOthers);
            top += labelOthers.Height + _y10;
            // Set label bold and underline:
            labelOthers.Font = new Font(labelWhatToInvoice.Font.Name, labelWhatToInvoice.Font.Size, FontStyle.Bold | FontStyle.Underline);
            var labelCasesNumber = GuiMethods.CreateLabel("Toevoegingsnummer", _x20, top);
            _textCouncilsCaseNumber = GuiMethods.CreateTextBox(retainerColumnLeft, top, _x100);
            Controls.Add(labelCasesNumber);
            Controls.Add(_textCouncilsCaseNumber);
            _enterKeyList.Add(_textCouncilsCaseNumber);
            top += _lineHeight;
            _labelDisbursements = GuiMethods.CreateLabel("Verschotten", _x20, top);
            _checkDisbursements = GuiMethods.CreateCheckBox("ja, in rekening brengen bij cliënt", retainerColumnLeft, top, _x200, _y20);
            // Checked by default, but the value reaches the session only while the checkbox is
            // visible.
            _checkDisbursements.Checked = true;
            Controls.Add(_labelDisbursements);
            Controls.Add(_checkDisbursements);
            top += _lineHeight;

            // SettleRetainerPanel
            _applyRetainer = new SettleRetainerPanel
            {
                ValueColumnLeft = retainerColumnLeft - _leftMargin - _y20
            };
            // Placed under the disbursement row. Its Height feeds into the position of the next
            // button.
            _applyRetainer.Top = top;
            _applyRetainer.Left = _leftMargin + _y20;
            Controls.Add(_applyRetainer);
            top += _applyRetainer.Height + 5;
            // Next button
            var nextButton = GuiMethods.CreateButton("Volgende", retainerColumnLeft, top, _x200, Resources.arrow_right);
            nextButton.BackColor = NorlaniaColors.OkGreen;
            Controls.Add(_applyRetainer);
            Controls.Add(nextButton);
            // Sizes both this panel and its Parent to end one line plus _x130 below the button.
            // Parent must already be set when the control is created.
            var parentHeight = nextButton.Bottom + _lineHeight + _x130;
            Parent.Height = parentHeight;
            Height = parentHeight;
            nextButton.Click += OnNextClick;
            // With exactly one legal aid there is no combo, so its values go straight into the
            // fields. This has to run after every text box exists, because FillLegalAidTextFields
            // writes to them.
            if (legalAidList.Count == 1)
            {
                FillLegalAidTextFields(legalAidList.Single());
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Runs once per panel because of _initialized. Each Checked assignment fires
            // OnDebtorCheckedChanged, leaving client and council fields visible and the litigation
            // fields and relationship panel hidden.
            if (!_initialized)
            {
                _checkBillClient.Checked = true;
                _checkBillCouncil.Checked = true;
                _initialized = true;
            }
            base.OnPaint(e);
        }

        private LegalAidList GetLegalAidList(ClientBillingInformation clientWithCase)
        {
            var caseId = clientWithCase.CaseId;
            var clientId = clientWithCase.ClientId;
            // Only records for this case and client with decision Given are read. An empty result
            // means no combo and no prefilled amounts.
            var filter = new LegalAidFilter
            {
                CaseId = caseId,
                ClientId = clientId,
                Decision = LegalAidDecision.Given
            };
            var legalAids = new LegalAidList();
            legalAids.ReadList(filter);
            return legalAids;
        }

        private void OnLegalAidSelect(object sender, EventArgs e)
        {
            var legalAid = (LegalAid) _comboLegalAid.SelectedItem;
            FillLegalAidTextFields(legalAid);
        }

        private void FillLegalAidTextFields(LegalAid legalAid)
        {
            // The branch must match OnCreateControl, since only that layout's text boxes were
            // created.
            if (!_specifyLegalAidSalary)
            {
                _textTotalPaymentInclVat.DecimalValue = legalAid.TotalFee;
            }
            else
            {
                _textBasicAmount.DecimalValue = legalAid.BasisBedrag;
                _textTravelTimeAllowance.DecimalValue = legalAid.LegalRvRReistijdvergoeding;
                _textTravelAllowance.DecimalValue = legalAid.LegalRvRReiskostenvergoeding;
                _textFixedExpenseAllowance.DecimalValue = legalAid.LegalRvRVasteKostenvergoeding;
            }
            // These are filled whether or not they are visible; OnNextClick later keeps a value
            // only if its control is visible.
            _textClientContributionInclVat.DecimalValue = legalAid.ClientsContribution;
            _textSubtractCompensationLitigationCosts.DecimalValue = legalAid.VergoedingKostenRechtsbijstandSubstractedByRvR;
            _textLitigationCosts.DecimalValue = legalAid.ProceskostenveroordelingImposedByCourt;
            _textCouncilsCaseNumber.Text = legalAid.Number;
        }

        private void OnDebtorCheckedChanged(object sender, EventArgs e)
        {
            var isClientDebtor = _checkBillClient.Checked;
            var isCouncilDebtor = _checkBillCouncil.Checked;
            var isLitigationDebtor = _checkBillLitigationCosts.Checked;
            // The retainer panel and the disbursement option need a client debtor and also
            // existing retainers or unbilled disbursements.
            _applyRetainer.Visible = isClientDebtor && _hasRetainersForClient;
            _labelDisbursements.Visible = isClientDebtor && _hasNonBilledDisbursements;
            _checkDisbursements.Visible = isClientDebtor && _hasNonBilledDisbursements;
            if (!_specifyLegalAidSalary)
            {
                _labelTotalPaymentProDeoCase.Visible = isCouncilDebtor;
                _textTotalPaymentInclVat.Visible = isCouncilDebtor;
            }
            else
            {
                _labelBasicAmount.Visible = isCouncilDebtor;
                _textBasicAmount.Visible = isCouncilDebtor;
                _labelTravelTimeAllowance.Visible = isCouncilDebtor;
                _textTravelTimeAllowance.Visible = isCouncilDebtor;
                _labelTravelAllowance.Visible = isCouncilDebtor;
                _textTravelAllowance.Visible = isCouncilDebtor;
                _labelFixedExpenseAllowance.Visible = isCouncilDebtor;
                _textFixedExpenseAllowance.Visible = isCouncilDebtor;
            }
            // The contribution shows when either the client or the council is billed; the council
            // check in OnNextClick also reads this value.
            _labelClientContribution.Visible = (isClientDebtor | isCouncilDebtor);
            _textClientContributionInclVat.Visible = (isClientDebtor | isCouncilDebtor);
            _labelSubtractCompensationLitigationCosts.Visible = isCouncilDebtor;
            _textSubtractCompensationLitigationCosts.Visible = isCouncilDebtor;
            _labelLitigationCosts.Visible = isLitigationDebtor;
            _textLitigationCosts.Visible = isLitigationDebtor;
            _panelClientRelationships.Visible = isLitigationDebtor;
        }

        protected override void OnNextClick(object sender, EventArgs e)
        {
            var validator = new DataValidation();
            // A zero or negative contribution is rejected only when the client is billed.
            if (_checkBillClient.Checked && _textClientContributionInclVat.DecimalValue <= 0)
            {
                validator.AddMessage("De eigen bijdrage dient een positief bedrag te zijn.", DataValidationEnumeration.AnyError);
            }
            // This applies only to the single-total layout. A total of 500 with contribution 200
            // and litigation costs 400 gives 500 < 600 and fails; a total of 600 passes, because
            // the test is strictly less-than.
            if (_checkBillCouncil.Checked && !_specifyLegalAidSalary && (_textTotalPaymentInclVat.DecimalValue < (_textClientContributionInclVat.DecimalValue + _textLitigationCosts.DecimalValue)))
            {
                validator.AddMessage("De totaalvergoeding dient groter te zijn dan de som van de eigen bijdrage en de proceskostenvergoeding.", DataValidationEnumeration.AnyError);
            }
            if (_checkBillLitigationCosts.Checked)
            {
                if (_textLitigationCosts.DecimalValue <= 0)
                {
                    validator.AddMessage("De proceskostenvergoeding dient een positief bedrag te zijn.", DataValidationEnumeration.AnyError);
                }
                // No checked radio is an error, which includes a case with no relationships.
                // Otherwise, billing the client as well adds a yes/no/cancel confirmation that
                // names the chosen party from the button text.
                if (!_listClientRelationships.Any(client => client.Checked))
                {
                    validator.AddMessage("U heeft niet aangegeven aan welke partij u de proceskostenveroordeling wilt declareren.", DataValidationEnumeration.AnyError);
                }
                else if (_checkBillClient.Checked)
                {
                    validator.AddMessage("Weet u heel zeker dat u zowel de eigen bijdrage aan cliënt als ook de proceskostenvergoeding aan " +
                        _listClientRelationships.FirstOrDefault(client => client.Checked)?.Text +
                        " wilt declareren? Normaliter komt de proceskostenvergoeding in plaats van de eigen bijdrage.", DataValidationEnumeration.YesNoAndCancelAreAlowedAnswers);
                    validator.ShowDoYouWantToContinueQuestion = false;
                }
            }
            // When ShowMessages returns false, the session is left untouched and the wizard stays
            // on this step.
            if (!validator.ShowMessages())
            {
                return;
            }
            // The route code is added first, and every input of this step is recorded under that
            // same code.
            const uint addInRoute = 16384u;
            _session.AddToRoute(addInRoute);
            _session.AddUserInput(addInRoute, InvoiceWizardSession.SessionKeys.ProDeoBillClient, _checkBillClient.Checked);
            _session.AddUserInput(addInRoute, InvoiceWizardSession.SessionKeys.ProDeoBillCouncilOfLegalAid, _checkBillCouncil.Checked);
            _session.AddUserInput(addInRoute, InvoiceWizardSession.SessionKeys.ProDeoBillCompensationOfLegalCost, _checkBillLitigationCosts.Checked);
            _session.AddUserInput(addInRoute, InvoiceWizardSession.SessionKeys.CouncilsCaseNumber, _textCouncilsCaseNumber.Text);
            _session.AddUserInput(addInRoute, InvoiceWizardSession.SessionKeys.ClientContribution, _textClientContributionInclVat.DecimalValue);
            // Optional values are stored only for visible controls. The debtor checkboxes
            // therefore decide which session keys this step writes, and prefilled values in hidden
            // fields are left out.
            if (!_specifyLegalAidSalary)
            {
                if (_textTotalPaymentInclVat.Visible)
                {
                    _session.AddUserInput(addInRoute, InvoiceWizardSession.SessionKeys.TotalPaymentProDeoCase, _textTotalPaymentInclVat.DecimalValue);
                }
            }
            else
            {
                if (_textBasicAmount.Visible)
                {
                    _session.AddUserInput(addInRoute, InvoiceWizardSession.SessionKeys.RvRBasicAmount, _textBasicAmount.DecimalValue);
                }
                if (_textTravelTimeAllowance.Visible)
                {
                    _session.AddUserInput(addInRoute, InvoiceWizardSession.SessionKeys.RvRTravelTimeAllowance, _textTravelTimeAllowance.DecimalValue);
                }
                if (_textTravelAllowance.Visible)
                {
                    _session.AddUserInput(addInRoute, InvoiceWizardSession.SessionKeys.RvRTravelAllowance, _textTravelAllowance.DecimalValue);
                }
                if (_textFixedExpenseAllowance.Visible)
                {
                    _session.AddUserInput(addInRoute, InvoiceWizardSession.SessionKeys.RvRFixedExpenseAllowance, _textFixedExpenseAllowance.DecimalValue);
                }
            }
            if (_textLitigationCosts.Visible)
            {
                _session.AddUserInput(addInRoute, InvoiceWizardSession.SessionKeys.LitigationCosts, _textLitigationCosts.DecimalValue);
            }
            if (_textSubtractCompensationLitigationCosts.Visible)
            {
                _session.AddUserInput(addInRoute, InvoiceWizardSession.SessionKeys.SubtractCompensationLitigationCosts, _textSubtractCompensationLitigationCosts.DecimalValue);
            }
            if (_checkDisbursements.Visible)
            {
                _session.AddUserInput(addInRoute, InvoiceWizardSession.SessionKeys.Disbursements, _checkDisbursements.Checked);
            }
            if (_applyRetainer.Visible)
            {
                _session.AddUserInput(addInRoute, InvoiceWizardSession.SessionKeys.ApplyRetainer, _applyRetainer.Value);
            }
            if (_checkBillLitigationCosts.Checked)
            {
                // The relationship is written only when litigation costs are billed and a radio is
                // checked. The Tag of the first checked button is the stored value.
                if (_listClientRelationships.Any(x => x.Checked))
                {
                    _session.AddUserInput(addInRoute, InvoiceWizardSession.SessionKeys.ClientRelationship, _listClientRelationships.FirstOrDefault(x => x.Checked)?.Tag);
                }
            }
            // A fixed VAT rate of 0.21 is stored on every submission of this step.
            _session.AddUserInput(addInRoute, InvoiceWizardSession.SessionKeys.VatPercentage, 0.21M);
            // Raised only after all inputs are in the session, so the next step can read them.
            RaiseOkClickedEvent(sender, e);
        }
    }
}
