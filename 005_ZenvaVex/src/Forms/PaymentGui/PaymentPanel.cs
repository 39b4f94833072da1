/*
 * Provides the input panel used both for editing one payment and for entering payments in a row.
 * The panel records how an invoice was settled: paid, credited by another invoice, uncollectable
 * or, when the escrow module is on, offset against third-party money. Invoice selection goes
 * through a CoupleData search bound to the invoice text box, which stores the chosen Guid in the
 * box's Tag. That choice fills in the amount and rebuilds a lazily created list of the client's
 * cases that have escrow entries. ReadProperties and WriteProperties move data between the
 * controls and a Payment. WriteProperties also writes or removes the matching EscrowAccount rows
 * directly, so Save undoes them when validation fails.
 */
using System;
using System.Windows.Forms;

using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.BusinessLayer.Entities.Lists;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;
using System.Linq;

namespace ZenvaVex.Forms.PaymentGui
{
    class PaymentPanel : WizardPanel, IRepetitiveInputPanel
    {
        public PaymentPanel()
        {
            _moduleEscrowAccount = Configuration.Instance.ModuleThirdPartyPaymentAdministration;
            _enterKeyList = new EnterControlList();
            // Rows are stacked one _lineHeight apart. _enterKeyList receives the controls in the
            // same order so that keyboard navigation follows the layout.
            int y = _lineHeight;
            base.OnCreateControl();
            SuspendLayout();

            var label1 = GuiMethods.CreateLabel("Datum", 0, y);
            _textDate = GuiMethods.CreateTextBox(_x100, y);
            _textDate.Type = FlatTextBoxType.Date;
            _textDate.KeyDown += new KeyEventHandler(DateKeyDown);
            _textDate.DateValue = DateTime.Today;
            Controls.Add(label1);
            Controls.Add(_textDate);
            _enterKeyList.Add(_textDate);
            y += _lineHeight;
            var label2 = GuiMethods.CreateLabel("Declaratie", 0, y);
            _textInvoice = GuiMethods.CreateTextBox(_x100, y);
            _textInvoice.Enter += new EventHandler(OnInvoiceEnter);
            _textInvoice.Leave += new EventHandler(OnInvoiceLeave);
            Controls.Add(label2);
            Controls.Add(_textInvoice);
            _enterKeyList.Add(_textInvoice);
            y += _lineHeight;
            var label3 = GuiMethods.CreateLabel("Bedrag", 0, y);
            _textAmount = GuiMethods.CreateTextBox(_x100, y);
            _textAmount.Type = FlatTextBoxType.Currency;
            Controls.Add(label3);
            Controls.Add(_textAmount);
            _enterKeyList.Add(_textAmount);
            y += _lineHeight;
            var label4 = GuiMethods.CreateLabel("Memo", 0, y);
            _textMemo = GuiMethods.CreateTextBox(_x100, y);
            _textMemo.MultiLine = true;
            _textMemo.ScrollBars = ScrollBars.Vertical;
            _textMemo.Height = 2 * _lineHeight;
            Controls.Add(label4);
            Controls.Add(_textMemo);
            _enterKeyList.Add(_textMemo);
            // The memo box is two lines tall, so y moves past those two lines plus a half-line gap
            // before the group box.
            y += 2 * _lineHeight + _lineHeight/2;
            // Positions of the radios are relative to the group box, not the panel, so they use
            // fixed DPI-scaled offsets rather than y.
            _radioPayment = GuiMethods.CreateRadioButton("betaald", _x10, _y20, DpiAwareX(85));
            _radioPayment.Checked = true;
            _radioCredited = GuiMethods.CreateRadioButton("gecrediteerd door", _x10, DpiAwareY(45), DpiAwareX(120));
            _textCreditInvoice = GuiMethods.CreateTextBox(_radioCredited.Right + _x5, DpiAwareY(45), _x200);
            _radioUncollectable = GuiMethods.CreateRadioButton("oninbaar", _x10, DpiAwareY(70), DpiAwareX(85));

            // bottom tracks the lowest radio, so the group box height below covers the optional
            // escrow radio when it exists.
            int bottom = _radioUncollectable.Bottom;
            
            if (_moduleEscrowAccount)
            {
                _radioThirdPartyAccount = GuiMethods.CreateRadioButton("verrekening derdengeld", _x10, DpiAwareY(95), DpiAwareX(200));
                _radioThirdPartyAccount.CheckedChanged += new EventHandler(OnCheckedChangeThirdPartyAccount);
                // The handler is wired to both CheckedChanged and Click. It just copies the
                // Checked state, so running it twice does no harm.
                _radioThirdPartyAccount.Click += new EventHandler(OnCheckedChangeThirdPartyAccount);
                bottom = _radioThirdPartyAccount.Bottom;
            }
            _radioGroupBox = new NorlaniaGroupBox("Afboeken als ...");
            _radioGroupBox.Top = y;
            _radioGroupBox.Width = _textAmount.Right - label3.Left;
            _radioGroupBox.Height = bottom + _y10;
            _radioGroupBox.Controls.Add(_radioPayment);
            _radioGroupBox.Controls.Add(_radioCredited);
            _radioGroupBox.Controls.Add(_textCreditInvoice);
            _radioGroupBox.Controls.Add(_radioUncollectable);
            if (_moduleEscrowAccount)
            { 
              _radioGroupBox.Controls.Add(_radioThirdPartyAccount);
            }
            Controls.Add(_radioGroupBox);
            _enterKeyList.Add(_radioGroupBox);

            SizeChanged += new EventHandler(OnSizeChangePaymentPanel);
        }

        private void OnInvoiceEnter(object sender, EventArgs e)
        {
            // The escrow case group is only created by AddOrUpdateThirdPartyPaymentGroup, which
            // returns early when the module is off, so null here means there is nothing to hide.
            if (_radioGroupBoxThirdPartyPayments == null) return; // ThirdPartyPayments module not active

            // The group is hidden while the invoice is being chosen.
            // AddOrUpdateThirdPartyPaymentGroup shows it again only once the invoice box has lost
            // focus.
            _radioGroupBoxThirdPartyPayments.Visible = false;
        }

        private void OnSizeChangePaymentPanel(object sender, EventArgs e)
        {
            if (_radioGroupBoxThirdPartyPayments == null) return; // ThirdPartyPayments module not active

            OnRadioGroupBoxThirdPartyPaymentsVisibleChanged(sender, e);
        }

        private void OnCheckedChangeThirdPartyAccount(object sender, EventArgs e)
        {
            if (_radioGroupBoxThirdPartyPayments == null) return; // ThirdPartyPayments module not active

            _radioGroupBoxThirdPartyPayments.Visible = _radioThirdPartyAccount.Checked;
        }

        private void OnInvoiceLeave(object sender, EventArgs e)
        {
            UpdateAmountAndCasesList();
        }

        private void UpdateAmountAndCasesList()
        {
            // In edit mode the stored amount must survive. Selection events fired by SetId in
            // OnCreateControl would otherwise overwrite it with the invoice's open amount.
            if (_editMode == true) return;
            // The Tag holds the selected invoice Guid. With no invoice, the amount is cleared and
            // the case list is reduced to the "not included" entry.
            if (_textInvoice.Tag.IsNullOrEmpty())
            {
                _textAmount.Text = "";
                AddOrUpdateThirdPartyPaymentGroup(null);
            }
            else
            {
                var invoice = new FinalInvoice((Guid)_textInvoice.Tag);
                // New payments default to the invoice's outstanding amount, AmountToPay.
                _textAmount.DecimalValue = invoice.AmountToPay;
                AddOrUpdateThirdPartyPaymentGroup(invoice);
            }
        }

        protected override void OnCreateControl()
        {
            // The search lists are built here rather than in the constructor. An id given earlier
            // through SetInvoice or SetCreditInvoice is only stored, and is applied below once the
            // CoupleData objects exist.
            RefreshInvoiceList();
            RefreshCreditInvoiceList();
            if (_initialValueInvoice != Guid.Empty)
            {
                _searchInvoice.SetId(_initialValueInvoice);
            }
            if (_initialValueCreditInvoice != Guid.Empty)
            {
                _searchCreditInvoices.SetId(_initialValueCreditInvoice);
            }
            if(_editMode == false)
            {
                _textDate.DateValue = DateTime.Today;
            }
        }


        private void RefreshInvoiceList()
        {
            Form form = FindForm();
            var invoices = new FinalInvoiceList();
            var filter = new InvoiceFilter();
            // Only unpaid, non-concept invoices are offered.
            filter.IsPaid = NoPartialYes.No;
            filter.IsConcept = false;
            invoices.ReadList(filter);
            // The preset invoice is added separately because it may already be paid. For example,
            // when editing a payment that settled it, the invoice no longer passes the unpaid
            // filter.
            if (_initialValueInvoice != Guid.Empty)
            {
                var filter2 = new InvoiceFilter();
                filter2.InvoiceId = _initialValueInvoice;
                invoices.AddToList(filter2);
            }
            if (invoices.Count == 0)
            {
                // An empty list means there is nothing to book a payment against, so the user is
                // told and the owning form is closed.
                MessageBox.Show("Er zijn geen openstaande declaraties in het systeem.");
                form.Close();
            }
            _searchInvoice = new CoupleData(invoices);
            _searchInvoice.InputBox = _textInvoice;
            _searchInvoice.InputForm = form;
            _searchInvoice.SelectionChanged += new EventHandler(OnSearchInvoiceSelectionChanged);
        }

        private void OnSearchInvoiceSelectionChanged(object sender, EventArgs e)
        {
            UpdateAmountAndCasesList();
        }

        private void RefreshCreditInvoiceList()
        {
            Form form = FindForm();
            var invoices = new FinalInvoiceList();
            var filter = new InvoiceFilter();
            // Candidate crediting invoices are non-concept invoices with IsDebet set to Yes, plus
            // the preset credit invoice if there is one.
            filter.IsDebet = Trivalent.Yes;
            filter.IsConcept = false;
            invoices.ReadList(filter);
            if (_initialValueCreditInvoice != Guid.Empty)
            {
                var filter2 = new InvoiceFilter();
                filter2.InvoiceId = _initialValueCreditInvoice;
                invoices.AddToList(filter2);
            }
            if (invoices.Count == 0)
            {
                // With no such invoices, the "credited by" option is disabled rather than hidden.
                _radioCredited.Enabled = false;
            }
            _searchCreditInvoices = new CoupleData(invoices);
            _searchCreditInvoices.InputBox = _textCreditInvoice;
            _searchCreditInvoices.InputForm = form;
        }

        private void DateKeyDown(object sender, KeyEventArgs e)
        {
            // Only when entering new payments, Up or Ctrl+Tab copies the date of the last
            // successfully saved payment and jumps to the next field. Before the first save,
            // _repeatDate is default(DateTime).
            if (_editMode == false)
            {
                if (e.KeyCode == Keys.Up ||
                    (e.KeyCode == Keys.Tab && e.Control == true))
                {
                    _textDate.DateValue = _repeatDate;
                    _enterKeyList.FocusNextControl();
                }
            }
        }

        public void SetInvoice(FinalInvoice invoice)
        {
            // The id is remembered for OnCreateControl in case the search list does not exist yet.
            // The case group is refreshed for the invoice's client either way.
            _initialValueInvoice = invoice.Id;
            if(_searchInvoice != null)
            { 
                _searchInvoice.SetId(invoice.Id);
            }
            AddOrUpdateThirdPartyPaymentGroup(invoice);
        }

        public void SetCreditInvoice(Guid invoiceId)
        {
            _initialValueCreditInvoice = invoiceId;
            if(_searchCreditInvoices != null)
            {
                _searchCreditInvoices.SetId(invoiceId);
            }
        }

        /// <summary>
        /// Add the group if it does not exist.
        /// </summary>
        /// <param name="invoice">Used to supply the list of cases</param>
        private void AddOrUpdateThirdPartyPaymentGroup(FinalInvoice invoice)
        {
            // The escrow module flag guarantees that _radioThirdPartyAccount exists for the
            // visibility check at the end.
            if (_moduleEscrowAccount == false) return;

            lock (_listCasesLock)
            {
                // The group and its list are created once. Later calls only clear the list, so the
                // controls and their event wiring are not duplicated.
                if (_radioGroupBoxThirdPartyPayments == null)
                {
                    _radioGroupBoxThirdPartyPayments = new NorlaniaGroupBox("Opnemen in derdengeldadministratie");
                    _radioGroupBoxThirdPartyPayments.VisibleChanged += new EventHandler(OnRadioGroupBoxThirdPartyPaymentsVisibleChanged);
                    _radioGroupBoxThirdPartyPayments.Width = _radioGroupBox.Width;
                    _listCases = new RadioButtonList();
                    _listCases.TabStop = false;
                    _listCases.Top = _y20;
                    _listCases.Left = _x10;
                    _listCases.Width = _radioGroupBoxThirdPartyPayments.Width - _x20;
                    // The list height comes from the group's height at creation. The anchors then
                    // keep it in step as OnRadioGroupBoxThirdPartyPaymentsVisibleChanged resizes
                    // the group.
                    _listCases.Height = _radioGroupBoxThirdPartyPayments.Height - DpiAwareY(30);
                    _listCases.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    _radioGroupBoxThirdPartyPayments.Controls.Add(_listCases);
                    Controls.Add(_radioGroupBoxThirdPartyPayments);
                    _enterKeyList.Add(_radioGroupBoxThirdPartyPayments);
                }
                else
                {
                    _listCases.Clear();
                }
                // Guid.Empty marks the "do not include in third-party administration" choice.
                // WriteProperties treats selecting it as deleting any escrow entry.
                _listCases.Add("Niet opnemen in derdengeldadministratie", Guid.Empty);
                if(invoice != null)
                { 
                    FillListCase(invoice.ClientId);
                }
                // Every rebuild resets the choice to the first radio whose Tag IsNullOrEmpty
                // reports as empty.
                _listCases.RadioButtons.First(radio => radio.Tag.IsNullOrEmpty()).Checked = true;
            }

            // The group is only shown when the third-party radio is checked and neither the
            // invoice box nor its search control has focus.
            _radioGroupBoxThirdPartyPayments.Visible = _textInvoice != null && 
                _textInvoice.Focused == false &&
                _searchInvoice?.ContainsFocus != true &&
                _radioThirdPartyAccount.Checked;
        }

        private void OnRadioGroupBoxThirdPartyPaymentsVisibleChanged(object sender, EventArgs e)
        {
            if (_radioGroupBoxThirdPartyPayments == null) return; // ThirdPartyPayments module not active

            // The group sits half a line below the write-off group and stretches to the bottom of
            // the client area, but is never shorter than two lines. With _lineHeight 20, a group
            // bottom of 200 and a client height of 230, Top becomes 210 and Height becomes max(40,
            // 20) = 40.
            _radioGroupBoxThirdPartyPayments.Top = (int) (_radioGroupBox.Bottom + _lineHeight/2.0);
            _radioGroupBoxThirdPartyPayments.Height = Math.Max(2*_lineHeight,ClientSize.Height - _radioGroupBoxThirdPartyPayments.Top);
        }

        private void FillListCase(Guid clientId, bool showArchivedCase = false)
        {
            // The query selects distinct, non-deleted cases linked to the client through
            // CaseForClient that have at least one non-deleted EscrowAccount row, sorted by name.
            // Archived cases are left out unless requested.
            using (var command = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                command.TableName = "Cases";
                command.Distinct = true;
                command.AddField("CasesGUID");
                command.AddField("CasesNumber");
                command.AddField("CasesName");
                command.AddGroupByFields();
                command.AddInnerJoin("CaseForClient", "CasesGUID", "CaseForClientCaseGUID");
                command.AddInnerJoin("EscrowAccount", "CasesGUID", "EscrowAccountCaseGUID");
                command.Where.AddWhere("CaseForClientIsDeleted", false);
                command.Where.AddWhere("CaseForClientClientGUID", clientId);
                command.Where.AddWhere("CasesIsDeleted", false);
                if (showArchivedCase == false)
                    command.Where.AddWhere("CasesPhase", (int) CasePhase.Archived, DbFieldComparer.Different);
                command.Where.AddWhere("EscrowAccountIsDeleted", false);
                command.AddOrderByField("CasesName");
                command.Execute();
                while (command.Read())
                {
                    string name = command.GetString("CasesName");
                    string number = command.GetString("CasesNumber");
                    string combined = name;
                    // Items are labelled "name [number]", or just the name when the number is
                    // blank. For example, "Smith estate" with number 12 becomes "Smith estate
                    // [12]".
                    if (!string.IsNullOrWhiteSpace(number))
                    {
                        combined += " [" + number + "]";
                    }
                    // A case already in the list is not added again. This matters when
                    // ReadProperties calls FillListCase a second time to include archived cases.
                    if (!_listCases.CheckItem(command.GetGuid("CasesGUID")))
                    {
                        _listCases.Add(combined, command.GetGuid("CasesGUID"));
                    }
                }
            }
        }

        public override void ReadProperties(IBusinessObject obj)
        {
            Payment payment = obj as Payment;
            if (payment == null)
            {
                throw new ArgumentException("obj is null or not of the type Payment");
            }
            // Edit mode is set first, so invoice selection events triggered while loading leave
            // the stored amount and date alone.
            _editMode = true;
            _textDate.DateValue = payment.Date;
            _textAmount.DecimalValue = payment.Amount;
            _textMemo.Text = payment.Memo;
            var invoice = new FinalInvoice(payment.InvoiceId);
            SetInvoice(invoice); 
            switch (payment.Type)
            {
                case PaymentType.Received:
                    _radioPayment.Checked = true;
                    break;
                case PaymentType.CreditedBy:
                    _radioCredited.Checked = true;
                    SetCreditInvoice(payment.CreditInvoiceId);
                    break;
                case PaymentType.Uncollectable:
                    _radioUncollectable.Checked = true;
                    break;
                case PaymentType.ThirdPartyMoney:
                    // With the module off, a ThirdPartyMoney payment checks no radio, and
                    // "betaald" stays checked from the constructor.
                    if (_moduleEscrowAccount == true)
                        _radioThirdPartyAccount.Checked = true;
                    break;
                default:
                    break;
            }

            // For a third-party payment, the case it was booked against is found through its
            // EscrowAccount row and checked. If no row exists, caseId stays Guid.Empty and the
            // "not included" entry is checked.
            if (_moduleEscrowAccount == true && _radioGroupBoxThirdPartyPayments != null && _radioThirdPartyAccount.Checked)
            {
                _radioGroupBoxThirdPartyPayments.Visible = true;
                Guid caseId = Guid.Empty;
                lock (_listCasesLock)
                {
                    // Read case.
                    using (var command = DataCommandFactory.Instance.GetSelectDataCommand())
                    {
                        command.TableName = "EscrowAccount";
                        command.AddInnerJoin("Cases", "EscrowAccountCaseGUID", "CasesGUID");
                        command.AddField("CasesGUID");
                        command.AddField("CasesPhase");
                        command.Where.AddWhere("EscrowAccountPaymentGUID", payment.Id);
                        command.Where.AddWhere("EscrowAccountIsDeleted", false);
                        command.Execute();
                        if (command.Read())
                        {
                            caseId = command.GetGuid("CasesGUID");
                            // An archived case is not in the normal list, so the list is filled
                            // again with archived cases included to make it selectable.
                            if (command.GetInteger("CasesPhase") == (int) CasePhase.Archived)
                            {
                                FillListCase(invoice.ClientId, showArchivedCase: true);
                            }
                        }
                    }

                    _listCases.CheckItem(caseId);
                }
            }
        }

        public override void WriteProperties(IBusinessObject obj)
        {
            Payment payment = obj as Payment;
            if (payment == null)
            {
                throw new ArgumentException("obj is null or not of the type Payment", "obj");
            }
            payment.Date = _textDate.DateValue;
            // A cleared Tag, as left by Clean, yields Guid.Empty. Payment validation then decides
            // whether that is acceptable.
            payment.InvoiceId = (_textInvoice.Tag == null ? Guid.Empty : (Guid)_textInvoice.Tag);
            payment.Amount = _textAmount.DecimalValue;
            payment.Memo = _textMemo.Text;
            if (_radioPayment.Checked)
            {
                payment.Type = PaymentType.Received;
                // Every type other than a third-party offset removes any escrow rows linked to
                // this payment, so switching type on edit does not leave stale entries.
                DeleteThirdPartyPayment(payment);
            }
            else if (_radioCredited.Checked)
            {
                payment.Type = PaymentType.CreditedBy;
                payment.CreditInvoiceId = (_textCreditInvoice.Tag == null ? Guid.Empty : (Guid)_textCreditInvoice.Tag);
                DeleteThirdPartyPayment(payment);
            }
            else if(_moduleEscrowAccount == true && _radioGroupBoxThirdPartyPayments != null && _radioThirdPartyAccount.Checked)
            {
                payment.Type = PaymentType.ThirdPartyMoney;
                // An escrow row is written only when the case group is visible and a real case,
                // not the Guid.Empty entry, is selected. Otherwise existing rows are removed.
                if (_moduleEscrowAccount == true && _radioGroupBoxThirdPartyPayments.Visible == true &&
                    !((Guid)_listCases.SelectedItem).Equals(Guid.Empty))
                {
                    SaveThirdPartyPayment(payment);
                }
                else
                {
                    DeleteThirdPartyPayment(payment);
                }
            }
            else
            {
                payment.Type = PaymentType.Uncollectable;
                DeleteThirdPartyPayment(payment);
            }
        }

        private void DeleteThirdPartyPayment(Payment payment)
        {
            using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = "EscrowAccount";
                select.AddField("EscrowAccountGUID");
                select.AddField("EscrowAccountCaseGUID");
                select.Where.AddWhere("EscrowAccountPaymentGUID",payment.Id);
                select.Where.AddWhere("EscrowAccountIsDeleted", false);
                select.Execute();
                // Every non-deleted escrow row linked to the payment is deleted, and its case is
                // saved again afterwards.
                while (select.Read())
                {
                    var threePartyPayment = new ThirdPartyPayment(select.GetGuid("EscrowAccountGUID"));
                    var caseNew = new Case(select.GetGuid("EscrowAccountCaseGUID"));
                    threePartyPayment.Delete();
                    caseNew.Save();
                }
            }
        }

        private void SaveThirdPartyPayment(Payment payment)
        {
            using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = "EscrowAccount";
                select.AddField("EscrowAccountGUID");
                select.Where.AddWhere("EscrowAccountPaymentGUID", payment.Id);
                select.Where.AddWhere("EscrowAccountIsDeleted", false);
                select.Execute();
                ThirdPartyPayment escrowAccount;
                // An existing row for the payment is updated in place, so there is at most one
                // active entry per payment from this path. Otherwise a new one is created.
                if (select.Read())
                {
                     escrowAccount = new ThirdPartyPayment(select.GetGuid("EscrowAccountGUID"));
                }
                else
                {
                    escrowAccount = new ThirdPartyPayment();
                }
                // The amount is stored negated, so a payment of 150.00 becomes an escrow entry of
                // -150.00 against the selected case.
                escrowAccount.Amount = -payment.Amount;
                escrowAccount.CaseId = (Guid)_listCases.SelectedItem;
                escrowAccount.Date = payment.Date;
                var invoice = new FinalInvoice(payment.InvoiceId);
                escrowAccount.Description = $"Verrekening met declaratie {invoice.Number}";
                escrowAccount.InvoicePaymentId = payment.Id;
                escrowAccount.Save();
            }
        }

        public void Clean()
        {
            // The panel is reset for the next entry. The date reverts to the last saved date, and
            // Tags are cleared because WriteProperties reads the ids from them.
            _textDate.DateValue = _repeatDate;
            _textInvoice.Text = string.Empty;
            _textInvoice.Tag = null;
            _textAmount.Text = string.Empty;
            _textCreditInvoice.Text = string.Empty;
            _textCreditInvoice.Tag = null;
            _radioPayment.Checked = true;
            _textMemo.Text = string.Empty;
            if (_moduleEscrowAccount == true && _radioGroupBoxThirdPartyPayments != null)
            {
                _listCases.Clear();
                _radioGroupBoxThirdPartyPayments.Visible = false;
            }
        }

        public bool Save()
        {
            // Always builds a new Payment, so this path records new payments; editing goes through
            // WriteProperties on the existing object. Its id is set now, so an escrow entry that
            // WriteProperties writes is linked to it and can be found again.
            Payment payment = new Payment { Id = Guid.NewGuid() };
            WriteProperties(payment);

            if (payment.Validate().ShowMessages())
            {
                payment.Save();
                // The date is kept for the next entry only after a successful save.
                StoreRepeatableValues();
                return true;
            }
            else
            {
                // WriteProperties has already written escrow rows under the new id, so they are
                // removed when validation fails.
                DeleteThirdPartyPayment(payment);
                return false;
            }
        }

        private void StoreRepeatableValues()
        {
            _repeatDate = _textDate.DateValue;
        }

        private FlatTextBox _textDate;
        private FlatTextBox _textInvoice;
        private FlatTextBox _textAmount;
        private FlatTextBox _textCreditInvoice;
        private FlatTextBox _textMemo;
        private RadioButton _radioPayment;
        private RadioButton _radioCredited;
        private RadioButton _radioUncollectable;
        private RadioButton _radioThirdPartyAccount;
        private RadioButtonList _listCases;
        private CoupleData _searchInvoice;
        private CoupleData _searchCreditInvoices;
        /// <summary>
        /// This is the date of the last saved payment. Clean and the date shortcut reuse it.
        /// </summary>
        private DateTime _repeatDate;
        private NorlaniaGroupBox _radioGroupBox;
        private NorlaniaGroupBox _radioGroupBoxThirdPartyPayments;
        /// <summary>
        /// This guards the rebuilding of _listCases in AddOrUpdateThirdPartyPaymentGroup and the
        /// case selection in ReadProperties.
        /// </summary>
        private object _listCasesLock = new object();
        /// <summary>
        /// These hold the ids requested before the search lists existed. The refresh methods add
        /// them to the lists even when the filters exclude them.
        /// </summary>
        private Guid _initialValueInvoice = Guid.Empty;
        private Guid _initialValueCreditInvoice = Guid.Empty;
        /// <summary>
        /// The constructor overwrites this from Configuration, and it then decides whether any
        /// escrow controls are created.
        /// </summary>
        private bool _moduleEscrowAccount = true;
    }
}
