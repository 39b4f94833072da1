/*
 * Builds a fixed-size settings panel for payment reminder costs, laid out in three sections:
 * first, second and last reminder. Each section stacks labels, number boxes and check boxes.
 * InitializeComponent places every row by advancing one running top offset. The constructor then
 * sizes the control to the bottom of the last row, so the sizing must come after the layout.
 * Callers reach the values through properties that hand out the controls themselves, except the
 * two statutory collection cost boxes, which are exposed as plain booleans.
 */
using Norlania.GUI;
using System.Drawing;
using System.Windows.Forms;

namespace ZenvaVex.Forms.SettingsGui.LayoutSettings
{
  /// <summary>
  /// Instelling van kosten op herinneringen.
  /// </summary>
  class CostSettingsControl : UserControl
  {
    #region Private constants
    /// <summary>
    /// These offsets are instance fields scaled by DPI. Their initializers run before the
    /// constructor body, so they are ready when InitializeComponent uses them.
    /// </summary>
    private int _heightLine = GuiMethods.DpiAwareY(25);
    private int _x5 = GuiMethods.DpiAwareX(5);
    private int _y5 = GuiMethods.DpiAwareY(5);
    /// <summary>
    /// Subtracted from the text box left to place a label just before its box, e.g. 350 - 120 = 230
    /// before scaling for the admin cost label. The two day labels use their own offsets because
    /// their texts differ in length.
    /// </summary>
    private int _xAdminCost = GuiMethods.DpiAwareX(120);
    private int _xFirstReminderDays = GuiMethods.DpiAwareX(162);
    private int _xSecondReminderDays = GuiMethods.DpiAwareX(170);
    private int _x300 = GuiMethods.DpiAwareX(300);
    private int _leftTextBox= GuiMethods.DpiAwareX(350);
    private int _widthTextBox = GuiMethods.DpiAwareX(100);
    #endregion
    #region Private controls
    /// <summary>
    /// Both radio buttons are added to this same control, so WinForms treats them as one group when
    /// auto-check is on. Checking one then clears the other.
    /// </summary>
    private RadioButton _radioDaysFirstReminderAfterInvoiceDate;
    private RadioButton _radioDaysFirstReminderAfterInvoiceDue;
    private FlatTextBox _textInvoiceDays;
    private FlatTextBox _textDaysAfterInvoiceDue;
    private FlatTextBox _textFirstReminderAdminCost;
    private FlatTextBox _textFirstReminderDays;
    private FlatTextBox _textSecondReminderAdminCost;
    private FlatTextBox _textSecondReminderDays;
    private FlatTextBox _textLastReminderAdminCost;
    private CheckBox _checkFirstReminderRent;
    private CheckBox _checkSecondReminderRent;
    private CheckBox _checkIncreaseSecondReminderWithStatuaryCollectionCosts;
    private CheckBox _checkLastReminderRent;
    private CheckBox _checkIncreaseLastReminderWithStatuaryCollectionCosts;
    #endregion

    public CostSettingsControl()
    {
      InitializeComponent();
      // Fixed size, large enough for every stacked row (at 96 DPI the last checkbox ends near
      // y=405).
      this.Size = new Size(GuiMethods.DpiAwareX(584), _checkIncreaseLastReminderWithStatuaryCollectionCosts.Bottom);
    }
 
    private void InitializeComponent()
    {
      int top = 0;

      #region Eerste herinnering
      Label labelHeading;
      labelHeading = GuiMethods.CreateLabel("Eerste herinnering", 0, top);
      Controls.Add(labelHeading);
      top += _heightLine;

      _radioDaysFirstReminderAfterInvoiceDate = GuiMethods.CreateRadioButton("dagen na declaratie");
      _radioDaysFirstReminderAfterInvoiceDate.Left = GuiMethods.DpiAwareX(35);
      _radioDaysFirstReminderAfterInvoiceDate.Top = top;
      Controls.Add(_radioDaysFirstReminderAfterInvoiceDate);
      _textInvoiceDays = GuiMethods.CreateTextBox(_leftTextBox, top);
      _textInvoiceDays.Type = FlatTextBoxType.Integer;
      _textInvoiceDays.Value = 0;
      _textInvoiceDays.Width = _widthTextBox;
      Controls.Add(_textInvoiceDays);
      top += _heightLine;

      _radioDaysFirstReminderAfterInvoiceDue = GuiMethods.CreateRadioButton("dagen na verlopen betalingstermijn");
      _radioDaysFirstReminderAfterInvoiceDue.Left = GuiMethods.DpiAwareX(35);
      _radioDaysFirstReminderAfterInvoiceDue.Top = top;
      Controls.Add(_radioDaysFirstReminderAfterInvoiceDue);
      _textDaysAfterInvoiceDue = GuiMethods.CreateTextBox(_leftTextBox, top);
      _textDaysAfterInvoiceDue.Type = FlatTextBoxType.Integer;
      _textDaysAfterInvoiceDue.Value = 0;
      _textDaysAfterInvoiceDue.Width = _widthTextBox;
      Controls.Add(_textDaysAfterInvoiceDue);
      top += _heightLine;

      Label labelTemp;
      labelTemp = GuiMethods.CreateLabel("administratiekosten", 0, 0);
      labelTemp.Left = _leftTextBox - _xAdminCost;
      labelTemp.Top = top;
      Controls.Add(labelTemp);
      _textFirstReminderAdminCost = GuiMethods.CreateTextBox(_leftTextBox, top);
      _textFirstReminderAdminCost.Width = _widthTextBox;
      _textFirstReminderAdminCost.Type = FlatTextBoxType.Decimal;
      Controls.Add(_textFirstReminderAdminCost);
      top += _heightLine;

      _checkFirstReminderRent = GuiMethods.CreateCheckBox("rente in rekening brengen", _leftTextBox, top, -1, -1);
      Controls.Add(_checkFirstReminderRent);
      top += _heightLine;
      #endregion
      
      #region Tweede herinnering
      labelHeading = GuiMethods.CreateLabel("Tweede herinnering", 0, top);
      Controls.Add(labelHeading);
      top += _heightLine;

      labelTemp = GuiMethods.CreateLabel("dagen na eerste herinnering", 0, 0);
      labelTemp.Left = _leftTextBox - _xFirstReminderDays;
      labelTemp.Top = top;
      Controls.Add(labelTemp);
      _textFirstReminderDays = GuiMethods.CreateTextBox(_leftTextBox, top);
      _textFirstReminderDays.Width = _widthTextBox;
      _textFirstReminderDays.Type = FlatTextBoxType.Integer;
      Controls.Add(_textFirstReminderDays);
      top += _heightLine;

      labelTemp = GuiMethods.CreateLabel("administratiekosten", 0, 0);
      labelTemp.Left = _leftTextBox - _xAdminCost;
      labelTemp.Top = top;
      Controls.Add(labelTemp);
      _textSecondReminderAdminCost = GuiMethods.CreateTextBox(_leftTextBox, top);
      _textSecondReminderAdminCost.Width = _widthTextBox;
      _textSecondReminderAdminCost.Type = FlatTextBoxType.Decimal;
      Controls.Add(_textSecondReminderAdminCost);
      top += _heightLine;

      _checkSecondReminderRent = GuiMethods.CreateCheckBox("rente in rekening brengen", _leftTextBox, top, -1, -1);
      Controls.Add(_checkSecondReminderRent);
      top += _heightLine;

      _checkIncreaseSecondReminderWithStatuaryCollectionCosts = GuiMethods.CreateCheckBox("verhoog met incassokosten volgens Besluit vergoeding voor buitengerechtelijke incassokosten", _leftTextBox, top, -1, -1);
      _checkIncreaseSecondReminderWithStatuaryCollectionCosts.Width = _x300;
      _checkIncreaseSecondReminderWithStatuaryCollectionCosts.CheckAlign = ContentAlignment.TopLeft;
      _checkIncreaseSecondReminderWithStatuaryCollectionCosts.Height = (_heightLine - _y5)* 2;
      Controls.Add(_checkIncreaseSecondReminderWithStatuaryCollectionCosts);
      top += (_heightLine - _y5) * 2;
      #endregion

      #region Laatste herinnering
      labelHeading = GuiMethods.CreateLabel("Laatste herinnering", 0, top);
      Controls.Add(labelHeading);
      top += _heightLine;

      labelTemp = GuiMethods.CreateLabel("dagen na tweede herinnering", 0, 0);
      labelTemp.Left = _leftTextBox - _xSecondReminderDays;
      labelTemp.Top = top;
      Controls.Add(labelTemp);
      _textSecondReminderDays = GuiMethods.CreateTextBox(_leftTextBox, top);
      _textSecondReminderDays.Width = _widthTextBox;
      _textSecondReminderDays.Type = FlatTextBoxType.Integer;
      Controls.Add(_textSecondReminderDays);
      top += _heightLine;

      labelTemp = GuiMethods.CreateLabel("administratiekosten", 0, 0);
      labelTemp.Left = _leftTextBox - _xAdminCost;
      labelTemp.Top = top;
      Controls.Add(labelTemp);
      _textLastReminderAdminCost = GuiMethods.CreateTextBox(_leftTextBox, top);
      _textLastReminderAdminCost.Width = _widthTextBox;
      _textLastReminderAdminCost.Type = FlatTextBoxType.Decimal;
      Controls.Add(_textLastReminderAdminCost);
      top += _heightLine;

      _checkLastReminderRent = GuiMethods.CreateCheckBox("rente in rekening brengen", _leftTextBox, top, -1, -1);
      Controls.Add(_checkLastReminderRent);
      top += _heightLine;

      _checkIncreaseLastReminderWithStatuaryCollectionCosts = GuiMethods.CreateCheckBox("verhoog met incassokosten volgens Besluit vergoeding voor buitengerechtelijke incassokosten", _leftTextBox, top, -1, -1);
      _checkIncreaseLastReminderWithStatuaryCollectionCosts.Width = _x300;
      _checkIncreaseLastReminderWithStatuaryCollectionCosts.CheckAlign = ContentAlignment.TopLeft;
      _checkIncreaseLastReminderWithStatuaryCollectionCosts.Height = (_heightLine - _y5) * 2;
      Controls.Add(_checkIncreaseLastReminderWithStatuaryCollectionCosts);
      #endregion

    }
    #region Public interface
    #region Properties
    // Kosten herinneringen
    public FlatTextBox TextFirstReminderAdminCost
    {
      // These properties return the live controls, so callers read and write their values and
      // checked state directly on the panel.
      get
      {
        return _textFirstReminderAdminCost;
      }
    }
    public FlatTextBox TextSecondReminderAdminCost
    {
      get
      {
        return _textSecondReminderAdminCost;
      }
    }
    public FlatTextBox TextLastReminderAdminCost
    {
      get
      {
        return _textLastReminderAdminCost;
      }
    }
    // Herinnering dagen factuur/vervaldatum
    public FlatTextBox TextInvoiceDays
    {
      get
      {
        return _textInvoiceDays;
      }
    }
    public FlatTextBox TextFirstReminderDays
    {
      get
      {
        return _textFirstReminderDays;
      }
    }
    public FlatTextBox TextSecondReminderDays
    {
      get
      {
        return _textSecondReminderDays;
      }
    }
    public FlatTextBox TextDaysAfterInvoiceDue
    {
      get
      {
        return _textDaysAfterInvoiceDue;
      }
    }
    // Rente in rekening brengen.
    public CheckBox CheckFirstReminderRent
    {
      get
      {
        return _checkFirstReminderRent;
      }
    }
    public CheckBox CheckSecondReminderRent
    {
      get
      {
        return _checkSecondReminderRent;
      }
    }
    public CheckBox CheckLastReminderRent
    {
      get
      {
        return _checkLastReminderRent;
      }
    }
    // Herinneringsperiodes
    public RadioButton RadioDaysFirstReminderAfterInvoiceDate
    {
      get
      {
        return _radioDaysFirstReminderAfterInvoiceDate;
      }
    }
    public RadioButton RadioDaysFirstReminderAfterInvoiceDue
    {
      get
      {
        return _radioDaysFirstReminderAfterInvoiceDue;
      }
    }
    // Verhoging met wettelijke incassokosten
    public bool IncreaseSecondReminderWithStatuaryCollectionCosts
    {
      // Unlike the other settings, the statutory cost choice is passed as a bool that reads and
      // writes the check box state.
      get
      {
        return _checkIncreaseSecondReminderWithStatuaryCollectionCosts.Checked;
      }
      set
      {
        _checkIncreaseSecondReminderWithStatuaryCollectionCosts.Checked = value;
      }
    }
    public bool IncreaseLastReminderWithStatuaryCollectionCosts
    {
      get
      {
        return _checkIncreaseLastReminderWithStatuaryCollectionCosts.Checked;
      }
      set
      {
        _checkIncreaseLastReminderWithStatuaryCollectionCosts.Checked = value;
      }
    }
    #endregion
    #endregion
  }
}
