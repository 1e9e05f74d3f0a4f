/*
 * Keeps two serialized running totals of dispatch spending: LogDispatchCost adds to the current
 * month, OnMonthEnd shifts that sum into last month and restarts at zero, and Clear zeroes both.
 */
namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class LogisticRequestExpensesTracker
    {
        [SavegameSerialized]
        private float _expensesThisMonth;

        [SavegameSerialized]
        private float _expensesLastMonth;

        public float expensesThisMonth => _expensesThisMonth;

        public float expensesLastMonth => _expensesLastMonth;

        public void LogDispatchCost(Vehicle vehicle, float paidAmount)
        {
            _expensesThisMonth += paidAmount;
        }

        public void OnMonthEnd(GameDate gd)
        {
            // Copy before resetting, or last month's figure would always read zero.
            _expensesLastMonth = _expensesThisMonth;
            _expensesThisMonth = 0;
        }

        public void Clear()
        {
            _expensesLastMonth = 0;
            _expensesThisMonth = 0;
        }
    }
}
