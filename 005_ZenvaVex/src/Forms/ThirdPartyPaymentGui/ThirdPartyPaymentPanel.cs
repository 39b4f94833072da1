/*
 * Panel for entering or editing a third-party payment on a case: case search box, incoming and
 * outgoing radio buttons, date, amount and description. The case box is bound to a CoupleData
 * search list built in OnCreateControl. The chosen case id reaches _caseId from the text box's Tag
 * on Leave, or through CaseId or ReadProperties. The amount is shown unsigned, the radio buttons
 * carry the sign, and WriteProperties applies that sign when writing back. Clean and Save serve
 * the repeated-entry form.
 */
using Norlania.DataAccess.AbstractClasses;
using System;
using Norlania.BusinessLogic;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using System.Windows.Forms;

namespace ZenvaVex.Forms.ThirdPartyPaymentGui
{
	/// <summary>
	/// Panel dat gebruikt kan worden om betalingen derdengelden te bewerken of in te voeren
	/// </summary>
	internal class ThirdPartyPaymentPanel : WizardPanel, IRepetitiveInputPanel
	{
		#region Fields (9)

		private readonly RadioButton _radioIncomingPayment;
		private readonly RadioButton _radioOutgoingPayment;
		private readonly FlatTextBox _textDate;
		private readonly FlatTextBox _textAmount;
		private readonly FlatTextBox _textDescription;
		/// <summary>
		/// Default direction, which Clean reapplies.
		/// </summary>
		private readonly bool _isIncoming;
		private FlatTextBox _textCase;
		private CoupleData _searchCase;
		/// <summary>
		/// Empty until set through CaseId, ReadProperties or leaving the case box; WriteProperties
		/// throws without it.
		/// </summary>
		private Guid _caseId = Guid.Empty;
		#endregion

		#region Constructors (2)
		public ThirdPartyPaymentPanel(bool isIncoming) {
			int tMarginNu = _lineHeight;

			_isIncoming = isIncoming;
			_enterKeyList = new EnterControlList();

			// A separate container makes the two radio buttons one WinForms group, so checking one
			// unchecks the other.
			Panel radioPanel = new Panel {AutoSize = true, Width = _x400, Height = _x100};
			Label label = GuiMethods.CreateLabel("Dossier", 0, tMarginNu);
			_textCase = GuiMethods.CreateTextBox(_x150, tMarginNu, _x300);
			_textCase.KeyDown += OnCaseKeyDown;
			// Leave copies the selected case id from the box's Tag into _caseId.
			_textCase.Leave += OnCaseLeave;
			Controls.Add(label);
			Controls.Add(_textCase);
			_enterKeyList.Add(_textCase);
			tMarginNu += _lineHeight;

			_radioIncomingPayment = GuiMethods.CreateRadioButton("Ingekomen betaling", _x150, tMarginNu);
			_radioIncomingPayment.TabIndex = 0;
			_radioIncomingPayment.Checked = _isIncoming;
			tMarginNu += _lineHeight;
			_radioOutgoingPayment = GuiMethods.CreateRadioButton("Uitgaande betaling", _x150, tMarginNu);
			_radioOutgoingPayment.Checked = !_isIncoming;
			_radioOutgoingPayment.TabIndex = 1;
			tMarginNu += _lineHeight;
			radioPanel.Controls.Add(_radioIncomingPayment);
			radioPanel.Controls.Add(_radioOutgoingPayment);
			Label labelDate = GuiMethods.CreateLabel("Datum", 0, tMarginNu);
			_textDate = GuiMethods.CreateTextBox(_x150, tMarginNu, _x130);
			_textDate.Type = FlatTextBoxType.Date;
			tMarginNu += _lineHeight;

			Label labelAmount = GuiMethods.CreateLabel("Bedrag", 0, tMarginNu);
			_textAmount = GuiMethods.CreateTextBox(_x150, tMarginNu, _x130);
			_textAmount.Type = FlatTextBoxType.Money;
			tMarginNu += _lineHeight;

			Label labelDescription = GuiMethods.CreateLabel("Omschrijving", 0, tMarginNu);
			_textDescription = GuiMethods.CreateTextBox(_x150, tMarginNu, _x300);
			_textDescription = GuiMethods.CreateTextBox(_x150, tMarginNu, _x300);
			_textDescription.MultiLine = true;
			_textDescription.ScrollBars = ScrollBars.Vertical;
			_textDescription.Height = DpiAwareY(75);

			Controls.Add(_textDate);
			Controls.Add(_textAmount);
			Controls.Add(_textDescription);
			Controls.Add(labelDescription);
			Controls.Add(labelAmount);
			Controls.Add(labelDate);
			Controls.Add(radioPanel);
			_enterKeyList.Add(_radioIncomingPayment);
			_enterKeyList.Add(_radioOutgoingPayment);
			_enterKeyList.Add(_textDate);
			_enterKeyList.Add(_textAmount);
			_enterKeyList.Add(_textDescription);

		}

		public ThirdPartyPaymentPanel() : this(true) {		}
		#endregion

		#region Properties (1)

		public Guid CaseId
		{
			get { return _caseId; } 
			set { _caseId = value; }
		}
		#endregion

		#region Methods (9)

		public override void ReadProperties(IBusinessObject obj)
		{
			var thirdPartyPayment = obj as ThirdPartyPayment;
			if (thirdPartyPayment == null) return;

			// Edit mode keeps SetSearchCaseList from restricting cases with NotArchivedOrClosed
			// and turns off the OnCaseKeyDown shortcuts.
			_editMode = true;
			_caseId = thirdPartyPayment.CaseId;
			// The sign chooses the button: -125.50 checks outgoing and shows 125.50; an amount of
			// 0 leaves both unchecked.
			_radioOutgoingPayment.Checked = thirdPartyPayment.Amount < 0;
			_radioIncomingPayment.Checked = thirdPartyPayment.Amount > 0;
			// disable the possibility to change between incoming and outgoing if this payment is connected to a payment on invoice
			if (!thirdPartyPayment.InvoicePaymentId.IsNullOrEmpty()) {
				_radioIncomingPayment.Enabled = false;
				_radioOutgoingPayment.Enabled = false;
			}
			_textAmount.DecimalValue = Math.Abs(thirdPartyPayment.Amount);
			_textDate.DateValue = thirdPartyPayment.Date;
			_textDescription.Text = thirdPartyPayment.Description;
		}

		public override void WriteProperties(IBusinessObject obj)
		{
			// Checked before the type test, so even a non-payment object throws when no case is
			// chosen.
			if (_caseId.Equals(Guid.Empty)) {
				throw new InvalidOperationException("CaseId is not set.");
			}
			var thirdPartyPayment = obj as ThirdPartyPayment;
			if (thirdPartyPayment == null) return;

			thirdPartyPayment.CaseId = _caseId;
			thirdPartyPayment.Date = _textDate.DateValue;
			// Incoming keeps the entered amount and anything else negates it: 80 with outgoing
			// checked is written as -80.
			var multiplier = _radioIncomingPayment.Checked ? 1 : -1;
			thirdPartyPayment.Amount = _textAmount.DecimalValue*multiplier;
			thirdPartyPayment.Description = _textDescription.Text;

			if (!thirdPartyPayment.InvoicePaymentId.Equals(Guid.Empty)) 
			{
				// update linked payment on invoice also
				Payment payment = new Payment(thirdPartyPayment.InvoicePaymentId);
				if (payment == null) return;
				payment.Date = thirdPartyPayment.Date;
				payment.Amount = _textAmount.DecimalValue;
				payment.Save();
			}
		}

		public override DataValidation ValidateUserInput()
		{
			var dataValidation = new DataValidation();

			// Tests the case box's Tag, not _caseId, so the check reflects what the search box
			// currently holds.
			if (_textCase.Tag.IsNullOrEmpty()) 
			{
				dataValidation.AddMessage(
					"U heeft nog geen dossier geselecteerd, dient een dossier te kiezen.",
					DataValidationEnumeration.Fatal);
			}

			if (!_textDate.DateValue.ValidDate()) 
			{
				dataValidation.AddMessage(
					"U heeft geen of een ongeldige datum ingevuld.",
					DataValidationEnumeration.Fatal);
			}

		    // A zero or negative amount is only a Warning; the sign comes from the radio buttons,
		    // not the amount.
		    if (_textAmount.DecimalValue <= 0) 
		    {
		        dataValidation.AddMessage(
		            "Betalingsbedrag moet positief zijn",
		            DataValidationEnumeration.Warning);
		    }

		    return dataValidation;
		}
		#region IInputFormPanel Members

		public void Clean() {
			_textDate.Text = string.Empty;
			_textAmount.Text = string.Empty;
			_textDescription.Text = string.Empty;
			// Assigns _isIncoming to the incoming button, then its negation to the outgoing one;
			// the case is kept, so repeated entries stay on the same case.
			_radioOutgoingPayment.Checked = !(_radioIncomingPayment.Checked = _isIncoming);
		}

		private void OnCaseKeyDown(object sender, KeyEventArgs e) 
		{
			if (_editMode) {
				return;
			}
			// Up or Ctrl+Tab in the case box moves focus on through _enterKeyList; edit mode
			// ignores both.
			if (e.KeyCode == Keys.Up ||
				(e.KeyCode == Keys.Tab && e.Control)) {
				_enterKeyList.FocusNextControl();
			}
		}

		protected override void OnCreateControl() 
		{
			// The search list is built on control creation, when FindForm can return the hosting
			// form.
			SetSearchCaseList();
		}

		#endregion

		private void SetSearchCaseList() 
		{
			CaseFilter caseFilter = new CaseFilter();
			if (!_editMode) {
				caseFilter.NotArchivedOrClosed = true;
			}
			// A rebuilt list replaces the previous CoupleData, which is disposed first.
			if (_searchCase != null) 
			{
				_searchCase.Dispose();
				_searchCase = null;
			}
			var caseList = new CaseList();
			caseList.ReadList(caseFilter);

			_searchCase = new CoupleData(caseList);
			_searchCase.InputBox = _textCase;
			_searchCase.InputForm = FindForm();
			// Preselects a known case, such as one set through CaseId or ReadProperties.
			if (_caseId != Guid.Empty) 
			{
				_searchCase.SetId(_caseId);
			}
		}

		private void OnCaseLeave(object sender, EventArgs e) {
			// Clearing the box clears _caseId, so a later WriteProperties throws.
			if (_textCase.Tag.IsNullOrEmpty()) {
				_caseId = Guid.Empty;
				return;
			}
			_caseId = (Guid) _textCase.Tag;
		}

		public bool Save()
		{
			// A new payment object on each call; WriteProperties can throw here when no case is
			// set, before validation runs.
			var thirdPartyPayment = new ThirdPartyPayment();
			WriteProperties(thirdPartyPayment);
			if (thirdPartyPayment.Validate().ShowMessages())
			{
				thirdPartyPayment.Save();
				return true;
			}
			return false;
		}
		#endregion
	}
}
