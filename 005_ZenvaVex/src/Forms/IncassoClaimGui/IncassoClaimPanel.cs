/*
 * Edits one debt collection claim. The case text box is coupled to a search over the non-archived
 * cases, and that search is only built once the control is created. Choosing a case refills the
 * debtor drop-down with the case's parties, ordered by role number. `_caseId` holds the chosen
 * case whether or not the search exists yet, so `SetCase` and `ReadProperties` may run before
 * `OnCreateControl`. The read and write methods copy between the controls and an `IncassoClaim`.
 * Validation requires a case, a debtor and a positive amount.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;

namespace ZenvaVex.Forms.IncassoClaimGui
{
    /// <summary>One claim of a debt collection case: the case, the debtor (a party of the case), date, invoice number, description, amount and whether it is paid.</summary>
    internal class IncassoClaimPanel : WizardPanel
    {
        private readonly FlatTextBox _textCase, _textDate, _textInvoiceNumber, _textDescription, _textAmount;
        private readonly ComboBox _choiceClient;
        private readonly CheckBox _checkIsPaid;
        /// <summary>
        /// Stays null until `OnCreateControl` builds it; `SetCase` checks for null before using it.
        /// </summary>
        private CoupleData _searchCase;
        /// <summary>
        /// `Guid.Empty` means no case is chosen. `SetCase` writes it, and `WriteProperties` copies
        /// it to the claim unchanged.
        /// </summary>
        private Guid _caseId;

        public IncassoClaimPanel()
        {
            _enterKeyList = new EnterControlList();
            int left = _x130, y = 0;
            _textCase = AddText("Dossier", left, ref y, _x300);
            // Only an emptied text box clears the case and its debtors here; a new case arrives
            // through the search's `SelectionChanged` instead.
            _textCase.TextChanged += (sender, e) =>
            {
                if (_textCase.Text.Length == 0) SetCase(Guid.Empty);
            };
            Controls.Add(GuiMethods.CreateLabel("Debiteur", 0, y));
            // `DropDownList` lets the user pick only one of the case's parties, never free text.
            _choiceClient = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = left, Top = y, Width = _x300 };
            Controls.Add(_choiceClient);
            _enterKeyList.Add(_choiceClient);
            y += _lineHeight;
            _textDate = AddText("Datum", left, ref y, _x100);
            _textDate.Type = FlatTextBoxType.Date;
            _textInvoiceNumber = AddText("Factuurnummer", left, ref y, _x200);
            _textDescription = AddText("Omschrijving", left, ref y, _x300);
            _textAmount = AddText("Bedrag", left, ref y, _x100);
            _textAmount.Type = FlatTextBoxType.Money;
            _checkIsPaid = GuiMethods.CreateCheckBox("is betaald", left, y, _x200);
            Controls.Add(_checkIsPaid);
            _enterKeyList.Add(_checkIsPaid);
            // Sets the defaults of a new claim: today's date, no invoice number or description,
            // amount zero, unpaid.
            Clean();
        }

        /// <summary>
        /// Puts the caption at x 0 and the text box at `left` on row `y`, registers the box for
        /// Enter-key navigation, then moves `y` down one line. Calls therefore stack rows in call
        /// order.
        /// </summary>
        private FlatTextBox AddText(string caption, int left, ref int y, int width)
        {
            Controls.Add(GuiMethods.CreateLabel(caption, 0, y));
            FlatTextBox text = GuiMethods.CreateTextBox(left, y, width);
            Controls.Add(text);
            _enterKeyList.Add(text);
            y += _lineHeight;
            return text;
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // If this runs again, the guard keeps a second case search from being built.
            if (_searchCase != null) return;
            var cases = new CaseList();
            cases.ReadList(new CaseFilter { NotArchived = true });
            // `FindForm` only finds a form once the panel has been placed on one, which is why the
            // search is built here rather than in the constructor.
            _searchCase = new CoupleData(cases) { InputBox = _textCase, InputForm = FindForm() };
            // The comparison skips selections that already equal `_caseId`, such as the one
            // `SetCase` itself makes through `SetId`.
            _searchCase.SelectionChanged += (sender, e) => { if (_searchCase.GetId() != _caseId) SetCase(_searchCase.GetId()); };
            // A case set before the control existed, for example by `ReadProperties`, is now shown
            // in the search.
            if (_caseId != Guid.Empty) _searchCase.SetId(_caseId);
        }

        /// <summary>The claim's case; its parties become the debtors to choose from.</summary>
        public void SetCase(Guid caseId)
        {
            _caseId = caseId;
            // Only a non-empty id is pushed into the search. An empty case leaves the search text
            // as it is.
            if (_searchCase != null && caseId != Guid.Empty && _searchCase.GetId() != caseId) _searchCase.SetId(caseId);
            _choiceClient.Items.Clear();
            if (caseId == Guid.Empty) return;
            var c = new Case(caseId);
            // Until the search exists, the case name and number are written straight into the text
            // box.
            if (_searchCase == null) _textCase.Text = c.NameAndNumber;
            foreach (IClientRelationship party in c.GetAllPartyRelationships().OrderBy(p => p.Relationship.RoleNumber))
                _choiceClient.Items.Add(party.Client);
            // The first party, the one with the lowest role number, becomes the default debtor. A
            // case without parties leaves no debtor selected, which validation reports.
            if (_choiceClient.Items.Count > 0) _choiceClient.SelectedIndex = 0;
        }

        public void SetClient(Guid clientId)
        {
            // An id that is not among the loaded parties gives null and clears the selection.
            _choiceClient.SelectedItem = _choiceClient.Items.Cast<Client>().FirstOrDefault(client => client.Id == clientId);
        }

        /// <summary>Empties the claim's own fields for the next claim; the case and debtor stay.</summary>
        public void Clean()
        {
            _textDate.DateValue = DateTime.Today;
            _textInvoiceNumber.Text = string.Empty;
            _textDescription.Text = string.Empty;
            _textAmount.DecimalValue = 0m;
            _checkIsPaid.Checked = false;
        }

        public override void ReadProperties(IBusinessObject obj)
        {
            var claim = (IncassoClaim)obj;
            // `SetCase` must come first: it fills the list of parties that `SetClient` searches.
            SetCase(claim.CaseId);
            SetClient(claim.ClientId);
            _textDate.DateValue = claim.Date;
            _textInvoiceNumber.Text = claim.InvoiceNumber;
            _textDescription.Text = claim.Description;
            _textAmount.DecimalValue = claim.Amount;
            // Only `Trivalent.True` ticks the box; every other value shows unticked.
            _checkIsPaid.Checked = claim.IsPaid == Trivalent.True;
        }

        public override void WriteProperties(IBusinessObject obj)
        {
            var claim = (IncassoClaim)obj;
            claim.CaseId = _caseId;
            // With no debtor selected, `ClientId` becomes `Guid.Empty`.
            claim.ClientId = (_choiceClient.SelectedItem as Client)?.Id ?? Guid.Empty;
            claim.Date = _textDate.DateValue;
            claim.InvoiceNumber = _textInvoiceNumber.Text.Trim();
            claim.Description = _textDescription.Text.Trim();
            claim.Amount = _textAmount.DecimalValue;
            // An unticked box writes `Unknown`, not `False`. A claim stored as `False` therefore
            // reads back unticked and is saved again as `Unknown`.
            claim.IsPaid = _checkIsPaid.Checked ? Trivalent.True : Trivalent.Unknown;
        }

        public override DataValidation ValidateUserInput()
        {
            // All messages are collected rather than stopping at the first. For example, no case
            // and amount 0 gives two messages.
            var validation = new DataValidation();
            if (_caseId == Guid.Empty)
                validation.AddMessage("U heeft geen dossier gekozen.");
            if (_choiceClient.SelectedItem == null)
                validation.AddMessage("U heeft geen debiteur gekozen.");
            // The `Clean` default of 0 fails this check, so an amount must be entered.
            if (_textAmount.DecimalValue <= 0)
                validation.AddMessage("Het bedrag van de vordering moet groter zijn dan nul.");
            return validation;
        }
    }
}
