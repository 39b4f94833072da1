/*
 * Lets the user edit money figures on a concept invoice in a wizard step: an extra sum or
 * reduction, an already received payment, escrow (third-party) money received and paid back, and
 * which unpaid earlier invoices the invoice refers back to. ReadProperties stores the invoice and,
 * once the controls exist, copies its fixed turnover and visible payments into the fields;
 * OnCreateControl builds the controls and calls ReadProperties again if an invoice is already set,
 * so either call order fills the fields. WriteProperties writes the fields back as a fixed amount,
 * saved or deleted Payment records and a synced set of remind invoices. Each payment text box
 * keeps its Payment object in Tag, which links reading and writing so an existing payment is
 * updated or deleted instead of duplicated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Forms.InvoiceGui.Edit
{
    // This panel shows all amounts
    internal class AmountsPanel : WizardPanel
    {
        /// <summary>
        /// Replaced from configuration in OnCreateControl; when false, the case radio list is never
        /// created and escrow payments get no case id.
        /// </summary>
        private bool _moduleEscrowAccount = true;

        public AmountsPanel()
        { }

        /// <summary>
        /// Only rule checked: escrow money paid back may not be more than escrow money received,
        /// for example 50 received and 60 paid back gives an error.
        /// </summary>
        public override DataValidation ValidateUserInput()
        {
            DataValidation dataValidation = new DataValidation();

            if (_textPaidBackFromTrustAccount != null && _textPaidBackFromTrustAccount.DecimalValue > _textReceivedOnTrustAccount.DecimalValue)
            {
                dataValidation.AddMessage("Het bedrag 'Doorbetaald derdengeld' mag niet hoger zijn dan het bedrag 'Ontvangen derdengeld'.",
                    DataValidationEnumeration.Error);
            }

            return dataValidation;
        }

        /// <summary>
        /// Set by ReadProperties; OnCreateControl and its helpers dereference it, so it must be set
        /// before the panel's controls are created.
        /// </summary>
        private ConceptInvoice _invoice;
        private Label _labelReduction;
        private FlatTextBox _textReduction;
        private FlatTextBox _textAlreadyPaid;
        private FlatTextBox _textReceivedOnTrustAccount;
        private FlatTextBox _textPaidBackFromTrustAccount;
        private CheckBox _checkOfficeCosts;
        private RadioButtonList _listCasesWithThirdPartyAdministration;

        private NorlaniaGroupBox _radioGroupBoxNonPaidInvoices;
        private CheckBoxList _checkBoxListNonPaidInvoices;

        /// <summary>
        /// Lays the fields out top to bottom, moving currentRow down by _y25 per line; row1 is the
        /// x position where input fields start and strRow is their width.
        /// </summary>
        protected override void OnCreateControl()
        {
            _moduleEscrowAccount = UriosCommon.BusinessLayer.Configuration.Instance.ModuleThirdPartyPaymentAdministration;

            base.OnCreateControl();

            int row1 = _x200; // field x
            int strRow = _x100; // width
            int row3 = _x300;
            int currentRow = 0;

            this._labelReduction = GuiMethods.CreateLabel("Mutatie (negatief voor korting)", 0, currentRow);
            Label labelAtBy = GuiMethods.CreateLabel("Bij:", row1 - DpiAwareX(25), currentRow);
            this._textReduction = GuiMethods.CreateTextBox(row1, currentRow, strRow);
            this._textReduction.Type = FlatTextBoxType.Decimal;
            this._checkOfficeCosts = GuiMethods.CreateCheckBox("kantoorkosten over mutatie rekenen", row1 + strRow + _x10, currentRow, _x200, _y20);
            Controls.Add(_labelReduction);
            Controls.Add(labelAtBy);
            Controls.Add(_textReduction);
            Controls.Add(_checkOfficeCosts);
            currentRow += _y25;

            Label labelReceived = GuiMethods.CreateLabel("Reeds ontvangen betaling", 0, currentRow);
            Label labelAt = GuiMethods.CreateLabel("Af:", row1 - DpiAwareX(25), currentRow);
            this._textAlreadyPaid = GuiMethods.CreateTextBox(row1, currentRow, strRow);
            this._textAlreadyPaid.Type = FlatTextBoxType.Decimal;
            Controls.Add(labelReceived);
            Controls.Add(labelAt);
            Controls.Add(_textAlreadyPaid);
            currentRow += _y25;

            // The second increment leaves an empty line before the escrow section heading.
            currentRow += _y25;
            Label labelEscrowAccount = GuiMethods.CreateLabel("Verrekening derdengeld", 0, currentRow);
            labelEscrowAccount.Font = _boldFont;
            Controls.Add(labelEscrowAccount);
            currentRow += _y25;

            if (_moduleEscrowAccount)
            {
                var labelCaseThirdPartyAdmin = GuiMethods.CreateLabel("Derdengeldadministratie", 0, currentRow);
                Controls.Add(labelCaseThirdPartyAdmin);

                this._listCasesWithThirdPartyAdministration = new RadioButtonList();
                this._listCasesWithThirdPartyAdministration.Top = currentRow;
                this._listCasesWithThirdPartyAdministration.Left = row1;
                this._listCasesWithThirdPartyAdministration.Width = 2 * row3;
                this._listCasesWithThirdPartyAdministration.AutoHeight = true;
                this._listCasesWithThirdPartyAdministration.AutoScroll = true;
                // The Guid.Empty entry means "not included in third-party administration" and is
                // checked by default; the case list follows it.
                this._listCasesWithThirdPartyAdministration.Add("Niet opnemen in derdengeldadministratie", Guid.Empty);

                FillListCase();
                this._listCasesWithThirdPartyAdministration.CheckItem(Guid.Empty);
                foreach (RadioButton rb in this._listCasesWithThirdPartyAdministration.RadioButtons)
                    rb.Click += OnRadioButtonCaseClick;

                Controls.Add(this._listCasesWithThirdPartyAdministration);
                // AutoHeight lets the list grow with the number of cases, so the next row starts
                // below its actual height.
                currentRow += this._listCasesWithThirdPartyAdministration.Height;
            }

            var labelRecievedOnTrustAccount = GuiMethods.CreateLabel("Ontvangen derdengeld", 0, currentRow);
            var labelFromTrustAccount = GuiMethods.CreateLabel("Af:", row1 - DpiAwareX(25), currentRow);
            this._textReceivedOnTrustAccount = GuiMethods.CreateTextBox(row1, currentRow, strRow);
            this._textReceivedOnTrustAccount.Type = FlatTextBoxType.Decimal;
            Controls.Add(labelRecievedOnTrustAccount);
            Controls.Add(labelFromTrustAccount);
            Controls.Add(_textReceivedOnTrustAccount);
            currentRow += _y25;

            var labelPaidBackFromTrustAccount = GuiMethods.CreateLabel("Doorbetaald derdengeld", 0, currentRow);
            var labelToTrustAccount = GuiMethods.CreateLabel("Bij:", row1 - DpiAwareX(25), currentRow);
            this._textPaidBackFromTrustAccount = GuiMethods.CreateTextBox(row1, currentRow, strRow);
            this._textPaidBackFromTrustAccount.Type = FlatTextBoxType.Decimal;
            Controls.Add(labelPaidBackFromTrustAccount);
            Controls.Add(labelToTrustAccount);
            Controls.Add(_textPaidBackFromTrustAccount);
            currentRow += _y25;

            this._radioGroupBoxNonPaidInvoices = new NorlaniaGroupBox("");
            this._radioGroupBoxNonPaidInvoices.Width = Parent.ClientSize.Width - _x20;
            this._radioGroupBoxNonPaidInvoices.Top = currentRow;
            this._radioGroupBoxNonPaidInvoices.Height = _y100 + _y25;

            Label labelAdministration = GuiMethods.CreateLabel("Openstaande declaraties", _x10, _y20);
            labelAdministration.Font = _boldFont;

            this._checkBoxListNonPaidInvoices = GetNonPaidInvoicesControl();
            this._checkBoxListNonPaidInvoices.Top = _y20;
            this._checkBoxListNonPaidInvoices.Left = row1;
            this._checkBoxListNonPaidInvoices.Height = this._radioGroupBoxNonPaidInvoices.Height - _y25;
            this._checkBoxListNonPaidInvoices.Width = this._radioGroupBoxNonPaidInvoices.Width - row1;

            // The unpaid invoices box is only added when there is at least one invoice to offer,
            // so a client without unpaid invoices, or a legal aid invoice, shows no such box.
            if (this._checkBoxListNonPaidInvoices.ControlCount > 0)
            {
                this._radioGroupBoxNonPaidInvoices.Controls.Add(labelAdministration);
                this._radioGroupBoxNonPaidInvoices.Controls.Add(this._checkBoxListNonPaidInvoices);
                Controls.Add(this._radioGroupBoxNonPaidInvoices);
            }

            // Fills the new controls when ReadProperties ran before creation; at that time it
            // returned early because the text boxes did not exist yet.
            if (_invoice != null)
                ReadProperties(_invoice);
        }

        /// <summary>
        /// Adds one radio button per case of the invoice's client, tagged with the case id; a
        /// non-blank case number is appended in brackets, for example "Smith vs Jones [2021-004]".
        /// </summary>
        private void FillListCase()
        {
            foreach (Case c in UriosCommon.BusinessLayer.CaseLogic.GetAllCasesByClientGUID(_invoice.ClientId))
            {
                string caseName = c.Name;
                if (!String.IsNullOrWhiteSpace(c.Number))
                    caseName = caseName + " [" + c.Number + "]";
                this._listCasesWithThirdPartyAdministration.Add(caseName, c.Id);
            }
        }

        /// <summary>
        /// Builds a checkbox list of the client's unpaid final invoices, each tagged with its
        /// FinalInvoice, ordered by date and then number; invoices already linked as remind
        /// invoices start checked.
        /// </summary>
        private CheckBoxList GetNonPaidInvoicesControl()
        {
            CheckBoxList lstEmptyControl = new CheckBoxList();

            // Invoices for the legal aid council get an empty list, which keeps the unpaid
            // invoices box hidden.
            if (_invoice.IsCouncilOfLegalAid)
                return lstEmptyControl;

            /*
             * We could have checked here of the conceptinvoice has already got a RemindInvoices, but if the amount
             * is zero we may want to select another one
             */

            var orderedUnpaidInvoices = new FinalInvoiceList();
            orderedUnpaidInvoices.ReadList(new InvoiceFilter()
            {
                ClientId = _invoice.ClientId,
                IsPaid = Norlania.Library.DataTypes.NoPartialYes.No,
                IsConcept = false,
                NotInvoiceLineType = LineType.RemindInvoice
            });
            var currentInvoiceIds = _invoice.GetAllRemindInvoices().Select(i => i.Item1.Id).ToList();
            foreach (FinalInvoice nonPaidInvoice in orderedUnpaidInvoices.OrderBy(i => i.Date).ThenBy(i => i.Number))
            {
                // Label text is date, number and amount to pay with currency, joined by spaces
                // with empty parts skipped.
                string nonpaidStr = StringTools.JoinSkipEmpty(" ", new string[] {NorlaniaToStringConverter.DateToString(nonPaidInvoice.Date), nonPaidInvoice.Number, UriosCommon.GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(nonPaidInvoice.AmountToPay, nonPaidInvoice.Language) });
                lstEmptyControl.Add(nonpaidStr, nonPaidInvoice);
            }
            foreach (CheckBox c in lstEmptyControl.CheckBoxes)
            {
                c.Width = this._x400;
                FinalInvoice nonPaidInvoice = c.Tag as FinalInvoice;
                if (nonPaidInvoice != null && currentInvoiceIds.Contains(nonPaidInvoice.Id))
                    c.Checked = true;
            }
            return lstEmptyControl;
        }

        /// <summary>
        /// Fired on click; only the button that became checked acts, and the empty-Guid choice
        /// clears both escrow fields.
        /// </summary>
        private void OnRadioButtonCaseClick(object sender, EventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            if (!rb.Checked)
                return;
            if ((Guid)rb.Tag == Guid.Empty)
            {
                this._textReceivedOnTrustAccount.Text = String.Empty;
                this._textPaidBackFromTrustAccount.Text = String.Empty;
                return;
            }
            Case c = new Case((Guid)rb.Tag);
            // The non-negative part of the case's escrow total goes to "received"; a missing value
            // clears the field.
            if (c.CalculatePartOfEscrowAmount(DbFieldComparer.GreaterThanOrEqualTo).HasValue)
                this._textReceivedOnTrustAccount.DecimalValue = c.CalculatePartOfEscrowAmount(DbFieldComparer.GreaterThanOrEqualTo).Value;
            else
            {
                this._textReceivedOnTrustAccount.Text = String.Empty;
            }
            // The negative part is shown with its sign flipped, so a case part of -15 shows as 15
            // paid back.
            if (c.CalculatePartOfEscrowAmount(DbFieldComparer.LessThan).HasValue)
                this._textPaidBackFromTrustAccount.DecimalValue = -1 * c.CalculatePartOfEscrowAmount(DbFieldComparer.LessThan).Value;
            else
            {
                this._textPaidBackFromTrustAccount.Text = String.Empty;
            }
        }

        /// <summary>
        /// Throws when obj is not a ConceptInvoice; before the controls exist it only stores the
        /// invoice.
        /// </summary>
        public override void ReadProperties(IBusinessObject obj)
        {
            _invoice = obj as ConceptInvoice;
            if (_invoice == null)
                throw new ArgumentNullException("The object to edit is null or not a Invoice.", "obj");
            if (this._textReduction == null)
                return;

            // Only ExtraInvoiceSum turnovers are shown; if there are several, the last one read
            // sets the fields, and its id is kept in the label's Tag so WriteProperties updates it
            // instead of adding a new one.
            foreach (FixedTurnover ft in _invoice.GetAllFixedTurnovers())
            {
                if (ft.Type == TurnoverType.ExtraInvoiceSum)
                {
                    this._labelReduction.Tag = ft.Id;
                    this._textReduction.DecimalValue = ft.Amount;
                    this._checkOfficeCosts.Checked = ft.OfficeCostsPercentage > 0;
                }
            }
            // Normal payments are read without a multiplier; escrow payments are split by sign
            // into received (positive) and paid back (negative).
            this.SetPaymentAmount(_textAlreadyPaid, PaymentType.Normal);
            this.SetPaymentAmount(_textReceivedOnTrustAccount, PaymentType.EscrowAccount, 1);
            this.SetPaymentAmount(_textPaidBackFromTrustAccount, PaymentType.EscrowAccount, -1);
        }

        /// <summary>
        /// Does nothing before an invoice is read or before the controls exist, and only accepts
        /// the same object that ReadProperties was given.
        /// </summary>
        public override void WriteProperties(IBusinessObject obj)
        {
            bool bChanged = false;
            if (_invoice == null || this._textReduction == null)
                return;
            if (obj != _invoice)
                throw new ArgumentException("The object to write to is not the same object we read from.", "obj");

            // Fixed turnover to correct amounts per reductions and mutations
            // negative value for reductions, positive for mutations
            string description = (_textReduction.DecimalValue < 0) ? "[%t.+reduction%]" : "[%t.+mutation%]";
            // Office costs stay 0 unless office costs are enabled and the box is checked; then
            // they come from one of the invoice's activities or, without activities, from the
            // case's fee policy at the invoice date.
            decimal officeCosts = 0;
            if (UriosCommon.BusinessLayer.OfficeCosts.Instance.OfficeCostsEnabled && this._checkOfficeCosts.Checked)
            {
                if (_invoice.ActivityIds.Count > 0)
                    officeCosts = InvoiceLogic.GetOfficeCostsOfRandomActivity(_invoice);
                else if (_invoice.CaseId != Guid.Empty)
                {
                    Case c = new Case(_invoice.CaseId);
                    if (c.FeePolicy != null)
                        officeCosts = c.FeePolicy.GetOfficeCosts(_invoice.Date);
                }
            }
            // VAT is 0 for invoices without VAT, otherwise the default rate on the last activity
            // date or the invoice date.
            var vatTariff = _invoice.NoVat ? 0 : Vat.GetDefaultRate(_invoice.GetLastActivityDateOrElseInvoiceDate());
            // With no fixed amount yet, one is added only for a non-zero value and its id is
            // stored in the Tag; an existing one is always updated, also to zero.
            if (this._labelReduction.Tag == null || this._labelReduction.Tag.Equals(Guid.Empty))
            {
                if (this._textReduction.DecimalValue != 0)
                {
                    Guid id = this._invoice.AddFixedAmount(Guid.Empty, TurnoverType.ExtraInvoiceSum, description, this._textReduction.DecimalValue, vatTariff, officeCosts);
                    this._labelReduction.Tag = id;
                }
            }
            else
            {
                this._invoice.UpdateFixedAmount((Guid)this._labelReduction.Tag, description, this._textReduction.DecimalValue, vatTariff, officeCosts);
            }

            // Create or delete Payments
            // non-short-circuit | so that every payment is processed
            if (bChanged |
                CreatePayment(this._textAlreadyPaid, PaymentType.Normal) |
                CreatePayment(this._textReceivedOnTrustAccount, PaymentType.EscrowAccount) |
                CreatePayment(this._textPaidBackFromTrustAccount, PaymentType.EscrowAccount, -1))
            {
                // Runs whenever any payment was saved or deleted. For example, paid 100, received
                // 30 and paid on 20 gives AmountPaid = 110.
                _invoice.AmountPaid = this._textAlreadyPaid.DecimalValue + this._textReceivedOnTrustAccount.DecimalValue - this._textPaidBackFromTrustAccount.DecimalValue;
            }

            // Links every checked unpaid invoice that is not yet linked, then unlinks every linked
            // invoice whose box is no longer checked.
            var currentInvoices = _invoice.GetAllRemindInvoices();
            var checkedInvoices = new List<Guid>();

            foreach (CheckBox c in this._checkBoxListNonPaidInvoices.CheckBoxes)
            {
                if (c.Checked)
                {
                    if (c.Tag is FinalInvoice nonPaidInvoice)
                    {
                        checkedInvoices.Add(nonPaidInvoice.Id);

                        if (!_invoice.ContainsRemindInvoice(nonPaidInvoice))
                            _invoice.AddRemindInvoice(nonPaidInvoice);
                    }
                }
            }

            foreach (var invoice in currentInvoices.Select(x => x.Item1))
            {
                if (!checkedInvoices.Contains(invoice.Id))
                    _invoice.RemoveRemindInvoice(invoice);
            }

            // Resets the cached visible payments after the payments above may have changed.
            InvoiceLogic.InitializeVisiblePaymentsByInvoiceIdCache();
        }

        /// <summary>
        /// For a non-zero field, reuses the Payment in the box's Tag or creates one with the
        /// invoice date, invoice id, type and visibility, then saves amount times multiplier; for
        /// example 20 paid back is saved as -20. A zero field deletes an existing payment. Returns
        /// whether anything was saved or deleted.
        /// </summary>
        private bool CreatePayment(FlatTextBox textBox, PaymentType paymentType, decimal multiplier = 1)
        {
            decimal amount = textBox.DecimalValue;
            if (amount != 0)
            {
                Payment payment = textBox.Tag == null ? new Payment() : (Payment)textBox.Tag;
                payment.Amount = amount * multiplier;
                if (_moduleEscrowAccount && paymentType == PaymentType.EscrowAccount)
                    payment.CaseId = (Guid)this._listCasesWithThirdPartyAdministration.SelectedItem;

                if (textBox.Tag == null)
                {
                    payment.Date = _invoice.Date;
                    payment.InvoiceId = _invoice.Id;
                    payment.Type = paymentType;
                    payment.IsVisibleOnInvoice = true;
                    textBox.Tag = payment;
                }
                payment.Save();
                return true;
            }
            else if (textBox.Tag != null)
            {
                ((Payment)textBox.Tag).Delete();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies visible payments of one type into the box and stores the payment in Tag; when
        /// several match, the last one wins.
        /// </summary>
        private void SetPaymentAmount(FlatTextBox textBox, PaymentType paymentType, decimal? multiplier = null)
        {
            var payments = InvoiceLogic.GetVisibleOnInvoicePayments(_invoice.Id, paymentType);
            foreach (var payment in payments)
            {
                // if the payment amount times the multiplier is less than or equal to zero, continue
                // multiplier causes positive amounts to become negative and vice versa
                decimal? mulPaymentAmount = payment.Amount * multiplier;
                // Without a multiplier the product is null, so the comparison is false and every
                // payment is taken; with -1 a payment of -20 passes and is shown as 20.
                if (mulPaymentAmount <= 0 && multiplier != null)
                {
                    continue;
                }

                textBox.DecimalValue = payment.Amount * (multiplier ?? 1);
                textBox.Tag = payment;
                // Selects the payment's case in the radio list when the list exists and the
                // payment has a case.
                if (this._listCasesWithThirdPartyAdministration != null && !payment.CaseId.IsNullOrEmpty())
                {
                    this._listCasesWithThirdPartyAdministration.CheckItem(payment.CaseId);
                }
            }
        }
    }
}
