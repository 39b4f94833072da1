/*
 * Shows a report settings panel with four stacked paragraph style editors: title, heading 1,
 * heading 2 and standard text. The editors are built on the first paint instead of in the
 * constructor and loaded from the report paragraph settings. After that, they are restacked
 * whenever one of them changes size. Save writes each editor's layout to the configuration under
 * its own key and reloads the shared settings. Validate warns about a large standard font size.
 * Both Save and Validate do nothing until the first paint has built the editors.
 */
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using IxdeRel.WpfDocument;

namespace ZenvaVex.Forms.SettingsGui.Reports
{
  class ReportSettings : UriosControl, ISettingPanel
  {
    private int _heightStep;
    private ReportTextSettings _documentTitleSetting;
    private ReportTextSettings _documentH1Setting;
    private ReportTextSettings _documentH2Setting;
    private ReportTextSettings _documentStandardSetting;
    public ReportSettings()
    {
      // A step of zero stacks the editors directly below each other with no gap.
      _heightStep = 0;
    }
    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      // Initialise op eerste paint.
      if (_initialized)
        return;
      int top = _heightStep;
      int left = _x5;
      #region Document titel
      _documentTitleSetting = new ReportTextSettings();
      _documentTitleSetting.Caption = "Titel";
      _documentTitleSetting.Top = top;
      _documentTitleSetting.Left = left;
      _documentTitleSetting.Width = ClientSize.Width;
      // Height comes from the editor's size before its rows exist. The SizeChanged handlers hooked
      // below restack the editors once an editor resizes itself.
      _documentTitleSetting.Height = _documentTitleSetting.ClientSize.Height;
      top = _documentTitleSetting.Bottom + _heightStep;
      Controls.Add(_documentTitleSetting);
      #endregion
      #region Document header h1
      _documentH1Setting = new ReportTextSettings();
      _documentH1Setting.Caption = "Kop 1";
      _documentH1Setting.Top = top;
      _documentH1Setting.Left = left;
      _documentH1Setting.Width = ClientSize.Width;
      _documentH1Setting.Height = _documentH1Setting.ClientSize.Height;
      top = _documentH1Setting.Bottom + _heightStep;
      Controls.Add(_documentH1Setting);
      #endregion
      #region Document header h2
      _documentH2Setting = new ReportTextSettings();
      _documentH2Setting.Caption = "Kop 2";
      _documentH2Setting.Top = top;
      _documentH2Setting.Left = left;
      _documentH2Setting.Width = ClientSize.Width;
      _documentH2Setting.Height = _documentH2Setting.ClientSize.Height;
      top = _documentH2Setting.Bottom + _heightStep;
      Controls.Add(_documentH2Setting);
      #endregion
      #region Document normaal
      _documentStandardSetting = new ReportTextSettings();
      _documentStandardSetting.Caption = "Standaard";
      _documentStandardSetting.Top = top;
      _documentStandardSetting.Left = left;
      _documentStandardSetting.Width = ClientSize.Width;
      _documentStandardSetting.Height = _documentStandardSetting.ClientSize.Height;
      Controls.Add(_documentStandardSetting);
      #endregion
      // This runs within the same paint that added the editors, so their layouts are assigned
      // before they paint. Their own first paint then fills the fields from those layouts.
      ReadSettings();
      // Hooked only after the initial placement, so positioning the editors above fires no
      // restack. Later, when an editor grows, e.g. when its first paint sets its height from its
      // rows, every editor below it moves down.
      _documentTitleSetting.SizeChanged += StackEditors;
      _documentH1Setting.SizeChanged += StackEditors;
      _documentH2Setting.SizeChanged += StackEditors;
      _documentStandardSetting.SizeChanged += StackEditors;
      _initialized = true;
    }

    private void StackEditors(object sender, System.EventArgs e)
    {
      int top = _heightStep;
      // The array order fixes the vertical order: title, H1, H2, standard, each placed at the
      // previous editor's bottom.
      foreach (Control editor in new Control[] { _documentTitleSetting, _documentH1Setting, _documentH2Setting, _documentStandardSetting })
      {
        editor.Top = top;
        top = editor.Bottom + _heightStep;
      }
    }

    private void ReadSettings()
    {
      ReportParagraphs.ReadParagraphsSettings();
      _documentTitleSetting.ParagraphSettings = ReportParagraphs.ParagraphLayoutTitle;
      _documentH1Setting.ParagraphSettings = ReportParagraphs.ParagraphLayoutH1;
      _documentH2Setting.ParagraphSettings = ReportParagraphs.ParagraphLayoutH2;
      _documentStandardSetting.ParagraphSettings = ReportParagraphs.ParagraphLayoutStandard;
    }

    #region Interface ISettingPanel
    /// <summary>
    /// Save settings to configuration file.
    /// </summary>
    public void Save()
    {
      if (!_initialized)
        return;
      // Reading ParagraphSettings pulls the current values out of each editor's controls before
      // they are written.
      ParagraphLayout.WriteToConfiguration("ReportTitle", _documentTitleSetting.ParagraphSettings);
      ParagraphLayout.WriteToConfiguration("ReportH1", _documentH1Setting.ParagraphSettings);
      ParagraphLayout.WriteToConfiguration("ReportH2", _documentH2Setting.ParagraphSettings);
      ParagraphLayout.WriteToConfiguration("ReportStandard", _documentStandardSetting.ParagraphSettings);
      // Lees instellingen in deze nieuwe applicatie context.
      ReportParagraphs.ReadParagraphsSettings();
    }
    public Norlania.GUI.UriosControl Panel
    {
      get
      {
        return this;
      }
    }

    public void Validate(DataValidation validation)
    {
      if (!_initialized)
        return;
      // Reading ParagraphSettings parses the typed size. E.g. 10.5 adds the warning while 10 does
      // not, and the message is added at warning level.
      if (_documentStandardSetting.ParagraphSettings.FontSize > 10)
        validation.AddMessage("De lettergrootte voor Standaard mag maximaal 10pt zijn, anders passen veel teksten niet meer in de tabellen", DataValidationEnumeration.warning);
    }
    #endregion
  }
}
