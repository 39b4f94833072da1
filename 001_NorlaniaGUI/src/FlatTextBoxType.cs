namespace Norlania.GUI
{
  /// <summary>
  /// Kind of value a FlatTextBox accepts. The first nine values are stored as extra-field types
  /// (a byte), so their numbers must not change. Several names stand for one kind; InputBox returns
  /// a decimal for every name of Money, Percentage and OneDecimal.
  /// </summary>
  public enum FlatTextBoxType : byte
  {
    Text = 0,
    CheckBox = 1,
    Integer = 2,
    TwoDecimals = 3,
    HourDecimals = 4,
    Percentage = 5,
    SelectionList = 6,
    Memo = 7,
    DateTime = 8,
    String = 9,
    Date = 10,
    Time = 11,
    Money = 12,
    Currency = Money,
    Amount = Money,
    Decimal = Money,
    DecimalText = 13,
    OneDecimal = 14,
    Decimal1 = OneDecimal,
    Decimal2 = 15,
    Percent = Percentage,
    Factor = Money,
    Hours = HourDecimals,
    NonZeroDecimal = 16,
    OptionalDecimalNull = 17,
  }

  public static class FlatTextBoxTypeExtensions
  {
    public static bool IsNumeric(this FlatTextBoxType type)
    {
      return type == FlatTextBoxType.Integer || type.IsDecimal();
    }

    public static bool IsDecimal(this FlatTextBoxType type)
    {
      return type.DecimalPlaces() > 0;
    }

    public static bool IsDateOrTime(this FlatTextBoxType type)
    {
      return type == FlatTextBoxType.Date || type == FlatTextBoxType.DateTime || type == FlatTextBoxType.Time;
    }

    /// <summary>Decimals shown for a decimal type; 0 for every other type.</summary>
    public static int DecimalPlaces(this FlatTextBoxType type)
    {
      switch (type)
      {
        case FlatTextBoxType.OneDecimal:
          return 1;
        case FlatTextBoxType.TwoDecimals:
        case FlatTextBoxType.HourDecimals:
        case FlatTextBoxType.Percentage:
        case FlatTextBoxType.Money:
        case FlatTextBoxType.DecimalText:
        case FlatTextBoxType.Decimal2:
        case FlatTextBoxType.NonZeroDecimal:
        case FlatTextBoxType.OptionalDecimalNull:
          return 2;
        default:
          return 0;
      }
    }
  }
}
