/*
 * Represents an ISO week as a year and number, unchecked by the constructor; its days are counted
 * from the Monday of week 1. Hashing and ordering use Year * 100 + WeekNumber, so with numbers
 * below 100 weeks sort by year, then number.
 */
using System;

namespace Norlania.Library.DataTypes
{
    /// <summary>An ISO 8601 week: Monday up to Sunday, numbered within its week-year.</summary>
    public struct Week : IEquatable<Week>, IComparable<Week>, IComparable
    {
        public Week(int year, int weekNumber)
        {
            Year = year;
            WeekNumber = weekNumber;
        }

        public int Year { get; }
        public int WeekNumber { get; }

        /// <summary>Monday of this week.</summary>
        public DateTime FirstDay
        {
            get
            {
                // 4 January always lies in week 1.
                DateTime january4 = new DateTime(Year, 1, 4);
                // ((int)DayOfWeek + 6) % 7 counts days since Monday, as Sunday is 0: a Thursday
                // (4) gives 3, so Monday of week 1 lies three days before 4 January.
                DateTime mondayOfWeek1 = january4.AddDays(-(((int)january4.DayOfWeek + 6) % 7));
                return mondayOfWeek1.AddDays(7 * (WeekNumber - 1));
            }
        }

        /// <summary>Sunday of this week.</summary>
        public DateTime LastDay => FirstDay.AddDays(6);

        public DateTime GetDate(DayOfWeek day)
        {
            return FirstDay.AddDays(((int)day + 6) % 7);
        }

        public Week AddWeeks(int weeks)
        {
            // Year and number come from DateTools.GetWeek on the shifted Monday, not from adding
            // to WeekNumber.
            return DateTools.GetWeek(FirstDay.AddDays(7 * weeks));
        }

        public string FirstDayLastDayString()
        {
            return FirstDay.ToLongDutchDate() + " t/m " + LastDay.ToLongDutchDate();
        }

        public override string ToString()
        {
            return $"week {WeekNumber:00} {Year}";
        }

        public bool Equals(Week other) => Year == other.Year && WeekNumber == other.WeekNumber;
        public override bool Equals(object obj) => obj is Week other && Equals(other);
        public override int GetHashCode() => Year * 100 + WeekNumber;
        public int CompareTo(Week other) => GetHashCode().CompareTo(other.GetHashCode());
        /// <summary>
        /// Unboxes directly, so null or a non-Week object throws instead of comparing.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((Week)obj);
        public static bool operator ==(Week left, Week right) => left.Equals(right);
        public static bool operator !=(Week left, Week right) => !left.Equals(right);
    }
}
