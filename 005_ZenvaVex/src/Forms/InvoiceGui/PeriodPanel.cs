/*
 * Builds the period step of the invoice wizard. When the control is created it lays out the sender
 * choice, the send date, the period start and end, the disbursement, retainer and non-paid
 * options, a minimum amount and a next button, with a warning panel filling the remaining height.
 * Checking a sender or changing either period date rebuilds the warnings through InvoiceLogic for
 * the currently selected sender ids. On next, the input is validated, and empty dates get defaults
 * written back into their boxes. The values are then stored in the shared session under one route
 * value before the OK event is raised.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Forms.InvoiceGui
{
    class PeriodPanel : InvoicePanel
    {
        private FlatTextBox _textInvoiceDate;
        private FlatTextBox _textPeriodEnd;
        private FlatTextBox _textPeriodStart;
        private FlatTextBox _textMinimumAmount;
        private CheckedListBox _checkedListBoxSender;
        private CheckBox _checkDisbursements;
        private CheckBox _checkApplyRetainers;
        private CheckBox _checkShowNonPaidInvoices;
        private NorlaniaScrollablePanel _warningPanel;

        /// <summary>
        /// Used only as the initial checked state of the non-paid checkbox.
        /// </summary>
        private bool _showNonPaidInvoices;
        /// <summary>
        /// Read once in the constructor; it selects the session key for the sender ids on next and
        /// decides whether the cases-without-company warning is checked.
        /// </summary>
        private CompanyStructure _structure;

        // Gehele lijst (vanaf MainForm), zodat we rekening kunnen houden met selectie
        private List<ILetterSender> _invoiceSenders;

        public PeriodPanel()
        {
            _structure = Configuration.Instance.GetCompanyStructure();
            _showNonPaidInvoices = Configuration.Instance.GetSettingAsBoolean("InvoiceShowNonPaid", false);
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // Controls are added to this list in the same order as they are laid out, top to
            // bottom.
            _enterKeyList = new EnterControlList();
            // Running vertical position; each row adds its height so the next row starts below it.
            int top = 0;

            // ---- Advocaten / Ondernemingen ---- //
            _invoiceSenders = MainForm.Instance.GetInvoiceSenders();

            // With zero or one sender no list is created and _checkedListBoxSender stays null.
            // GetSelectedSenderIds then falls back to all senders, and validation skips the sender
            // check.
            if (_invoiceSenders.Count > 1)
            {
                Label label = GuiMethods.CreateLabel("Advocaat / Onderneming", 0, top);

                _checkedListBoxSender = new CheckedListBox
                {
                    Left = _x200,
                    Top = top,
                    CheckOnClick = true
                };
                // ItemCheck is raised before the checked state changes, which is why the handler
                // defers its work.
                _checkedListBoxSender.ItemCheck += OnCompanyOrLawyerSelectionChanged;

                Controls.Add(label);
                Controls.Add(_checkedListBoxSender);
                _enterKeyList.Add(_checkedListBoxSender);

                foreach (var s in _invoiceSenders)
                {
                    _checkedListBoxSender.Items.Add(s);
                }

                // Pas grootte zodat maximaal 5 items zichtbaar zijn
                SetCheckedListBoxSize(_checkedListBoxSender, _invoiceSenders.Count);

                // Uses the height after SetCheckedListBoxSize, so the next row starts just below
                // the visible items.
                top += _checkedListBoxSender.Height + _y5;

                // Standaard: de huidige medewerker, anders de "default"-advocaat (DefEmployee) checken
                Guid defEmployeeId =
                    MainForm.Instance.Employee?.Id
                    ?? Configuration.Instance.GetSettingAsGUID("DefEmployee", Guid.Empty);

                // Checks only the first sender whose Id matches and scrolls it to the top. If
                // nothing matches, for example when the setting falls back to Guid.Empty, no item
                // is checked and validation will require a choice.
                for (int i = 0; i < _checkedListBoxSender.Items.Count; i++)
                {
                    var s = (ILetterSender)_checkedListBoxSender.Items[i];
                    if (s.Id == defEmployeeId)
                    {
                        // This raises ItemCheck, which posts an UpdateWarnings call that runs
                        // after this method, once the warning panel exists.
                        _checkedListBoxSender.SetItemChecked(i, true);
                        _checkedListBoxSender.TopIndex = i;
                        break;
                    }
                }
            }

            // Factuurdatum
            Label labelInvoiceDate = GuiMethods.CreateLabel("Verzenddatum", 0, top);
            _textInvoiceDate = GuiMethods.CreateTextBox(_x200, top, _x200);
            _textInvoiceDate.Type = FlatTextBoxType.Date;
            _textInvoiceDate.DateValue = DateTime.Today;
            Controls.Add(labelInvoiceDate);
            Controls.Add(_textInvoiceDate);
            _enterKeyList.Add(_textInvoiceDate);
            top += _lineHeight;

            // Periode
            DateTime endOfLastMonth = DateTools.GetLastDayOfPreviousMonth();

            Label labelPeriodStart = GuiMethods.CreateLabel("Periode start / Vanaf", 0, top);
            _textPeriodStart = GuiMethods.CreateTextBox(_x200, top, _x200);
            _textPeriodStart.Type = FlatTextBoxType.Date;
            // Same value that validation substitutes for an empty start date.
            _textPeriodStart.DateValue = new DateTime(2000, 1, 1);
            // Subscribed only after the default is assigned; the end date box follows the same
            // order.
            _textPeriodStart.ValueChanged += OnPeriodValueChanged;
            Controls.Add(labelPeriodStart);
            Controls.Add(_textPeriodStart);
            _enterKeyList.Add(_textPeriodStart);
            top += _lineHeight;

            Label labelPeriodEnd = GuiMethods.CreateLabel("Periode einde / Tot en met", 0, top);
            _textPeriodEnd = GuiMethods.CreateTextBox(_x200, top, _x200);
            _textPeriodEnd.Type = FlatTextBoxType.Date;
            // Defaults to the last day of the previous month, so any day in March gives the last
            // day of February.
            _textPeriodEnd.DateValue = endOfLastMonth;
            _textPeriodEnd.ValueChanged += OnPeriodValueChanged;
            Controls.Add(labelPeriodEnd);
            Controls.Add(_textPeriodEnd);
            _enterKeyList.Add(_textPeriodEnd);
            top += _lineHeight;

            // Declareren van verschotten
            Label labelDIB = GuiMethods.CreateLabel("Verschotten declareren", 0, top);
            _checkDisbursements = GuiMethods.CreateCheckBox("ja", _x200, top);
            _checkDisbursements.Checked = true;
            Controls.Add(labelDIB);
            Controls.Add(_checkDisbursements);
            top += _lineHeight;

            // Voorschotten
            Label labelRetainers = GuiMethods.CreateLabel("Verrekenen met voorschot", 0, top);
            _checkApplyRetainers = GuiMethods.CreateCheckBox("ja", _x200, top);
            _checkApplyRetainers.Checked = true;
            Controls.Add(labelRetainers);
            Controls.Add(_checkApplyRetainers);
            top += _lineHeight;

            // Toon openstaande declaraties
            Label labelShowNonPaid = GuiMethods.CreateLabel("Toon openstaande declaraties", 0, top);
            _checkShowNonPaidInvoices = GuiMethods.CreateCheckBox("ja", _x200, top);
            // The initial state comes from the InvoiceShowNonPaid setting, which defaults to
            // false.
            _checkShowNonPaidInvoices.Checked = _showNonPaidInvoices;
            Controls.Add(labelShowNonPaid);
            Controls.Add(_checkShowNonPaidInvoices);
            top += _lineHeight;

            // Minimum bedrag
            Label labelMinimumAmount = GuiMethods.CreateLabel("Minimum declaratiebedrag", 0, top);
            _textMinimumAmount = GuiMethods.CreateTextBox(_x200, top, _x100);
            _textMinimumAmount.Type = FlatTextBoxType.Decimal;
            Controls.Add(labelMinimumAmount);
            Controls.Add(_textMinimumAmount);
            _enterKeyList.Add(_textMinimumAmount);
            top += _lineHeight;

            // Volgende knop
            Button nextButton = GuiMethods.CreateButton("Volgende", _x200, top, _x200, Properties.Resources.arrow_right);
            nextButton.BackColor = NorlaniaColors.OkGreen;
            nextButton.Click += OnNextClick;
            Controls.Add(nextButton);
            _enterKeyList.Add(nextButton);

            // Warnings-scrollpaneel
            _warningPanel = new NorlaniaScrollablePanel
            {
                BackColor = Global.WarningColor,
                Top = top + 2 * _lineHeight,
                Width = Width,
                Height = Height - (top + 2 * _lineHeight),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            Controls.Add(_warningPanel);

            // Fills the warnings once for the default dates and sender selection.
            UpdateWarnings();
        }

        /// <summary>
        /// Sets the visible height to min(count, 5) item heights, so 8 senders with 16-pixel items
        /// give an 80-pixel client area and the rest scroll. It measures item 0, so the list must
        /// already contain at least one item. The width is reset to _x200 after the client size
        /// changes.
        /// </summary>
        private void SetCheckedListBoxSize(CheckedListBox checkedListBox, int count)
        {
            // Hoogte = min(count, 5) * itemHeight
            int itemHeight = checkedListBox.GetItemRectangle(0).Height;
            int visibleCount = Math.Min(count, 5);
            int height = (visibleCount * itemHeight);

            checkedListBox.ClientSize = new Size(checkedListBox.ClientSize.Width, height);
            checkedListBox.Width = _x200;
        }

        private void OnCompanyOrLawyerSelectionChanged(object sender, EventArgs e)
        {
            // Posted with BeginInvoke so that it runs after the ItemCheck change takes effect;
            // otherwise GetSelectedSenderIds would still see the old check state.
            BeginInvoke((MethodInvoker)(() => UpdateWarnings()));
        }

        private void OnPeriodValueChanged(object sender, ValueChangedEventArgs e)
        {
            UpdateWarnings();
        }

        /// <summary>
        /// Nothing is stored and the wizard does not advance when ShowMessages returns false.
        /// Otherwise the route is registered first and every value is stored under that same route
        /// value.
        /// </summary>
        protected override void OnNextClick(object sender, EventArgs e)
        {
            DataValidation dv = ValidateUserInput();
            if (!dv.ShowMessages())
            {
                return;
            }

            _session.AddToRoute(33554432u);

            // Stays null for any other company structure, in which case no sender ids are stored.
            InvoiceWizardSession.SessionKeys? senderKey = null;
            if (_structure == CompanyStructure.FirmWithCompanies)
            {
                senderKey = InvoiceWizardSession.SessionKeys.CompanyId;
            }
            else if (_structure == CompanyStructure.FirmWithLawyers)
            {
                senderKey = InvoiceWizardSession.SessionKeys.LawyerId;
            }

            if (senderKey.HasValue)
            {
                List<Guid> senderIds = GetSelectedSenderIds();
                _session.AddUserInput(33554432u, senderKey.Value, senderIds);
            }

            _session.AddUserInput(33554432u, InvoiceWizardSession.SessionKeys.InvoiceDate, _textInvoiceDate.DateValue);
            _session.AddUserInput(33554432u, InvoiceWizardSession.SessionKeys.PeriodStart, _textPeriodStart.DateValue);
            _session.AddUserInput(33554432u, InvoiceWizardSession.SessionKeys.PeriodEnd, _textPeriodEnd.DateValue);
            _session.AddUserInput(33554432u, InvoiceWizardSession.SessionKeys.MinimumAmount, _textMinimumAmount.DecimalValue);
            _session.AddUserInput(33554432u, InvoiceWizardSession.SessionKeys.Disbursements, _checkDisbursements.Checked);
            _session.AddUserInput(33554432u, InvoiceWizardSession.SessionKeys.ShowNonPaidInvoices, _checkShowNonPaidInvoices.Checked);
            // The checkbox is mapped to the RetainerSettlement enum rather than being stored as a
            // bool.
            _session.AddUserInput(33554432u, InvoiceWizardSession.SessionKeys.ApplyRetainer,
                _checkApplyRetainers.Checked ? RetainerSettlement.Apply : RetainerSettlement.DontApply);

            // Raised only after all input is in the session.
            RaiseOkClickedEvent(sender, e);
        }

        /// <summary>
        /// Returns the ids of the checked items in list order, or an empty list if none are
        /// checked. Without a list, it returns the ids of all senders.
        /// </summary>
        private List<Guid> GetSelectedSenderIds()
        {
            List<Guid> ids = new List<Guid>();

            if (_checkedListBoxSender != null)
            {
                foreach (int idx in _checkedListBoxSender.CheckedIndices)
                {
                    ids.Add(((ILetterSender)_checkedListBoxSender.Items[idx]).Id);
                }
            }
            else
            {
                // Geen keuzelijst: alle afzenders gebruiken
                ids.AddRange(_invoiceSenders.Select(s => s.Id));
            }

            return ids;
        }

        /// <summary>
        /// A date with zero Ticks (DateTime.MinValue) counts as empty. The fallback is written back
        /// into the box, so OnNextClick stores the substituted value. An empty end date becomes
        /// today, not the initial last-day-of-previous-month default.
        /// </summary>
        private DataValidation ValidateUserInput()
        {
            DataValidation dv = new DataValidation();

            if (_checkedListBoxSender != null && _checkedListBoxSender.CheckedItems.Count == 0)
            {
                // Only this message is added with MessageOnlyCancel; the others use the default
                // message type.
                dv.AddMessage("U heeft niet aangegeven voor welke advocaat/onderneming u wenst te declareren.", DataValidationEnumeration.MessageOnlyCancel);
            }

            if (_textInvoiceDate.DateValue.Ticks == 0)
            {
                dv.AddMessage("U heeft geen verzenddatum ingevuld. De datum van vandaag zal worden gebruikt.");
                _textInvoiceDate.DateValue = DateTime.Today;
            }

            if (_textPeriodStart.DateValue.Ticks == 0)
            {
                dv.AddMessage("U heeft geen startdatum ingevuld. De datum 1 januari 2000 wordt gebruikt.");
                _textPeriodStart.DateValue = new DateTime(2000, 1, 1);
            }

            if (_textPeriodEnd.DateValue.Ticks == 0)
            {
                dv.AddMessage("U heeft geen einddatum ingevuld. De datum van vandaag zal worden gebruikt.");
                _textPeriodEnd.DateValue = DateTime.Today;
            }

            // Runs after the fallbacks, so an empty end date becomes today and never triggers this
            // for a send date of today.
            if (_textInvoiceDate.DateValue < _textPeriodEnd.DateValue)
            {
                dv.AddMessage("De verzenddatum ligt voor de einddatum van de te declareren periode.");
            }

            if (_textMinimumAmount.DecimalValue < 0)
            {
                dv.AddMessage("U heeft een minimaal te declareren bedrag onder te 0 ingevoerd.");
            }

            return dv;
        }

        /// <summary>
        /// Clears and rebuilds the warning labels for the current senders and period.
        /// </summary>
        private void UpdateWarnings()
        {
            // Returns early when called before OnCreateControl has created the warning panel.
            if (_warningPanel == null)
            {
                return;
            }

            try
            {
                // The finally block restores the default cursor even when an InvoiceLogic call
                // throws.
                Cursor = Cursors.WaitCursor;
                _warningPanel.ClearContentPanel();

                List<Guid> senderIds = GetSelectedSenderIds();

                int countUnknownClients = InvoiceLogic.GetCountOfClientsUnknownPayingOrProDeo(_structure, senderIds);
                string missingHourFeesMessage = InvoiceLogic.GetMessageForMissingHourFees(_structure, senderIds,
                    _textPeriodStart.DateValue, _textPeriodEnd.DateValue);

                // Vertical slot for the hour-fee message. It is one line below the top slot, or
                // two when the cases-without-company warning is shown. For example, with both
                // count warnings present, the hour-fee label sits at _y10 + 2 * _lineHeight.
                int topOffset = _lineHeight;

                if (countUnknownClients > 0)
                {
                    Label lbl = GuiMethods.CreateLabel(
                        $"Voor {countUnknownClients} relaties is niet aangegeven of deze betalend of toevoegend zijn.",
                        _x10, _y10);
                    _warningPanel.AddControl(lbl);
                }

                if (_structure == CompanyStructure.FirmWithCompanies)
                {
                    int countCasesWithoutCompany = InvoiceLogic.GetCountOfCasesWithUnknownCompanies();
                    if (countCasesWithoutCompany > 0)
                    {
                        Label lbl = GuiMethods.CreateLabel(
                            $"Voor {countCasesWithoutCompany} dossiers is niet aangegeven uit naam van welke eigen organistatie deze gedeclareerd moet worden.",
                            _x10, _y10 + _lineHeight);
                        _warningPanel.AddControl(lbl);
                        topOffset = 2 * _lineHeight;
                    }
                }

                if (missingHourFeesMessage != null)
                {
                    Label lbl = GuiMethods.CreateLabel(missingHourFeesMessage, _x10, _y10 + topOffset);
                    _warningPanel.AddControl(lbl);
                }

                // Hides the panel when no warning was added.
                _warningPanel.Visible = _warningPanel.ControlCount > 0;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
    }
}
