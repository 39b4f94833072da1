/*
 * Collects the input for crediting an amount in the invoice wizard: send date, the sending company
 * or lawyer (depending on the configured company structure), client, amount, VAT treatment and an
 * optional debit invoice to offset against. The lookups form a chain. Choosing a company or lawyer
 * rebuilds the client search list. Choosing a client shows or hides the VAT options and rebuilds
 * the invoice search list. On Next the input is validated, every value is stored in the wizard
 * session under one page number chosen by the VAT option, and the OK event is raised.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using Norlania.BusinessLogic;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using ZenvaVex.Properties;

namespace ZenvaVex.Forms.InvoiceGui
{
  internal class CreditAmountPanel : InvoicePanel
  {
    public CreditAmountPanel()
      : base()
    {
      // The structure is read once here. The layout, validation and Next handler all branch on
      // this same value, so at most one of the company and lawyer boxes is ever created.
      _structure = Instance.GetCompanyStructure();
    }

    public override string Caption { get { return "Bedrag crediteren"; } }

    protected override void OnCreateControl()
    {
      base.OnCreateControl();

      _enterKeyList = new EnterControlList();

      int y = _lineHeight;
      Label labelInvoiceDate = GuiMethods.CreateLabel("Verzenddatum", 0, y);
      _textInvoiceDate = GuiMethods.CreateTextBox(_x200, y, _x300);
      _textInvoiceDate.Type = FlatTextBoxType.Date;
      // The send date starts as today; ValidateUserInput also falls back to today if the box is
      // cleared.
      _textInvoiceDate.DateValue = DateTime.Today;
      Controls.Add(labelInvoiceDate);
      Controls.Add(_textInvoiceDate);
      _enterKeyList.Add(_textInvoiceDate);

      y += _lineHeight;
      if (_structure == CompanyStructure.Company)
      {
        Label labelCompany = GuiMethods.CreateLabel("Onderneming", 0, y);
        _textCompany = GuiMethods.CreateTextBox(_x200, y, _x300);
        Controls.Add(labelCompany);
        Controls.Add(_textCompany);
        _enterKeyList.Add(_textCompany);

        y += _lineHeight;

        CompanyList companyList = new CompanyList();
        companyList.ReadAll();
        _searchCompany = new CoupleData(companyList);
        _searchCompany.InputForm = FindForm();
        _searchCompany.InputBox = _textCompany;

        // Leaving the box, pressing Enter in it, or picking from the search control all lead to
        // RefreshClientList, so the client list follows the chosen company.
        _textCompany.Leave += new EventHandler(OnCompanyOrLawyerSelectionChanged);
        _textCompany.KeyDown += new KeyEventHandler(OnCompanyOrLawyerKeyDown);
        _searchCompany.SelectionChanged += new EventHandler(OnCompanyOrLawyerSelectionChanged);
      }
      else if (_structure == CompanyStructure.Lawyer)
      {
        Label labelLawyer = GuiMethods.CreateLabel("Advocaat", 0, y);
        _textLawyer = GuiMethods.CreateTextBox(_x200, y, _x300);
        Controls.Add(labelLawyer);
        Controls.Add(_textLawyer);
        _enterKeyList.Add(_textLawyer);

        y += _lineHeight;

        Global.SetDefaultUser(_textLawyer);

        EmployeeList employeeList = new EmployeeList();
        EmployeeFilter filter = new EmployeeFilter { IsActive = true };

        // When the user may only see their own financial information, the lawyer list holds only
        // their own employee record; below, that record is preselected and the box made read-only.
        bool onlyOwnFinance = MainForm.Instance.OnlyOwnFinancialInformation;
        if (onlyOwnFinance)
        {
          filter.EmployeeIds = new List<Guid> { MainForm.Instance.Employee.Id };
        }

        employeeList.ReadList(filter);
        _searchLawyer = new CoupleData(employeeList);
        _searchLawyer.InputForm = FindForm();
        _searchLawyer.InputBox = _textLawyer;

        // Set the own employee id in the search control and lock it
        if (onlyOwnFinance)
        {
          _searchLawyer.SetId(MainForm.Instance.Employee.Id);
          _searchLawyer.InputBox.ReadOnly = true;
        }

        _textLawyer.Leave += new EventHandler(OnCompanyOrLawyerSelectionChanged);
        _textLawyer.KeyDown += new KeyEventHandler(OnCompanyOrLawyerKeyDown);
        _searchLawyer.SelectionChanged += new EventHandler(OnCompanyOrLawyerSelectionChanged);
      }

      RefreshClientList();

      Label labelClient = GuiMethods.CreateLabel("Relatie", _leftMargin, y);
      _textClient = GuiMethods.CreateTextBox(_x200, y);
      RefreshClientList();
      // The handler is kept in a field so RefreshClientList can detach it from the old search
      // control before disposing that control.
      _clientLeaveOrSelectionChangedHandler = new EventHandler(OnClientSearchLeaveOrSelectionChanged);
      _textClient.Leave += _clientLeaveOrSelectionChangedHandler;
      _searchClient.InputBox = _textClient;
      _searchClient.SelectionChanged += _clientLeaveOrSelectionChangedHandler;

      Controls.Add(labelClient);
      Controls.Add(_textClient);
      _enterKeyList.Add(_textClient);

      y += _lineHeight;
      Label labelRetainer = GuiMethods.CreateLabel("Bedrag", _leftMargin, y);
      _textRetainer = GuiMethods.CreateTextBox(_x200, y, _x100);
      _textRetainer.Type = FlatTextBoxType.Currency;

      Controls.Add(labelRetainer);
      Controls.Add(_textRetainer);
      _enterKeyList.Add(_textRetainer);

      y += _lineHeight;
      // The VAT options sit in their own panel so a client without VAT can hide them all at once.
      // A hidden panel makes OnNextClick take the without-VAT route whatever radio is checked.
      _panelVat = new Panel();
      _panelVat.Top = y;
      _panelVat.Width = _x400;
      _panelVat.Height = DpiAwareY(85);

      var labelVat = GuiMethods.CreateLabel("Btw in rekening brengen", _leftMargin, 0);
      _radioAmountIsExclVat = GuiMethods.CreateRadioButton("ja, bedrag is exclusief btw", _x200, 0);
      // Exclusive of VAT is the default choice.
      _radioAmountIsExclVat.Checked = true;
      _radioAmountIsInclVat = GuiMethods.CreateRadioButton("ja, bedrag is inclusief btw", _x200, _y20);
      _radioRetainerWithoutVat = GuiMethods.CreateRadioButton("nee, bedrag zonder btw", _x200, (2 * _y20));

      _panelVat.Controls.Add(labelVat);
      _panelVat.Controls.Add(_radioAmountIsExclVat);
      _panelVat.Controls.Add(_radioAmountIsInclVat);
      _panelVat.Controls.Add(_radioRetainerWithoutVat);

      Controls.Add(_panelVat);
      _enterKeyList.Add(_panelVat);

      y += _panelVat.Height + _y5;

      Label labelInvoice = GuiMethods.CreateLabel("Verrekenen", _leftMargin, y);
      Panel panelInvoice = new Panel();
      panelInvoice.Location = new System.Drawing.Point(_x200, y);
      panelInvoice.Size = new System.Drawing.Size(_x400, (2 * _y25));

      // The 'yes' radio and the invoice search box share the first row. The 'no' radio is below
      // and checked by default, so offsetting stays off until the user picks 'yes' or selects an
      // invoice.
      _radioInvoiceYes = GuiMethods.CreateRadioButton("ja, met", 0, 0, DpiAwareX(60));
      panelInvoice.Controls.Add(_radioInvoiceYes);
      _radioInvoiceNo = GuiMethods.CreateRadioButton("nee, bedrag niet verrekenen", 0, _y25, _x200);
      _radioInvoiceNo.Checked = true;
      panelInvoice.Controls.Add(_radioInvoiceNo);

      _textInvoice = GuiMethods.CreateTextBox(_radioInvoiceYes.Right, 0, DpiAwareX(240));
      panelInvoice.Controls.Add(_textInvoice);
      // This handler is only attached in RefreshInvoiceList, which runs after a client is chosen;
      // until then no invoice search control exists.
      _invoiceLeaveOrSelectionChangedHandler = new EventHandler(OnInvoiceSearchLeaveOrSelectionChanged);

      Controls.Add(labelInvoice);
      Controls.Add(panelInvoice);
      _enterKeyList.Add(_textInvoice);

      y += 2 * _lineHeight;
      y += 2 * _lineHeight;
      Button nextButton = GuiMethods.CreateButton("Volgende", _x200, y, _x200, Resources.arrow_right);
      nextButton.BackColor = NorlaniaColors.OkGreen;
      nextButton.Click += new EventHandler(OnNextClick);

      Controls.Add(nextButton);
    }

    /// <summary>
    /// Gathers every problem in one DataValidation instead of stopping at the first. Errors cover a
    /// missing sender, client or offset invoice and a negative amount. The only side effect is
    /// resetting an empty send date to today.
    /// </summary>
    private DataValidation ValidateUserInput()
    {
      DataValidation dataValidation = new DataValidation();

      if (_structure == CompanyStructure.Company)
      {
        // A Tag that is null or Guid.Empty counts as nothing selected; the same test is used for
        // every lookup box below.
        if (_textCompany.Tag == null || Guid.Empty.Equals(_textCompany.Tag))
        {
          dataValidation.AddMessage(
            "U heeft geen onderneming geselecteerd. Selecteer de onderneming / juridische entiteit die verzender is van de declaratie.",
            DataValidationEnumeration.Error);
        }
      }
      else if (_structure == CompanyStructure.Lawyer)
      {
        if (_textLawyer.Tag == null || Guid.Empty.Equals(_textLawyer.Tag))
        {
          dataValidation.AddMessage(
            "U heeft geen advocaat geselecteerd. Selecteer de advocaat die verzender is van de declaratie.",
            DataValidationEnumeration.Error);
        }
      }

      if (_textClient.Tag == null || Guid.Empty.Equals(_textClient.Tag))
      {
        dataValidation.AddMessage("U heeft geen relatie geselecteerd.", DataValidationEnumeration.Error);
      }

      // A zero amount only raises a warning, so ShowMessages decides whether the user may
      // continue. A negative amount is an error.
      if (_textRetainer.DecimalValue == decimal.Zero)
      {
        dataValidation.AddMessage("U heeft geen bedrag ingevoerd.", DataValidationEnumeration.Warning);
      }
      else if (_textRetainer.DecimalValue < decimal.Zero)
      {
        dataValidation.AddMessage("Het bedrag kan niet negatief zijn.", DataValidationEnumeration.Error);
      }

      // Zero ticks is DateTime's default value, so the box holds no date. Setting it to today here
      // means OnNextClick stores a real date.
      if (_textInvoiceDate.DateValue.Ticks == 0)
      {
        dataValidation.AddMessage(
          "U heeft geen verzenddatum ingevuld. De datum van vandaag zal worden gebruikt.",
          DataValidationEnumeration.Information);
        _textInvoiceDate.DateValue = DateTime.Today;
      }

      if (_radioInvoiceYes.Checked)
      {
        // An invoice is required only when offsetting is chosen; with 'no' checked, whatever is in
        // the invoice box is ignored.
        if (_textInvoice.Tag == null || Guid.Empty.Equals(_textInvoice.Tag))
        {
          dataValidation.AddMessage("U heeft geen declaratie geselecteerd.", DataValidationEnumeration.Error);
        }
      }

      return dataValidation;
    }

    /// <summary>
    /// Stops when ShowMessages returns false. Otherwise every value below is stored under the same
    /// page number before the OK event is raised.
    /// </summary>
    protected override void OnNextClick(object sender, EventArgs e)
    {
      if (!ValidateUserInput().ShowMessages())
      {
        return;
      }

      uint page = 0;

      // The page number and the session key for the amount follow the VAT choice. Example: a NoVat
      // client hides the panel, so an amount of 100 is stored as AmountWithoutVat even if
      // 'exclusive' is still checked.
      if (!_panelVat.Visible || _radioRetainerWithoutVat.Checked)
      {
        page = 10485760;
        _session.AddToRoute(page);
        _session.AddUserInput(
          page,
          InvoiceWizardSession.SessionKeys.AmountWithoutVat,
          _textRetainer.DecimalValue);
      }
      else if (_radioAmountIsInclVat.Checked)
      {
        page = 8388608;
        _session.AddToRoute(page);
        _session.AddUserInput(
          page,
          InvoiceWizardSession.SessionKeys.AmountInclVat,
          _textRetainer.DecimalValue);
      }
      else if (_radioAmountIsExclVat.Checked)
      {
        page = 9437184;
        _session.AddToRoute(page);
        _session.AddUserInput(
          page,
          InvoiceWizardSession.SessionKeys.AmountExclVat,
          _textRetainer.DecimalValue);
      }
      else
      {
        // Reached only if none of the three VAT radio buttons is checked.
        throw new InvalidOperationException();
      }

      Guid companyId = Guid.Empty;
      Guid lawyerId = Guid.Empty;

      // These casts depend on the earlier validation, which adds an error when the sender or
      // client Tag is null.
      if (_structure == CompanyStructure.Company)
      {
        companyId = (Guid)_textCompany.Tag;
        _session.AddUserInput(page, InvoiceWizardSession.SessionKeys.CompanyId, companyId);
      }
      else if (_structure == CompanyStructure.Lawyer)
      {
        lawyerId = (Guid)_textLawyer.Tag;
        _session.AddUserInput(page, InvoiceWizardSession.SessionKeys.LawyerId, lawyerId);
      }

      _session.AddUserInput(page, InvoiceWizardSession.SessionKeys.InvoiceDate, _textInvoiceDate.DateValue);
      // Only the id matching the structure was filled above, so the other one goes in as
      // Guid.Empty.
      _session.AddUserInput(
        page,
        InvoiceWizardSession.SessionKeys.ClientWithCase,
        new ClientBillingInformation(new Client((Guid)_textClient.Tag), null, lawyerId, companyId));

      // The Tag is checked again because validation requires an invoice only when 'yes' is
      // checked. Without a valid choice, no InvoiceId is stored at all.
      if (_radioInvoiceYes.Checked && _textInvoice.Tag != null && Guid.Empty != (Guid)_textInvoice.Tag)
      {
        _session.AddUserInput(page, InvoiceWizardSession.SessionKeys.InvoiceId, (Guid)_textInvoice.Tag);
      }

      // The default VAT rate is looked up for the send date, so changing the date can change the
      // rate.
      _session.AddUserInput(page, InvoiceWizardSession.SessionKeys.VatPercentage, Vat.GetDefaultRate(_textInvoiceDate.DateValue));

      RaiseOkClickedEvent(sender, e);
    }

    /// <summary>
    /// Runs when focus leaves the client box and when its search control reports a selection. An
    /// empty choice leaves the VAT panel and the invoice list unchanged.
    /// </summary>
    private void OnClientSearchLeaveOrSelectionChanged(object sender, EventArgs e)
    {
      if (_textClient.Tag == null)
      {
        return;
      }

      Guid clientId = (Guid)_textClient.Tag;
      if (clientId == Guid.Empty)
      {
        return;
      }

      Client client = new Client(clientId);
      // OnNextClick treats the hidden panel as the without-VAT route.
      if (client.NoVat)
      {
        _panelVat.Visible = false;
      }
      else
      {
        _panelVat.Visible = true;
      }

      // Replaces any invoice list built for a previously chosen client.
      RefreshInvoiceList();
    }

    private void OnInvoiceSearchLeaveOrSelectionChanged(object sender, EventArgs e)
    {
      if (_textInvoice.Tag == null || ((Guid)_textInvoice.Tag).Equals(Guid.Empty))
      {
        return;
      }

      // Picking an invoice switches offsetting on automatically.
      _radioInvoiceYes.Checked = true;
    }

    /// <summary>
    /// Rebuilds the client search control for the current company or lawyer. A rebuild is skipped
    /// when the same non-empty id was used last time. For example, choosing company A rebuilds the
    /// list and stores A; leaving the box again with A returns at once. An empty id never takes
    /// this shortcut.
    /// </summary>
    private void RefreshClientList()
    {
      Guid companyId = Guid.Empty;
      Guid lawyerId = Guid.Empty;

      if (_structure == CompanyStructure.Company)
      {
        companyId = _textCompany.Tag != null ? (Guid)_textCompany.Tag : companyId;
        if (companyId != Guid.Empty && companyId.Equals(_lastSelectedCompanyOrLawyerId))
        {
          return;
        }

        _lastSelectedCompanyOrLawyerId = companyId;
      }
      else if (_structure == CompanyStructure.Lawyer)
      {
        lawyerId = _textLawyer.Tag != null ? (Guid)_textLawyer.Tag : lawyerId;
        if (lawyerId != Guid.Empty && lawyerId.Equals(_lastSelectedCompanyOrLawyerId))
        {
          return;
        }

        _lastSelectedCompanyOrLawyerId = lawyerId;
      }

      var clientList = new ClientList();
      // Only one structure branch ran, so at least one of these ids is Guid.Empty; for any other
      // structure both are.
      var filter = new ClientFilter { EmployeeId = lawyerId, CompanyId = companyId, CaseIsNotArchived = true };
      clientList.ReadList(filter);

      if (_searchClient != null)
      {
        // The old control is detached from the shared handler and disposed before it is replaced.
        // This way one search control at a time serves the client box and raises the handler.
        _searchClient.SelectionChanged -= _clientLeaveOrSelectionChangedHandler;
        _searchClient.Dispose();

        _searchClient = null;
      }

      _searchClient = new CoupleData(clientList);
      _searchClient.InputBox = _textClient;
      _searchClient.InputForm = FindForm();

      _searchClient.SelectionChanged += _clientLeaveOrSelectionChangedHandler;
    }

    /// <summary>
    /// Builds a fresh invoice search control for the invoice box each time it runs, disposing the
    /// previous one.
    /// </summary>
    private void RefreshInvoiceList()
    {
      Form form = FindForm();

      FinalInvoiceList invoiceList = new FinalInvoiceList();
      InvoiceFilter filter = new InvoiceFilter();
      // Paid and unpaid invoices are both offered.
      filter.IsPaid = NoPartialYes.All;
      // Filters to debit final invoices of the selected client, the invoices a credit can be
      // offset against. With no client chosen, the list is not limited by client.
      filter.IsDebet = Trivalent.True; // Only debit invoices
      // Concept invoices are excluded.
      filter.IsConcept = false;
      if (_textClient.Tag != null && Guid.Empty != (Guid)_textClient.Tag)
      {
        filter.ClientId = (Guid)_textClient.Tag;
      }

      invoiceList.ReadList(filter);

      if (_searchInvoice != null)
      {
        _searchInvoice.Dispose();
        _searchInvoice = null;
      }

      _searchInvoice = new CoupleData(invoiceList);
      _searchInvoice.InputBox = _textInvoice;
      _searchInvoice.InputForm = form;

      _searchInvoice.SelectionChanged += _invoiceLeaveOrSelectionChangedHandler;
    }

    /// <summary>
    /// Enter in the company or lawyer box refreshes the client list at once instead of waiting for
    /// the box to lose focus.
    /// </summary>
    private void OnCompanyOrLawyerKeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Return)
      {
        OnCompanyOrLawyerSelectionChanged(sender, e);
      }
    }

    private void OnCompanyOrLawyerSelectionChanged(object sender, EventArgs e)
    {
      RefreshClientList();
    }

    private FlatTextBox _textInvoiceDate;
    private FlatTextBox _textCompany;
    private FlatTextBox _textLawyer;
    private FlatTextBox _textClient;
    private FlatTextBox _textRetainer;
    private FlatTextBox _textInvoice;
    private Panel _panelVat = new Panel();
    private RadioButton _radioInvoiceYes;
    private RadioButton _radioInvoiceNo;
    private RadioButton _radioRetainerWithoutVat;
    private RadioButton _radioAmountIsInclVat;
    private RadioButton _radioAmountIsExclVat;

    private CoupleData _searchCompany;
    private CoupleData _searchLawyer;
    private CoupleData _searchClient;
    private CoupleData _searchInvoice;

    // options
    private Guid _lastSelectedCompanyOrLawyerId = Guid.Empty;
    private CompanyStructure _structure;

    // event handlers (dynamically assigned)
    private EventHandler _clientLeaveOrSelectionChangedHandler;
    private EventHandler _invoiceLeaveOrSelectionChangedHandler;
  }
}
