/*
 * Checks how FlatTextBox turns Dutch-notation text into integer, decimal and date values according
 * to its Type, and how it writes values back as text. It also covers validation, the ValueChanged
 * event and the default value. Boxes are built in object initializers, so the order of Type and
 * Text there decides which one the box sees first.
 */
using System;
using Norlania.GUI;
using Norlania.Library.Converters;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Norlania.GUI.Tests
{
  public class FlatTextBoxTests
  {
    /// <summary>
    /// Type is set before Text, so the text is parsed under that type.
    /// </summary>
    private static FlatTextBox Box(FlatTextBoxType type, string text)
    {
      return new FlatTextBox { Type = type, Text = text };
    }

    /// <summary>
    /// A dot is a thousands separator, so "1.250" is 1250; text that is not a whole number gives 0.
    /// </summary>
    [Theory]
    [InlineData("1.250", 1250)]
    [InlineData("-7", -7)]
    [InlineData("12a", 0)]
    public void IntegerTextGivesIntegerValue(string text, int expected)
    {
      Assert.Equal(expected, Box(FlatTextBoxType.Integer, text).IntegerValue);
    }

    /// <summary>
    /// The expected values are strings because decimal cannot be an attribute argument. In money,
    /// the dot is for thousands and the comma for decimals, and a euro sign is skipped. A
    /// percentage is divided by 100, so 12.5 gives 0.125, and unreadable text gives 0.
    /// </summary>
    [Theory]
    [InlineData(FlatTextBoxType.Money, "1.234,56", "1234.56")]
    [InlineData(FlatTextBoxType.Money, "€ 12,5", "12.5")]
    [InlineData(FlatTextBoxType.Percentage, "12.5", "0.125")]
    [InlineData(FlatTextBoxType.OneDecimal, "1.250", "1250")]
    [InlineData(FlatTextBoxType.Money, "abc", "0")]
    public void DecimalTextGivesDecimalValue(FlatTextBoxType type, string text, string expected)
    {
      Assert.Equal(decimal.Parse(expected, System.Globalization.CultureInfo.InvariantCulture), Box(type, text).DecimalValue);
    }

    [Fact]
    public void DecimalValueIsWrittenInDutchNotationPerType()
    {
      var money = new FlatTextBox { Type = FlatTextBoxType.Money, DecimalValue = 1234.5m };
      var oneDecimal = new FlatTextBox { Type = FlatTextBoxType.OneDecimal, DecimalValue = 3.25m };
      var optional = new FlatTextBox { Type = FlatTextBoxType.OptionalDecimalNull, DecimalValue = 0m };
      // Money shows two decimals and a thousands dot. OneDecimal rounds 3.25 up to 3,3. A zero in
      // OptionalDecimalNull shows as empty text.
      Assert.Equal("1.234,50", money.Text);
      Assert.Equal("3,3", oneDecimal.Text);
      Assert.Equal(string.Empty, optional.Text);
    }

    /// <summary>
    /// The day comes first, and '-' and '/' both separate. A two-digit year 24 reads as 2024, and
    /// six or eight digits without separators read as day, month, year.
    /// </summary>
    [Theory]
    [InlineData("5-3-2024", 2024, 3, 5)]
    [InlineData("05/03/24", 2024, 3, 5)]
    [InlineData("050324", 2024, 3, 5)]
    [InlineData("05032024", 2024, 3, 5)]
    public void DateTextGivesDateValue(string text, int year, int month, int day)
    {
      Assert.Equal(new DateTime(year, month, day), Box(FlatTextBoxType.Date, text).DateValue);
    }

    [Fact]
    public void DayAndMonthAloneMeanThisYear()
    {
      // When the year is left out, the current year is used.
      Assert.Equal(new DateTime(DateTime.Today.Year, 12, 24), Box(FlatTextBoxType.Date, "24-12").DateValue);
    }

    /// <summary>
    /// An impossible date, a word and empty text all give the unknown date rather than an
    /// exception.
    /// </summary>
    [Theory]
    [InlineData("31-02-2024")]
    [InlineData("morgen")]
    [InlineData("")]
    public void NoDateGivesDateUnknown(string text)
    {
      Assert.True(NorlaniaTypeConverter.IsDateUnknown(Box(FlatTextBoxType.Date, text).DateValue));
    }

    [Fact]
    public void TimeAndDateTimeReadHoursAndMinutes()
    {
      // "930" reads as 9:30. Time writes hours and minutes with leading zeros.
      Assert.Equal(new TimeSpan(9, 30, 0), Box(FlatTextBoxType.Time, "930").DateValue.TimeOfDay);
      Assert.Equal(new DateTime(2024, 3, 5, 14, 5, 0), Box(FlatTextBoxType.DateTime, "5-3-2024 14:05").DateValue);
      var time = new FlatTextBox { Type = FlatTextBoxType.Time, DateValue = new DateTime(2024, 1, 1, 8, 5, 0) };
      Assert.Equal("08:05", time.Text);
    }

    [Fact]
    public void SettingTheTypeRewritesValidTextAndMarksInvalidText()
    {
      // Text entered while the box has no type yet is rewritten once Money is set, so 1234,5
      // becomes "1.234,50"; a checkbox likewise turns "j" into "Ja".
      var box = new FlatTextBox { Text = "1234,5" };
      box.Type = FlatTextBoxType.Money;
      Assert.Equal("1.234,50", box.Text);
      var check = new FlatTextBox { Text = "j", Type = FlatTextBoxType.CheckBox };
      Assert.Equal("Ja", check.Text);
      // Zero is not valid for NonZeroDecimal and day 32 is not valid for Date. Both are flagged
      // through IsValid, not thrown.
      var nonZero = new FlatTextBox { Type = FlatTextBoxType.NonZeroDecimal, Text = "0" };
      Assert.False(nonZero.IsValid);
      Assert.False(Box(FlatTextBoxType.Date, "32-1-2024").IsValid);
    }

    [Fact]
    public void NumbersAreNotWrittenIntoATextBox()
    {
      var box = new FlatTextBox { Type = FlatTextBoxType.String, Text = "naam" };
      // A String box ignores the numeric setters and keeps its text.
      box.IntegerValue = 0;
      box.DecimalValue = 5m;
      Assert.Equal("naam", box.Text);
    }

    [Fact]
    public void ValueIsTypedPerBoxType()
    {
      // Value is converted according to Type. A decimal is written as money, a date stays a
      // DateTime, and an integer in a String box comes back as the string "42".
      var amount = new FlatTextBox { Type = FlatTextBoxType.Money, Value = 12.5m };
      var date = new FlatTextBox { Type = FlatTextBoxType.Date, Value = new DateTime(2024, 3, 5) };
      var text = new FlatTextBox { Type = FlatTextBoxType.String, Value = 42 };
      Assert.Equal("12,50", amount.Text);
      Assert.Equal(new DateTime(2024, 3, 5), date.Value);
      Assert.Equal("42", text.Value);
    }

    [Fact]
    public void ValueChangedReportsOldAndNewValueOnce()
    {
      var box = new FlatTextBox { Type = FlatTextBoxType.Date };
      ValueChangedEventArgs seen = null;
      int count = 0;
      box.ValueChanged += (sender, e) => { seen = e; count++; };
      box.DateValue = new DateTime(2024, 3, 5);
      // Setting the same date again raises no second event.
      box.DateValue = new DateTime(2024, 3, 5);
      Assert.Equal(1, count);
      Assert.Equal(new DateTime(2024, 3, 5), seen.NewValue);
    }

    [Fact]
    public void DefaultValueIsShownUntilTheUserTypesAnotherValue()
    {
      // The default is the value while nothing has been typed. Moving the default while it is
      // still shown keeps IsDefaultValue true, but once "90" is typed a new default no longer
      // replaces it.
      var box = new FlatTextBox { Type = FlatTextBoxType.Amount, DefaultValue = 100m };
      Assert.Equal(100m, box.DecimalValue);
      box.DefaultValue = 150m;
      Assert.True(box.IsDefaultValue);
      box.Text = "90";
      box.DefaultValue = 200m;
      Assert.Equal(90m, box.DecimalValue);
      Assert.False(box.IsDefaultValue);
    }
  }
}
