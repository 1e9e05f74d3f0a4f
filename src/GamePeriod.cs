/*
 * Represents a span of game time as separate year, month and day counts. It converts these to a
 * flat day total through GameDate's 30-day month and 360-day year. Adding a period to a date, or
 * subtracting it, goes through that total and GameDate.AddDays, so 1 month and 45 days moves a
 * date by 75 days. Its own AddDays and AddMonths carry only positive overflow upward. ToString
 * joins the non-zero parts as localized text.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    public struct GamePeriod : IEquatable<GamePeriod>
    {
        /// <summary>
        /// These are mutable static fields, so writing to one, for example week.Days, changes it
        /// for every later reader.
        /// </summary>
        public static GamePeriod year = new GamePeriod(1, 0, 0);
        public static GamePeriod month = new GamePeriod(0, 1, 0);
        public static GamePeriod week = new GamePeriod(0, 0, 7);
        public static GamePeriod fortnight = new GamePeriod(0, 0, 14);
        public static GamePeriod day = new GamePeriod(0, 0, 1);

        public int Years;
        public int Months;
        public int Days;

        /// <summary>
        /// Copies the date's fields as counts: date 5/3/2 becomes 2 years, 3 months and 5 days, not
        /// the time elapsed since GameDate.MIN_DATE.
        /// </summary>
        public GamePeriod(GameDate gd)
        {
            Years = gd.Year;
            Months = gd.Month;
            Days = gd.Day;
        }

        public GamePeriod(int years, int months, int days)
        {
            Years = years;
            Months = months;
            Days = days;
        }

        public int CountDays()
        {
            // For example, 1 year, 2 months and 4 days gives 360 + 60 + 4 = 424 days.
            return Years * GameDate.DAYS_IN_A_YEAR + Months * GameDate.DAYS_IN_A_MONTH + Days;
        }

        #region OPERATORS

        public static GameDate operator +(GamePeriod period, GameDate gd)
        {
            // Addition is symmetric: both operand orders add the period to the date.
            return gd + period;
        }

        public static GameDate operator +(GameDate gd, GamePeriod period)
        {
            return gd.AddDays(period.CountDays());
        }

        public static GameDate operator -(GamePeriod period, GameDate gd)
        {
            // With the period first, the result is still the date minus the period, the same as
            // the other operand order.
            return gd - period;
        }

        public static GameDate operator -(GameDate gd, GamePeriod period)
        {
            return gd.AddDays(-period.CountDays());
        }

        public static bool operator >(GamePeriod p, GamePeriod q)
        {
            return p.CountDays() > q.CountDays();
        }

        public static bool operator <(GamePeriod p, GamePeriod q)
        {
            return p.CountDays() < q.CountDays();
        }

        #endregion

        #region ADD TIME

        public GamePeriod AddDays(int days)
        {
            days = Days + days;
            // Totals up to 30 are kept as days, so 30 days stays 30 days rather than becoming 1
            // month, and negative totals are kept as they are. 31 becomes 1 month and 1 day; 60
            // becomes 2 months and 0 days.
            if (days <= GameDate.DAYS_IN_A_MONTH) return new GamePeriod(Years, Months, days);

            var monthsToAdd = days / GameDate.DAYS_IN_A_MONTH;
            days %= GameDate.DAYS_IN_A_MONTH;

            var gp = new GamePeriod(Years, Months, days);
            return gp.AddMonths(monthsToAdd);
        }

        public GamePeriod AddMonths(int months)
        {
            months += Months;
            // Up to 12 months is kept as months; 14 becomes 1 year and 2 months, and 24 becomes 2
            // years and 0 months.
            if (months <= GameDate.MONTHS_IN_A_YEAR) return new GamePeriod(Years, months, Days);

            var yearsToAdd = months / GameDate.MONTHS_IN_A_YEAR;
            months %= GameDate.MONTHS_IN_A_YEAR;

            return new GamePeriod(Years + yearsToAdd, months, Days);
        }

        public GamePeriod AddYears(int years)
        {
            return new GamePeriod(Years + years, Months, Days);
        }

        #endregion

        #region EQUALITY

        public bool Equals(GamePeriod other)
        {
            // Compares fields rather than day totals, so 1 month is not equal to 30 days, although
            // CountDays is the same for both.
            return Days == other.Days && Months == other.Months && Years == other.Years;
        }

        #endregion

        #region CONVERTERS

        public string ToString(GeneralLocalizations generalLocalizations, string separator = ", ")
        {
            // The pooled list is returned to the pool only after String.Join has built the text.
            // Parts appear in the order years, months, days, and an all-zero period gives text
            // with no parts.
            var strings = ListPool<string>.Get();
            // The singular word is used only for exactly 1; zero is skipped, and negative counts
            // use the plural.
            if (Years != 0) strings.Add($"{Years} {(Years != 1 ? generalLocalizations.time.years : generalLocalizations.time.year)}");
            if (Months != 0) strings.Add($"{Months} {(Months != 1 ? generalLocalizations.time.months : generalLocalizations.time.month)}");
            if (Days != 0) strings.Add($"{Days} {(Days != 1 ? generalLocalizations.time.days : generalLocalizations.time.day)}");

            var text = String.Join(separator, strings);
            ListPool<string>.Return(strings);
            return text;
        }

        #endregion
    }
}
