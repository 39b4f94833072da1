/*
 * Records one disbursement, either new or for editing. The constructor stacks labelled fields and
 * wires their events. OnCreateControl then attaches the case search and the abbreviation lookup,
 * because both need the form the panel sits on. ReadProperties switches the panel into edit mode,
 * which turns off the repeat keys and the automatic VAT rate. For new entries, the owner calls
 * StoreRepeatableValues after a save and then Clean; the remembered date, case and description
 * come back through Repeat. WriteProperties stores the VAT percentage as 0 whenever VAT is
 * unchecked.
 */
using System;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using ZenvaVex.GridControls;

namespace ZenvaVex.Forms.DisbursementGui
{
    /// <summary>
    /// The details of one disbursement: date, case, description (an abbreviation typed there is
    /// replaced by its description), amount excluding VAT and whether VAT is charged. For new
    /// entries Up or Ctrl+Tab in a field brings back the value of the entry saved before.
    /// </summary>
    internal class DisbursementPanel : WizardPanel
    {
        /// <summary>
        /// The case box keeps the chosen case id in its Tag. ValidateUserInput, WriteProperties and
        /// SetSearchCaseList all read the id from there.
        /// </summary>
        private readonly FlatTextBox _textDate, _textCase, _textDescription, _textAmount, _textVat;
        private readonly CheckBox _checkVat;
        /// <summary>
        /// Rebuilt each time the case box is entered, and disposed before it is replaced.
        /// </summary>
        private CoupleData _searchCase;
        private AbbreviationForm<DisbursementAbbreviation, DisbursementAbbreviationGrid> _abbreviationForm;
        private Disbursement _disbursement;

        /// <summary>
        /// Guid.Empty means there is no case to repeat, and Up in the case box then does nothing.
        /// </summary>
        private Guid _repeatCase = Guid.Empty;
        private DateTime _repeatDate = DateTime.Today;
        private string _repeatDescription = string.Empty;

        public DisbursementPanel()
        {
            // The first field starts one line down, so the top row stays empty.
            int y = _lineHeight;
            // A fresh list replaces the one from the base, so Enter follows exactly the fields
            // added below. The VAT checkbox is never added, so Enter skips it.
            _enterKeyList = new EnterControlList();
            SuspendLayout();

            _textDate = AddField("Datum", ref y, FlatTextBoxType.Date, _x100);
            _textDate.KeyDown += (sender, e) => Repeat(e, () => _textDate.DateValue = _repeatDate);
            // Leaving the date box picks the default rate again for the date just typed.
            _textDate.Leave += (sender, e) => SetDefaultVat();

            _textCase = AddField("Dossier", ref y, FlatTextBoxType.String, _x300);
            _textCase.Enter += (sender, e) => SetSearchCaseList(FindForm());
            // A case is repeated only after one has been stored.
            _textCase.KeyDown += (sender, e) => Repeat(e, () => _searchCase?.SetId(_repeatCase), _repeatCase != Guid.Empty);

            _textDescription = AddField("Omschrijving", ref y, FlatTextBoxType.String, _x300);
            // An empty stored description is not repeated.
            _textDescription.KeyDown += (sender, e) => Repeat(e, () => _textDescription.Text = _repeatDescription, _repeatDescription.Length > 0);

            _textAmount = AddField("Bedrag excl. btw", ref y, FlatTextBoxType.Money, _x100);

            _checkVat = GuiMethods.CreateCheckBox("Btw berekenen", _x100 + _x10, y);
            _checkVat.Checked = Vat.VatNetherlands;
            _checkVat.CheckedChanged += (sender, e) => _textVat.Enabled = _checkVat.Checked;
            Controls.Add(_checkVat);
            y += _lineHeight;

            _textVat = AddField("Btw-percentage", ref y, FlatTextBoxType.Percentage, _x50);
            _textVat.Enabled = _checkVat.Checked;
            // Fills the rate for today, since the date box is still empty at this point.
            SetDefaultVat();

            ResumeLayout();
        }

        private FlatTextBox AddField(string caption, ref int y, FlatTextBoxType type, int width)
        {
            Controls.Add(GuiMethods.CreateLabel(caption, 0, y));
            // All boxes share one column at _x100 + _x10, and their labels sit at x 0.
            FlatTextBox box = GuiMethods.CreateTextBox(_x100 + _x10, y, width);
            box.Type = type;
            Controls.Add(box);
            _enterKeyList.Add(box);
            y += _lineHeight;
            return box;
        }

        /// <summary>Up or Ctrl+Tab on a new entry: the repeated value, then the next field.</summary>
        private void Repeat(KeyEventArgs e, Action fill, bool available = true)
        {
            // Editing an existing disbursement never repeats values.
            if (_editMode || !available) return;
            // Only Up, or Tab with Ctrl held, acts; any other key reaches the box unchanged.
            if (e.KeyCode != Keys.Up && !(e.KeyCode == Keys.Tab && e.Control)) return;
            fill();
            // After filling a value, focus moves on, so one key press both repeats the value and
            // advances to the next field.
            _enterKeyList.FocusNextControl();
        }

        /// <summary>The default VAT rate on the date (Dutch rates change over time), as a percentage.</summary>
        private void SetDefaultVat()
        {
            // In edit mode, the rate read from the disbursement stays as it is.
            if (_editMode) return;
            // A blank or invalid date falls back to today.
            DateTime date = HasDate(_textDate) ? _textDate.DateValue : DateTime.Today;
            _textVat.DecimalValue = Vat.GetDefaultRate(date);
        }

        /// <summary>
        /// A blank box counts as no date, even when IsValid is true.
        /// </summary>
        private static bool HasDate(FlatTextBox box) => box.Text.Trim().Length > 0 && box.IsValid;

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // FindForm only returns a form once the panel is placed on one, so the lookups are set
            // up here rather than in the constructor.
            Form parentForm = FindForm();
            SetSearchCaseList(parentForm);

            _abbreviationForm = new AbbreviationForm<DisbursementAbbreviation, DisbursementAbbreviationGrid>();
            _abbreviationForm.InputBox = _textDescription;
            _abbreviationForm.InputForm = parentForm;

            // A new entry that has no date yet gets today's date.
            if (!_editMode && !HasDate(_textDate))
                _textDate.DateValue = DateTime.Today;
        }

        /// <summary>New entries choose among the cases that are not archived; an edit among all.</summary>
        private void SetSearchCaseList(Form parentForm)
        {
            var filter = new CaseFilter();
            if (!_editMode) filter.NotArchivedOrClosed = true;
            // A case already chosen in the box wins. Otherwise the last stored case is selected in
            // the new list, so the choice survives the rebuild.
            Guid current = _textCase.Tag is Guid id ? id : _repeatCase;

            _searchCase?.Dispose();
            var cases = new CaseList();
            cases.ReadList(filter);
            _searchCase = new CoupleData(cases) { InputBox = _textCase, InputForm = parentForm };
            // With no case chosen or stored, nothing is preselected.
            if (current != Guid.Empty) _searchCase.SetId(current);
        }

        public override void ReadProperties(IBusinessObject obj)
        {
            _disbursement = obj as Disbursement;
            if (_disbursement == null) return;

            // From here on, the repeat keys and the default VAT rate are off for this panel.
            _editMode = true;
            _textDate.DateValue = _disbursement.Date;
            _textCase.Tag = _disbursement.CaseId;
            _repeatCase = _disbursement.CaseId;
            _textCase.Text = _disbursement.Case?.NameAndNumber ?? string.Empty;
            _textDescription.Text = _disbursement.Description;
            _textAmount.DecimalValue = _disbursement.Amount;
            // A stored rate of 0 unchecks VAT. This raises CheckedChanged, which also disables the
            // rate box.
            _checkVat.Checked = _disbursement.VatPercentage != 0;
            _textVat.DecimalValue = _disbursement.VatPercentage;

            // A billed disbursement stays on its case.
            if (_disbursement.IsBilled) _textCase.ReadOnly = true;
        }

        public override void WriteProperties(IBusinessObject obj)
        {
            if (!(obj is Disbursement disbursement)) return;
            disbursement.Date = _textDate.DateValue;
            // With no case id in the Tag, Guid.Empty is written; ValidateUserInput reports that
            // case first.
            disbursement.CaseId = _textCase.Tag is Guid caseId ? caseId : Guid.Empty;
            disbursement.Description = _textDescription.Text.Trim();
            disbursement.Amount = _textAmount.DecimalValue;
            // Unchecked VAT writes 0, whatever the rate box holds.
            disbursement.VatPercentage = _checkVat.Checked ? _textVat.DecimalValue : 0M;
        }

        public override DataValidation ValidateUserInput()
        {
            var validation = new DataValidation();
            if (!HasDate(_textDate))
                validation.AddMessage("U heeft geen geldige datum ingegeven.", DataValidationEnumeration.Error);
            // Both a missing Tag and an empty id count as no case.
            if (!(_textCase.Tag is Guid caseId) || caseId == Guid.Empty)
                validation.AddMessage("U heeft geen dossier geselecteerd.", DataValidationEnumeration.Error);
            if (_textDescription.Text.Trim().Length == 0)
                validation.AddMessage("U heeft geen omschrijving ingegeven.", DataValidationEnumeration.Error);
            if (!_textAmount.IsValid)
                validation.AddMessage("Het bedrag is ongeldig.", DataValidationEnumeration.Error);
            // The rate must lie from 0 up to but not including 1; for example, 0.21 passes and 1
            // fails. The rate is only checked while VAT is on.
            if (_checkVat.Checked && (_textVat.DecimalValue < 0 || _textVat.DecimalValue >= 1))
                validation.AddMessage("Het btw-percentage is ongeldig.", DataValidationEnumeration.Error);
            return validation;
        }

        /// <summary>Empties the panel for the next entry; the date goes back to the last one entered.</summary>
        public void Clean()
        {
            // The VAT checkbox keeps its state, and the rate is recomputed for the date restored
            // here.
            _textDate.DateValue = _repeatDate;
            _textCase.Text = string.Empty;
            // Clearing the Tag means the next entry must choose a case again before it passes
            // validation.
            _textCase.Tag = null;
            _textDescription.Text = string.Empty;
            _textAmount.Text = string.Empty;
            SetDefaultVat();
        }

        /// <summary>Remembers the values the repeat keys give back; runs before Clean.</summary>
        public void StoreRepeatableValues()
        {
            // A missing case is stored as Guid.Empty, which turns off repeating the case.
            _repeatCase = _textCase.Tag is Guid caseId ? caseId : Guid.Empty;
            _repeatDate = _textDate.DateValue;
            _repeatDescription = _textDescription.Text;
        }

        /// <summary>
        /// Lets a containing panel take over this panel's Enter order.
        /// </summary>
        internal EnterControlList EnterKeyList => _enterKeyList;
    }
}
