/*
 * Represents a date in a fixed calendar of 30-day months and 12-month years. It supports
 * arithmetic that carries overflow between fields, and it orders dates by year, then month, then
 * day. AddDays brings the day into 1..30 and hands the carried months to AddMonths, which brings
 * the month into 1..12 and carries whole years. CountDays flattens a date to a day number that is
 * 1 for 1/1/1; RandomInRange and the date subtraction operator measure spans with it. Out-of-range
 * day or month values are logged but still stored.
 */
using System;
using System.Diagnostics;

namespace ProjectAutomata
{
    /// <summary>
    /// Holds the date using a user defined calendar.
    /// 
    /// The 'calendar' has the following specification:
    ///
    /// Days:   30 per month
    /// Months: 12 per year
    /// 
    /// This is an immutable struct.
    /// </summary>
    [Serializable]
    public struct GameDate : IEquatable<GameDate>, IComparable<GameDate>
    {
        /// <summary>
        /// Valid ranges are Day 1..30 and Month 1..12. The constructor only logs a value outside
        /// them, so callers must keep these ranges themselves.
        /// </summary>
        public readonly int Day;
        public readonly int Month;
        public readonly int Year;

        public const int MONTHS_IN_A_YEAR = 12;
        public const int DAYS_IN_A_WEEK = 7;
        public const int DAYS_IN_A_MONTH = 30;
        /// <summary>
        /// Must equal MONTHS_IN_A_YEAR times DAYS_IN_A_MONTH, because CountDays and
        /// GamePeriod.CountDays use it as the length of a year.
        /// </summary>
        public const int DAYS_IN_A_YEAR = 360;
        public static readonly GameDate MIN_DATE = new GameDate(1, 1, 1);

        /// <summary>
        /// Indexed by Month - 1 in ToFullString and ToUiString, so a Month outside 1..12 makes
        /// those methods throw.
        /// </summary>
        public static readonly string[] Months = new string[]
        {
            "January",
            "February",
            "March",
            "April",
            "May",
            "June",
            "July",
            "August",
            "September",
            "October",
            "November",
            "December",
        };

        public static readonly string[] Days = new string[]
        {
            "Monday",
            "Tuesday",
            "Wednesday",
            "Thursday",
            "Friday",
            "Saturday",
            "Sunday",
        };

        public GameDate(int year, int month, int day)
        {
            // An invalid date is not rejected: the fields below are assigned anyway after the
            // error is logged.
            if (day <= 0 || day > DAYS_IN_A_MONTH || month <= 0 || month > MONTHS_IN_A_YEAR)
                UnityEngine.Debug.LogError($"Invalid {nameof(GameDate)}. " +
                                           $"Day: {day}, Month: {month}, Year: {year}.");

            Year = year;
            Month = month;
            Day = day;
        }

        public GameDate(GameDate date)
        {
            Day = date.Day;
            Month = date.Month;
            Year = date.Year;
        }

        public override string ToString()
        {
            return $"{Day}/{Month}/{Year}";
        }

        public string ToFullString()
        {
            var dayString = Day + string.Empty;
            // Pads the day to two digits and the year to four, so 5/3/12 becomes "05/March/0012".
            dayString = dayString.PadLeft(2, '0');

            var yearString = Year + string.Empty;
            yearString = yearString.PadLeft(4, '0');

            return dayString + '/' + Months[Month - 1] + '/' + yearString;
        }

        public string ToUiString()
        {
            // Uses a three-letter month and a two-digit day, e.g. "Mar 05, Y12".
            return $"{Months[Month - 1].Substring(0, 3)} {Day:00}, Y{Year}";
        }

        public GameDate AddDays(int days)
        {
            // Turns days into the target day number within the current month, and returns early
            // when that number still fits in 1..30.
            days = Day + days;
            if (days <= DAYS_IN_A_MONTH && days >= 1) return new GameDate(Year, Month, days);

            // C# division and remainder truncate toward zero. Day 25 + 10 gives 35, so one month
            // is carried with day 5. Day 3 - 5 gives -2, so no month is carried yet and the loop
            // below fixes it.
            var monthsToAdd = days / DAYS_IN_A_MONTH;
            days %= DAYS_IN_A_MONTH;
            // After the remainder, days lies in -29..29, so this runs at most once. It turns 0
            // into 30 and -2 into 28, borrowing one month; for example, day 20 + 40 gives 2 months
            // and 0 days, which becomes 1 month and day 30.
            while (days < 1)
            {
                monthsToAdd--;
                days = DAYS_IN_A_MONTH + days;
            }

            // Keeps the original month and year with the normalized day, so AddMonths can apply
            // the carried months, including negative ones.
            var gd = new GameDate(Year, Month, days);
            return gd.AddMonths(monthsToAdd);
        }

        public GameDate AddMonths(int months)
        {
            months += Month;
            if (months <= MONTHS_IN_A_YEAR && months >= 1) return new GameDate(Year, months, Day);

            // Same carry scheme as AddDays. Month 11 + 3 gives 14, so one year is carried with
            // month 2. Month 12 + 12 gives 24, so two years with month 0, which the loop turns
            // into one year with month 12.
            var yearsToAdd = months / MONTHS_IN_A_YEAR;
            months %= MONTHS_IN_A_YEAR;
            while (months < 1)
            {
                yearsToAdd--;
                months = MONTHS_IN_A_YEAR + months;
            }

            return new GameDate(Year + yearsToAdd, months, Day);
        }

        public GameDate AddYears(int years)
        {
            // Month and day are unchanged, so no normalization is needed.
            return new GameDate(Year + years, Month, Day);
        }

        public int CountDays()
        {
            // Counts from 1 at 1/1/1 by subtracting one year and one month. For example, 5/3/2
            // gives 720 + 90 + 5 - 360 - 30 = 425, which is day 361 (the start of year 2) plus 64.
            var days = DAYS_IN_A_YEAR * Year + DAYS_IN_A_MONTH * Month + Day;
            days -= DAYS_IN_A_YEAR;
            days -= DAYS_IN_A_MONTH;
            return days;
        }

        public static GameDate RandomInRange(GameDate from, GameDate to)
        {
            var countFrom = from.CountDays();
            var countTo = to.CountDays();

            var date = new GameDate(from);
            // Unity's integer Random.Range excludes its maximum, so the result runs from `from` up
            // to the day before `to`. For 1/1/1 to 11/1/1 the offset is 0..9.
            return date.AddDays(UnityEngine.Random.Range(0, countTo - countFrom));
        }

        public static GamePeriod operator -(GameDate gd, GameDate gd2)
        {
            var period = new GamePeriod(0, 0, 0);
            // Uses the absolute difference of day counts, so operand order does not matter.
            // GamePeriod.AddDays then folds the days into larger units: 425 - 1 = 424 days becomes
            // 1 year, 2 months and 4 days.
            return period.AddDays(UnityEngine.Mathf.Abs(gd2.CountDays() - gd.CountDays()));
        }

        #region EQUALITY

        public bool Equals(GameDate other)
        {
            // Delegates to operator ==, so every equality path compares the same three fields.
            return other == this;
        }

        public override bool Equals(object obj)
        {
            return obj is GameDate && this == (GameDate) obj;
        }

        public override int GetHashCode()
        {
            // Combines the same fields that == compares, so equal dates always produce equal
            // hashes.
            return Day.GetHashCode() ^ Month.GetHashCode() ^ Year.GetHashCode();
        }

        public static bool operator ==(GameDate x, GameDate y)
        {
            return x.Day == y.Day && x.Month == y.Month && x.Year == y.Year;
        }

        public static bool operator !=(GameDate x, GameDate y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Compares field by field rather than through CountDays; for in-range dates both give the
        /// same order.
        /// </summary>
        public static bool operator <(GameDate x, GameDate y)
        {
            // Is the year lower?
            if (x.Year < y.Year) return true;

            // Is the year the same?
            if (x.Year == y.Year)
            {
                // Is the month lower?
                if (x.Month < y.Month) return true;

                // Is the month the same?
                if (x.Month == y.Month)
                {
                    // Is the day lower?
                    if (x.Day < y.Day) return true;
                }
            }

            return false;
        }

        public static bool operator >(GameDate x, GameDate y)
        {
            // Is the year higher?
            if (x.Year > y.Year) return true;

            // Is the year the same?
            if (x.Year == y.Year)
            {
                // Is the month higher?
                if (x.Month > y.Month) return true;

                // Is the month the same?
                if (x.Month == y.Month)
                {
                    // Is the day higher?
                    if (x.Day > y.Day) return true;
                }
            }

            return false;
        }

        public static bool operator <=(GameDate x, GameDate y)
        {
            return x < y || x == y;
        }

        public static bool operator >=(GameDate x, GameDate y)
        {
            return x > y || x == y;
        }

        public int CompareTo(GameDate other)
        {
            // Returns only -1, 0 or 1, built on == and < so sorting matches the comparison
            // operators.
            if (this == other) return 0;
            if (this < other) return -1;
            return 1;
        }

        #endregion
    }
}
