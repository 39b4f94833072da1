/*
 * Edits one report paragraph style: font name, size, line height and colour, each on its own row.
 * The rows are created on the first paint and filled once from the ParagraphLayout the control
 * holds. The ParagraphSettings getter copies the control values back into that layout before
 * returning it, so it depends on the controls already existing. Sizes are shown and parsed with
 * the invariant culture, which matches a key filter that admits only digits and a dot.
 */
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using IxdeRel.WpfDocument;

namespace ZenvaVex.Forms.SettingsGui.Reports
{
  /// <summary>
  /// Instellingen tekst paragraaf in document.
  /// </summary>
  class ReportTextSettings : NorlaniaControlBox
  {
    #region Constants
    private int _heightStep = GuiMethods.DpiAwareY(5);
    private int _left = GuiMethods.DpiAwareX(5);
    private int _leftControl = GuiMethods.DpiAwareX(150);
    private int _textWidth = GuiMethods.DpiAwareX(200);
    #endregion
    #region Private fields
    /// <summary>
    /// Used as the layout when nothing is assigned to ParagraphSettings before the first paint.
    /// </summary>
    private IxdeRel.WpfDocument.ParagraphLayout _paragraphLayout = new ParagraphLayout();
    private string _caption = string.Empty;
    #endregion
    #region Private controls
    private ComboBox _comboBoxFontName;
    private FlatTextBox _textFontSize;
    private FlatTextBox _textFontLineHeight;
    private ZenvaVex.Controls.SelectedColorControl _colorControl;
    #endregion
    #region Properties
    public ParagraphLayout ParagraphSettings
    {
      get
      {
        // SelectedItem is null when the stored font is not installed; the stored name is kept then.
        if (_comboBoxFontName.SelectedItem != null)
          _paragraphLayout.FontName = _comboBoxFontName.SelectedItem.ToString();
        // The key filter lets digits and '.' through, so typed text like "10.5" parses as a decimal.
        _paragraphLayout.FontSize = decimal.Parse(_textFontSize.Text, System.Globalization.CultureInfo.InvariantCulture);
        _paragraphLayout.LineHeight = decimal.Parse(_textFontLineHeight.Text, System.Globalization.CultureInfo.InvariantCulture);
        _paragraphLayout.BrushColor = _colorControl.SelectedColorString;
        return _paragraphLayout;
      }
      set
      {
        // The setter only stores the layout. The controls reflect it only if it is set before the
        // first paint, because OnFirstPaint reads it once.
        _paragraphLayout = value;
      }
    }
    #endregion
    #region Public routines
    public override void OnFirstPaint(PaintEventArgs e)
    {
      // Each row starts at the previous control's bottom plus a small step, beginning at InnerTop.
      int top = InnerTop;
      // Label en controllen lettertype.
      Controls.Add(GuiMethods.CreateLabel("Lettertype", _left, top));
      _comboBoxFontName = new ComboBox();
      _comboBoxFontName.Left = _leftControl;
      _comboBoxFontName.Top = top;
      _comboBoxFontName.Width = DpiAwareX(270);
      _comboBoxFontName.Sorted = true;
      // DropDownList stops free typing, so a font name can only come from the installed list;
      // Sorted keeps that list alphabetical.
      _comboBoxFontName.DropDownStyle = ComboBoxStyle.DropDownList;
      FillComboBoxFontName();
      Controls.Add(_comboBoxFontName);
      top = _comboBoxFontName.Bottom + _heightStep;
      Controls.Add(GuiMethods.CreateLabel("Lettergrootte", _left, top));
      _textFontSize = GuiMethods.CreateTextBox(_leftControl, top);
      _textFontSize.Width = _textWidth;
      // Invariant formatting uses a dot as the decimal separator, e.g. 10.5, which both the key
      // filter and the invariant parse in the getter accept.
      _textFontSize.Text = _paragraphLayout.FontSize.ToString(System.Globalization.CultureInfo.InvariantCulture);
      _textFontSize.KeyPress += new KeyPressEventHandler(OnTextBoxKeyPress);
      Controls.Add(_textFontSize);
      Controls.Add(GuiMethods.CreateLabel("pt", _textFontSize.Right + _left, top));
      top = _textFontSize.Bottom + _heightStep;

      Controls.Add(GuiMethods.CreateLabel("Regelhoogte", _left, top));
      _textFontLineHeight = GuiMethods.CreateTextBox(_leftControl, top);
      _textFontLineHeight.Width = _textWidth;
      _textFontLineHeight.Text = _paragraphLayout.LineHeight.ToString(System.Globalization.CultureInfo.InvariantCulture);
      _textFontLineHeight.KeyPress += new KeyPressEventHandler(OnTextBoxKeyPress);
      Controls.Add(_textFontLineHeight);
      Controls.Add(GuiMethods.CreateLabel("pt", _textFontLineHeight.Right + _left, top));
      top = _textFontLineHeight.Bottom + _heightStep;
      _colorControl = new ZenvaVex.Controls.SelectedColorControl("Kleur");
      _colorControl.SelectedColorString = _paragraphLayout.BrushColor;
      // The colour control starts at the left margin, so its inner field is offset by 150 - 5 =
      // 145 before scaling. This lines it up with the text boxes at 150.
      _colorControl.LeftTextControl = _leftControl - _left;
      _colorControl.Top = top;
      _colorControl.Left = _left;
      _colorControl.Height = _textFontLineHeight.Height;
      Controls.Add(_colorControl);
      // The box sizes itself to its rows: height to below the colour row, width to the font list's
      // right edge plus the margin, 150 + 270 + 5 = 425 before scaling. The anchor then lets it
      // stretch with its parent's width.
      Height = _colorControl.Bottom + _heightStep;
      Width = _comboBoxFontName.Right + _left;
      Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
      _initialized = true;
    }
    #endregion
    #region Event handlers
    private void OnTextBoxKeyPress(object sender, KeyPressEventArgs e)
    {
      // Control characters such as backspace pass so editing still works. Any other key that is
      // not a digit or a dot is swallowed by marking it handled.
      if (char.IsControl(e.KeyChar) || char.IsDigit(e.KeyChar) || e.KeyChar == '.')
        return;
      e.Handled = true;
    }
    #endregion
    #region Private routines
    private void FillComboBoxFontName()
    {
      // Lists the font families installed on the machine where this runs. The same stored name can
      // therefore be selected on one machine and unselected on another.
      System.Drawing.Text.InstalledFontCollection fonts = new System.Drawing.Text.InstalledFontCollection();
      foreach (System.Drawing.FontFamily font in fonts.Families)
      {
        _comboBoxFontName.Items.Add(font.Name);

      }
      _comboBoxFontName.SelectedItem = _paragraphLayout.FontName;
    }
    #endregion


  }
}
