/*
 * Collects curator fee and disbursement amounts at two VAT rates for billing an insolvency estate.
 * On creation it reads the case from the session's ClientWithCase. It lists that case's Recofa
 * retainer requests in a search box and prefills the 21% fields from the case's last request.
 * Picking a request overwrites those same fields. On Next it requires a non-zero fee at either
 * rate, then stores all amounts, the disbursements flag and the chosen request id under one page
 * number.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using ZenvaVex.Properties;
using Norlania.GUI;

namespace ZenvaVex.Forms.InvoiceGui
{
  /// <summary>
  /// Required data by page class
  /// Method: OnCreateControl()
  /// 
  ///   ClientWithCase
  /// 
  /// Method: NextClick()
  /// 
  ///   FixedPrice
  ///   DisbursementsAmount
  ///   Disbursements
  /// 
  /// </summary>
  internal class InsolvencyAssetsPanel : InvoicePanel
  {
    public override string Caption { get { return "Aan boedel declareren"; } }

    protected override void OnCreateControl()
    {
      base.OnCreateControl();

      // A local column offset of DpiAwareX(220) is used here instead of the shared _x200, so every
      // input on this panel lines up in its own wider column.
      int x200 = DpiAwareX(220);
      _enterKeyList = new EnterControlList();

      int y = _lineHeight;
      // ClientWithCase must already be in the session, because its Case is used for the request
      // list and the prefill below.
      ClientBillingInformation billingInfo = _session.GetTypedValue<ClientBillingInformation>(InvoiceWizardSession.SessionKeys.ClientWithCase);

      Label labelRecofa = GuiMethods.CreateLabel("Salarisverzoek", _leftMargin, y);
      _textRecofaSearch = GuiMethods.CreateTextBox(x200, y, _x300);
      Controls.Add(labelRecofa);
      Controls.Add(_textRecofaSearch);
      _enterKeyList.Add(_textRecofaSearch);

      RecofaRetainerRequestList recofaRetainerRequestList = new RecofaRetainerRequestList();
      recofaRetainerRequestList.ReadByCaseId(billingInfo.Case.Id);
      _searchRecofa = new CoupleData(recofaRetainerRequestList);
      _searchRecofa.InputBox = _textRecofaSearch;
      _searchRecofa.InputForm = FindForm();

      _recofaLeaveOrSelectionChangedHandler = new EventHandler(OnRecofaSearchLeaveOrSelectionChanged);
      _textRecofaSearch.Leave += _recofaLeaveOrSelectionChangedHandler;
      _searchRecofa.SelectionChanged += _recofaLeaveOrSelectionChangedHandler;

      y += 2 * _lineHeight;

      // With 21%
      Label labelBtw21 = GuiMethods.CreateLabel("Belast met 21% (1 okt 2012 t/m heden)", _leftMargin, y);
      labelBtw21.Font = new Font(labelBtw21.Font, FontStyle.Bold);
      Controls.Add(labelBtw21);

      y += _lineHeight;

      Label labelSalary21 = GuiMethods.CreateLabel("Honorarium curator", _leftMargin, y);
      _textSalary21Vat = GuiMethods.CreateTextBox(x200, y, _x100);
      _textSalary21Vat.Type = FlatTextBoxType.Currency;
      Controls.Add(labelSalary21);
      Controls.Add(_textSalary21Vat);
      _enterKeyList.Add(_textSalary21Vat);

      y += _lineHeight;

      Label labelRecofa21 = GuiMethods.CreateLabel("Ongespecificeerde verschotten", 0, y);
      _textDisbursements21Vat = GuiMethods.CreateTextBox(x200, y, _x100);
      _textDisbursements21Vat.Type = FlatTextBoxType.Currency;
      Controls.Add(labelRecofa21);
      Controls.Add(_textDisbursements21Vat);
      _enterKeyList.Add(_textDisbursements21Vat);

      // With 19%
      y += 2 * _lineHeight;
      Label labelBtw19 = GuiMethods.CreateLabel("Belast met 19% (1 jan 2001 t/m 30 sep 2012)", _leftMargin, y);
      // The 19% heading reuses the bold font made for the 21% heading.
      labelBtw19.Font = labelBtw21.Font;
      Controls.Add(labelBtw19);

      y += _lineHeight;

      Label labelSalary19 = GuiMethods.CreateLabel("Honorarium curator", _leftMargin, y);
      _textSalary19Vat = GuiMethods.CreateTextBox(x200, y, _x100);
      _textSalary19Vat.Type = FlatTextBoxType.Currency;
      Controls.Add(labelSalary19);
      Controls.Add(_textSalary19Vat);
      _enterKeyList.Add(_textSalary19Vat);

      y += _lineHeight;

      Label labelRecofa19 = GuiMethods.CreateLabel("Ongespecificeerde verschotten", 0, y);
      _textDisbursements19Vat = GuiMethods.CreateTextBox(x200, y, _x100);
      _textDisbursements19Vat.Type = FlatTextBoxType.Currency;
      Controls.Add(labelRecofa19);
      Controls.Add(_textDisbursements19Vat);
      _enterKeyList.Add(_textDisbursements19Vat);

      y += 2 * _lineHeight;
      Label labelDisbursements = GuiMethods.CreateLabel("Verschotten declareren", 0, y);
      Controls.Add(labelDisbursements);
      _checkDisbursements = GuiMethods.CreateCheckBox("ja", x200, y, _x100, _y20);
      _checkDisbursements.Checked = true;
      Controls.Add(_checkDisbursements);
      y += _lineHeight;

      // Prefills from the case's most recent request; without one, the 21% fields keep their
      // default values.
      RecofaRetainerRequest recofa = billingInfo.Case.GetLastRecofaRetainerRequest();
      if (null != recofa)
      {
        _textSalary21Vat.DecimalValue = recofa.TotalSalary;
        _textDisbursements21Vat.DecimalValue = recofa.TotalDisbursements;
      }

      Button nextButton = GuiMethods.CreateButton("Volgende", x200, y, _x200, Resources.arrow_right);
      nextButton.BackColor = NorlaniaColors.OkGreen;
      nextButton.Click += new EventHandler(this.OnNextClick);

      Controls.Add(nextButton);
    }

    private void OnRecofaSearchLeaveOrSelectionChanged(object sender, EventArgs e)
    {
      if (_textRecofaSearch.Tag == null || Guid.Empty.Equals(_textRecofaSearch.Tag))
      {
        return;
      }

      // Remembered for OnNextClick; it stays Guid.Empty if no request is ever picked.
      _recofaId = (Guid)_textRecofaSearch.Tag;
      RecofaRetainerRequest recofa = new RecofaRetainerRequest(_recofaId);

      // Only the 21% fields are overwritten, so amounts typed there by hand are lost when a
      // request is picked.
      _textSalary21Vat.DecimalValue = recofa.TotalSalary;
      _textDisbursements21Vat.DecimalValue = recofa.TotalDisbursements;
    }

    protected override void OnNextClick(object sender, EventArgs e)
    {
      // A fee is required at either rate, while zero disbursements are accepted.
      if (_textSalary21Vat.DecimalValue == decimal.Zero && _textSalary19Vat.DecimalValue == decimal.Zero)
      {
        MessageBox.Show("U heeft geen salaris ingevoerd.");
        return;
      }

      uint page = 0;
      // Every value below is stored under this page number.
      page = 49152;
      _session.AddToRoute(page);

      _session.AddUserInput(page, InvoiceWizardSession.SessionKeys.FixedPrice, _textSalary21Vat.DecimalValue);
      _session.AddUserInput(page, InvoiceWizardSession.SessionKeys.DisbursementsAmount, _textDisbursements21Vat.DecimalValue);
      _session.AddUserInput(page, InvoiceWizardSession.SessionKeys.FixedPriceOldVat, _textSalary19Vat.DecimalValue);
      _session.AddUserInput(page, InvoiceWizardSession.SessionKeys.DisbursementsAmountOldVat, _textDisbursements19Vat.DecimalValue);
      _session.AddUserInput(page, InvoiceWizardSession.SessionKeys.Disbursements, _checkDisbursements.Checked);
      _session.AddUserInput(page, InvoiceWizardSession.SessionKeys.RecofaRetainerRequestId, _recofaId);

      RaiseOkClickedEvent(sender, e);
    }

    private FlatTextBox _textSalary21Vat;
    private FlatTextBox _textDisbursements21Vat;
    private FlatTextBox _textSalary19Vat;
    private FlatTextBox _textDisbursements19Vat;
    private FlatTextBox _textRecofaSearch;
    private CheckBox _checkDisbursements;
    private CoupleData _searchRecofa;
    private EventHandler _recofaLeaveOrSelectionChangedHandler;

    /// <summary>
    /// Holds the last request chosen in the search box; Guid.Empty means none.
    /// </summary>
    private Guid _recofaId = Guid.Empty;
  }
}
