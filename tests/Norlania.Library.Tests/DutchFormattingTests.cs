using System;
using Internationalization;
using Norlania.Library.Comparers;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using Xunit;

namespace Norlania.Library.Tests
{
    public class DutchFormattingTests
    {
        private static readonly DateTime March5 = new DateTime(2024, 3, 5);

        [Fact]
        public void DatesAreWrittenTheDutchWay()
        {
            // The short form zero-pads day and month and uses hyphens; the long form writes the
            // month name, and false leaves out the year.
            Assert.Equal("05-03-2024", March5.ToShortDutchDate());
            Assert.Equal("5 maart 2024", March5.ToLongDutchDate());
            Assert.Equal("5 maart", March5.ToLongDutchDate(false));
            Assert.Equal("mrt", DateTools.GetShortDutchMonthName(March5));
            Assert.Equal("dinsdag", DateTools.GetFullDutchDayName(March5.DayOfWeek));
        }

        [Fact]
        public void UnknownDateIsEmptyAndInvalid()
        {
            // DateUnknown is a marker value: every formatter turns it into an empty string and
            // ValidDate rejects it.
            DateTime unknown = NorlaniaTypeConverter.DateUnknown;
            Assert.True(NorlaniaTypeConverter.IsDateUnknown(unknown));
            Assert.False(NorlaniaTypeConverter.IsDateUnknown(March5));
            Assert.Equal(string.Empty, unknown.ToShortDutchDate());
            Assert.Equal(string.Empty, unknown.ToLongDutchDate());
            Assert.Equal(string.Empty, NorlaniaToStringConverter.DateToString(unknown));
            Assert.False(unknown.ValidDate());
            Assert.True(March5.ValidDate());
        }

        [Fact]
        public void NumbersAndAmountsUseDutchSeparators()
        {
            Assert.Equal("1.234,50", NorlaniaToStringConverter.MoneyToPrintableString(1234.5m));
            // A negative amount below one keeps its sign and a leading zero.
            Assert.Equal("-0,05", (-0.05m).MoneyToPrintableString());
            // Percentages are passed as fractions: 0.215 prints as 21,50%, and as 22% without
            // decimals.
            Assert.Equal("21,50%", 0.215m.PercentageToPrintableString());
            Assert.Equal("22%", 0.215m.PercentageWithoutDecimalsToPrintableString());
            // 125 minutes is 2 hours and 5 minutes, so "2:05". On the one-decimal clock, 125 / 60
            // ≈ 2.08 shows as "2,1".
            Assert.Equal("2:05", NorlaniaToStringConverter.MinutesToDigitalClock(125));
            Assert.Equal("-0:30", NorlaniaToStringConverter.MinutesToDigitalClock(-30));
            Assert.Equal("2,1", NorlaniaToStringConverter.MinutesToOneDecimalClock(125));
        }

        [Theory]
        [InlineData("1.234,5", 1234.5)]
        [InlineData("-12", -12)]
        [InlineData("€ 3,50", 3.5)]
        public void ParsesDutchNumbers(string text, double expected)
        {
            // A leading euro sign and space are allowed, and success leaves the error null.
            Assert.True(StringTools.TryDecimalParseDutchString(text, out decimal number, out string error));
            Assert.Equal((decimal)expected, number);
            Assert.Null(error);
        }

        [Theory]
        [InlineData("12.34")]
        [InlineData("abc")]
        [InlineData("")]
        public void RejectsNonDutchNumbers(string text)
        {
            // Each rejected input, the empty string included, must come with a non-empty error
            // text.
            Assert.False(StringTools.TryDecimalParseDutchString(text, out _, out string error));
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void WeeksFollowIso8601()
        {
            Week week = DateTools.GetWeek(new DateTime(2021, 1, 1));
            // The first days of January can belong to the last ISO week of the year before, here
            // week 53.
            Assert.Equal(2020, week.Year);
            Assert.Equal(53, week.WeekNumber);
            // ISO weeks run from Monday to Sunday, so the last day is six days after the first.
            Assert.Equal(new DateTime(2024, 1, 1), DateTools.GetFirstDayOfWeek(2024, 1));
            Assert.Equal(new DateTime(2024, 1, 7), DateTools.GetLastDayOfWeek(2024, 1));
            // Week is compared by value, and adding one week after week 53 moves to week 1 of the
            // next year.
            Assert.Equal(new Week(2021, 1), week.AddWeeks(1));
        }

        [Fact]
        public void ComparersSortDutchNumbersAndDates()
        {
            // Comparison is by value: 9,50 comes before 1.000,00, and 1:30 (90 minutes) comes
            // after 0:45.
            Assert.True(NumericStringComparer.Instance.Compare("9,50", "1.000,00") < 0);
            Assert.True(NumericStringComparer.Instance.Compare("1:30", "0:45") > 0);
            // Date strings are compared as dates, so the year decides before the day.
            Assert.True(DateStringComparer.Instance.Compare("31-12-2023", "01-01-2024") < 0);
        }

        [Fact]
        public void TranslationFormatsAndPicksPlural()
        {
            // T fills numbered placeholders; P picks the plural text for a count of 2.
            Assert.Equal("kvk: 123", I.T("kvk: {0}", 123));
            Assert.Equal("Dossiers vallen", I.P("Dossier valt", "Dossiers vallen", 2));
        }
    }
}
