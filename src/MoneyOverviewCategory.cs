/*
 * Defines a money overview category asset that groups bill categories under a display name, a
 * one-time or recurring type and a sort order. It also defines a view model that wraps one
 * category as a table row with this month's and last month's amounts. The view model's amounts and
 * colors are set from outside, and it derives text, zero tests and row parity from them.
 */
namespace ProjectAutomata {
    using System.Collections.Generic;
    using UnityEngine;

    [CreateAssetMenu(fileName = "New Money Overview Category", menuName = "Rise of Industry/Money Overview Category")]
    public class MoneyOverviewCategory : ScriptableObject
    {
        public enum Type
        {
            ONE_TIME,
            REOCCURRING
        }

        public string displayName;
        public Type type;
        public int uiOrder;

        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public List<MoneyBillCategory> billCategories;
    }

    public class MoneyOverviewCategoryViewModel
    {
        public MoneyOverviewCategory model { get; set; }
        public List<MoneyBillCategory> billCategories => model.billCategories;

        public int index { get; set; }

        /// <summary>
        /// Parity is one-based: index 0 is the first row and counts as odd.
        /// </summary>
        public bool oddIndex => (((index + 1) % 2) != 0);
        public bool evenIndex => !oddIndex;

        public string label => model?.displayName;
        public int uiOrder => model?.uiOrder ?? 0;

        #region Current Month
        public double currentMonth { get; set; }
        /// <summary>
        /// The double is cast to float before Mathf.Approximately, so tiny leftovers count as zero.
        /// </summary>
        public bool currentMonthIsZero => Mathf.Approximately((float)currentMonth, 0.0f);
        public string currentMonthString => Currency.ToString(currentMonth);
        public Color currentMonthColor { get; set; }
        #endregion

        #region Last Month
        public double lastMonth { get; set; }
        public bool lastMonthIsZero => Mathf.Approximately((float)lastMonth, 0.0f);
        public string lastMonthString => Currency.ToString(lastMonth);
        public Color lastMonthColor { get; set; }
        #endregion
    }
}
