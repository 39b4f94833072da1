using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Norlania.Library.Converters;

namespace Norlania.GUI
{
  /// <summary>
  /// Flat text box that reads and writes typed values in Dutch notation. Type decides what may be
  /// typed, how the text is parsed into IntegerValue, DecimalValue or DateValue, and how it is
  /// rewritten when the box is left. Text that does not parse gives 0 or DateUnknown, and leaving
  /// the box then marks it light red.
  /// </summary>
  public class FlatTextBox : TextBox, IFlatTextBox
  {
    private static readonly CultureInfo Dutch = CultureInfo.GetCultureInfo("nl-NL");
    private static readonly Color InvalidColor = Color.FromArgb(255, 210, 210);

    private static readonly string[] DateFormats =
    {
      "d-M-yyyy", "d-M-yy", "d/M/yyyy", "d/M/yy", "d.M.yyyy", "d.M.yy", "d M yyyy", "ddMMyyyy", "ddMMyy", "yyyy-M-d"
    };
    private static readonly string[] ShortDateFormats = { "d-M", "d/M", "d.M", "d M" };
    private static readonly string[] TimeFormats = { "H:mm", "H.mm", "HHmm", "%H" };

    private FlatTextBoxType _type = FlatTextBoxType.String;
    private decimal _defaultValue;
    private bool _autoComplete;
    private AutoCompleteStringCollection _autoCompleteList;
    private object _lastValue;
    private Color _validBackColor = Color.White;

    public event ValueChangedEventHandler ValueChanged;

    public FlatTextBox()
    {
      BorderStyle = BorderStyle.FixedSingle;
      BackColor = Color.White;
    }

    /// <summary>The box itself; kept for callers that reach the inner text box.</summary>
    public TextBox TextBox => this;

    /// <summary>
    /// The box's own Leave, raised after TextBox.Leave as an outer box's Leave follows its inner text box's,
    /// so a pick list on TextBox.Leave has set Tag before a screen's handler on Leave reads it.
    /// </summary>
    public new event EventHandler Leave;

    public FlatTextBoxType Type
    {
      get => _type;
      set
      {
        _type = value;
        TextAlign = value.IsNumeric() ? HorizontalAlignment.Right : HorizontalAlignment.Left;
        if (value == FlatTextBoxType.Memo)
        {
          Multiline = true;
          ScrollBars = ScrollBars.Vertical;
        }
        Normalize();
      }
    }

    public bool MultiLine
    {
      get => Multiline;
      set => Multiline = value;
    }

    private bool _autoGrow;
    private int _minHeight;

    /// <summary>Lets the box grow with its (wrapped) text from its own height up to MaxHeight.</summary>
    public bool AutoGrow
    {
      get => _autoGrow;
      set
      {
        _autoGrow = value;
        if (!value) return;
        _minHeight = Height;
        Multiline = true;
        WordWrap = true;
        Grow();
      }
    }

    /// <summary>Largest height AutoGrow gives the box; 0 is no limit.</summary>
    public int MaxHeight { get; set; }

    protected override void OnTextChanged(EventArgs e)
    {
      base.OnTextChanged(e);
      Grow();
    }

    private void Grow()
    {
      if (!_autoGrow) return;
      int textHeight = TextRenderer.MeasureText(Text.Length == 0 ? " " : Text, Font, new Size(Math.Max(1, ClientSize.Width), int.MaxValue),
                                                TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl).Height + Height - ClientSize.Height + 2;
      int height = Math.Max(_minHeight, textHeight);
      Height = MaxHeight > 0 ? Math.Min(height, MaxHeight) : height;
      ScrollBars = MaxHeight > 0 && textHeight > MaxHeight ? ScrollBars.Vertical : ScrollBars.None;
    }

    public bool UpperCaseOnly
    {
      get => CharacterCasing == CharacterCasing.Upper;
      set => CharacterCasing = value ? CharacterCasing.Upper : CharacterCasing.Normal;
    }

    public bool NotEmpty => !string.IsNullOrWhiteSpace(Text);

    /// <summary>When true, typing suggests entries of AutoCompleteList.</summary>
    public bool AutoComplete
    {
      get => _autoComplete;
      set
      {
        _autoComplete = value;
        ApplyAutoComplete();
      }
    }

    public AutoCompleteStringCollection AutoCompleteList
    {
      get => _autoCompleteList;
      set
      {
        _autoCompleteList = value;
        ApplyAutoComplete();
      }
    }

    /// <summary>
    /// Numbers are only written into numeric boxes and dates only into date and time boxes; other
    /// boxes keep their text, so designer defaults do not fill a text box with "0".
    /// </summary>
    public int IntegerValue
    {
      get => TryParseInteger(Text, out int value) ? value : 0;
      set
      {
        if (_type == FlatTextBoxType.Integer) SetText(value.ToString(Dutch));
        else if (_type.IsDecimal()) DecimalValue = value;
      }
    }

    /// <summary>The number in the text; a percentage box shows percents and holds fractions ("100" is 1).</summary>
    public decimal DecimalValue
    {
      get => TryParseDecimal(Text, out decimal value) ? value / PercentScale : 0m;
      set
      {
        if (_type.IsDecimal()) SetText(FormatDecimal(value * PercentScale, _type));
        else if (_type == FlatTextBoxType.Integer) SetText(decimal.Round(value).ToString(Dutch));
      }
    }

    private decimal PercentScale => _type == FlatTextBoxType.Percentage ? 100m : 1m;

    /// <summary>
    /// The date, date and time, or time (on today's date) in the text; DateUnknown when the text is
    /// empty or no date. Setting DateUnknown empties a date box.
    /// </summary>
    public DateTime DateValue
    {
      get => TryParseDate(Text, _type, out DateTime value) ? value : NorlaniaTypeConverter.DateUnknown;
      set
      {
        if (_type.IsDateOrTime()) SetText(FormatDate(value, _type));
      }
    }

    /// <summary>
    /// The value as its type's .NET type: int, decimal, DateTime or, for text types, the text.
    /// Setting it writes an int, decimal, DateTime or other object (as text) into the box; null
    /// empties it.
    /// </summary>
    public object Value
    {
      get => CurrentValue();
      set
      {
        switch (value)
        {
          case null: Text = string.Empty; RaiseValueChanged(); break;
          case int number when _type == FlatTextBoxType.Integer || _type.IsDecimal(): IntegerValue = number; break;
          case decimal number when _type.IsNumeric(): DecimalValue = number; break;
          case double number when _type.IsNumeric(): DecimalValue = (decimal)number; break;
          case DateTime date when _type.IsDateOrTime(): DateValue = date; break;
          case DateTime date: SetText(FormatDate(date, FlatTextBoxType.Date)); break;
          default: SetText(Convert.ToString(value, Dutch)); break;
        }
      }
    }

    /// <summary>
    /// Suggested value, shown while the box is empty or still shows the previous suggestion.
    /// </summary>
    public decimal DefaultValue
    {
      get => _defaultValue;
      set
      {
        bool showsDefault = Text.Trim().Length == 0 || IsDefaultValue;
        _defaultValue = value;
        if (showsDefault)
        {
          DecimalValue = value;
        }
      }
    }

    public bool IsDefaultValue => DecimalValue == _defaultValue;

    /// <summary>True when the text is empty or holds a value of the box's Type.</summary>
    public bool IsValid => IsValidText(Text, _type);

    public static bool IsValidText(string text, FlatTextBoxType type)
    {
      if (string.IsNullOrWhiteSpace(text))
      {
        return type != FlatTextBoxType.NonZeroDecimal;
      }
      switch (type)
      {
        case FlatTextBoxType.Integer:
          return TryParseInteger(text, out _);
        case FlatTextBoxType.NonZeroDecimal:
          return TryParseDecimal(text, out decimal value) && value != 0m;
        case FlatTextBoxType.CheckBox:
          return TryParseYesNo(text, out _);
        default:
          if (type.IsDecimal()) return TryParseDecimal(text, out _);
          if (type.IsDateOrTime()) return TryParseDate(text, type, out _);
          return true;
      }
    }

    /// <summary>Dutch name of a type, used in messages such as "Waarde x is geen bedrag".</summary>
    public static string TypeToString(FlatTextBoxType type)
    {
      switch (type)
      {
        case FlatTextBoxType.CheckBox: return "ja/nee";
        case FlatTextBoxType.Integer: return "geheel getal";
        case FlatTextBoxType.OneDecimal: return "getal met één decimaal";
        case FlatTextBoxType.TwoDecimals:
        case FlatTextBoxType.DecimalText:
        case FlatTextBoxType.Decimal2: return "getal met twee decimalen";
        case FlatTextBoxType.HourDecimals: return "aantal uren";
        case FlatTextBoxType.Percentage: return "percentage";
        case FlatTextBoxType.Money: return "bedrag";
        case FlatTextBoxType.NonZeroDecimal: return "getal ongelijk aan nul";
        case FlatTextBoxType.OptionalDecimalNull: return "getal (optioneel)";
        case FlatTextBoxType.SelectionList: return "keuzelijst";
        case FlatTextBoxType.Memo: return "memo";
        case FlatTextBoxType.Date: return "datum";
        case FlatTextBoxType.DateTime: return "datum en tijd";
        case FlatTextBoxType.Time: return "tijd";
        default: return "tekst";
      }
    }

    /// <summary>Whole number; Dutch thousands dots are allowed ("1.250" is 1250).</summary>
    public static bool TryParseInteger(string text, out int value)
    {
      return int.TryParse(Clean(text), NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands, Dutch, out value);
    }

    /// <summary>
    /// Decimal in Dutch notation ("1.234,56"). Without a comma, one dot that is not followed by
    /// exactly three digits is read as the decimal point, so "12.5" is 12,5 but "1.250" is 1250.
    /// </summary>
    public static bool TryParseDecimal(string text, out decimal value)
    {
      string clean = Clean(text);
      int dot = clean.IndexOf('.');
      if (clean.IndexOf(',') < 0 && dot >= 0 && dot == clean.LastIndexOf('.') && clean.Length - dot - 1 != 3)
      {
        return decimal.TryParse(clean, NumberStyles.Number, CultureInfo.InvariantCulture, out value);
      }
      return decimal.TryParse(clean, NumberStyles.Number, Dutch, out value);
    }

    /// <summary>
    /// Date as typed in Dutch order (day, month, year), with '-', '/', '.' or no separator; day and
    /// month alone mean this year. Time and DateTime also take hours and minutes ("9:30", "0930").
    /// </summary>
    public static bool TryParseDate(string text, FlatTextBoxType type, out DateTime value)
    {
      string clean = (text ?? string.Empty).Trim();
      value = NorlaniaTypeConverter.DateUnknown;
      if (clean.Length == 0)
      {
        return false;
      }
      if (type == FlatTextBoxType.Time)
      {
        if (clean.Length == 3 && clean.All(char.IsDigit))
        {
          clean = "0" + clean;
        }
        if (!DateTime.TryParseExact(clean, TimeFormats, Dutch, DateTimeStyles.None, out DateTime time))
        {
          return false;
        }
        value = DateTime.Today.Add(time.TimeOfDay);
        return true;
      }
      if (type == FlatTextBoxType.DateTime)
      {
        int space = clean.LastIndexOf(' ');
        if (space > 0 && TryParseDate(clean.Substring(0, space), FlatTextBoxType.Date, out DateTime date)
            && TryParseDate(clean.Substring(space + 1), FlatTextBoxType.Time, out DateTime moment))
        {
          value = date.Add(moment.TimeOfDay);
          return true;
        }
      }
      if (DateTime.TryParseExact(clean, DateFormats, Dutch, DateTimeStyles.None, out value)
          || DateTime.TryParseExact(clean, ShortDateFormats, Dutch, DateTimeStyles.NoCurrentDateDefault, out value))
      {
        if (value.Year == 1)
        {
          value = new DateTime(DateTime.Today.Year, value.Month, value.Day);
        }
        return true;
      }
      value = NorlaniaTypeConverter.DateUnknown;
      return false;
    }

    public static string FormatDecimal(decimal value, FlatTextBoxType type)
    {
      if (type == FlatTextBoxType.OptionalDecimalNull && value == 0m)
      {
        return string.Empty;
      }
      int places = type.DecimalPlaces();
      if (places == 0)
      {
        return value.ToString(Dutch);
      }
      return value.ToString("N" + places, Dutch);
    }

    public static string FormatDate(DateTime value, FlatTextBoxType type)
    {
      if (type == FlatTextBoxType.Time)
      {
        return value.ToString("HH:mm", Dutch);
      }
      if (NorlaniaTypeConverter.IsDateUnknown(value))
      {
        return string.Empty;
      }
      return value.ToString(type == FlatTextBoxType.DateTime ? "dd-MM-yyyy HH:mm" : "dd-MM-yyyy", Dutch);
    }

    protected override void OnKeyPress(KeyPressEventArgs e)
    {
      base.OnKeyPress(e);
      if (e.Handled || char.IsControl(e.KeyChar))
      {
        return;
      }
      if (_type.IsNumeric())
      {
        e.Handled = !(char.IsDigit(e.KeyChar) || e.KeyChar == '-' || (_type.IsDecimal() && (e.KeyChar == ',' || e.KeyChar == '.')));
      }
      else if (_type.IsDateOrTime())
      {
        e.Handled = !(char.IsDigit(e.KeyChar) || "-/.: ".IndexOf(e.KeyChar) >= 0);
      }
    }

    protected override void OnBackColorChanged(EventArgs e)
    {
      base.OnBackColorChanged(e);
      if (BackColor != InvalidColor)
      {
        _validBackColor = BackColor;
      }
    }

    /// <summary>Rewrites a valid value in its standard notation and reports a changed value.</summary>
    protected override void OnLeave(EventArgs e)
    {
      Normalize();
      base.OnLeave(e);
      Leave?.Invoke(this, e);
    }

    private void Normalize()
    {
      bool valid = IsValid;
      if (valid && Text.Trim().Length > 0)
      {
        if (_type == FlatTextBoxType.Integer) Text = FormatInteger();
        else if (_type.IsDecimal()) Text = FormatDecimal(DecimalValue * PercentScale, _type);
        else if (_type.IsDateOrTime()) Text = FormatDate(DateValue, _type);
        else if (_type == FlatTextBoxType.CheckBox && TryParseYesNo(Text, out bool yes)) Text = yes ? "Ja" : "Nee";
      }
      BackColor = valid ? _validBackColor : InvalidColor;
      RaiseValueChanged();
    }

    private string FormatInteger() => IntegerValue.ToString(Dutch);

    private void SetText(string text)
    {
      Text = text;
      BackColor = IsValid ? _validBackColor : InvalidColor;
      RaiseValueChanged();
    }

    private void RaiseValueChanged()
    {
      object value = CurrentValue();
      if (Equals(value, _lastValue))
      {
        return;
      }
      object old = _lastValue;
      _lastValue = value;
      ValueChanged?.Invoke(this, new ValueChangedEventArgs(old, value));
    }

    private object CurrentValue()
    {
      if (_type == FlatTextBoxType.Integer) return IntegerValue;
      if (_type.IsDecimal()) return DecimalValue;
      if (_type.IsDateOrTime()) return DateValue;
      return Text;
    }

    private void ApplyAutoComplete()
    {
      bool on = _autoComplete && _autoCompleteList != null;
      AutoCompleteCustomSource = on ? _autoCompleteList : new AutoCompleteStringCollection();
      AutoCompleteSource = on ? AutoCompleteSource.CustomSource : AutoCompleteSource.None;
      AutoCompleteMode = on ? AutoCompleteMode.SuggestAppend : AutoCompleteMode.None;
    }

    private static bool TryParseYesNo(string text, out bool yes)
    {
      switch ((text ?? string.Empty).Trim().ToLowerInvariant())
      {
        case "ja": case "j": case "1": case "x": case "true": yes = true; return true;
        case "nee": case "n": case "0": case "false": yes = false; return true;
        default: yes = false; return false;
      }
    }

    private static string Clean(string text)
    {
      return (text ?? string.Empty).Replace("€", string.Empty).Replace("%", string.Empty).Replace(" ", string.Empty).Trim();
    }
  }
}
