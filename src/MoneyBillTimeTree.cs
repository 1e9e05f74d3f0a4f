namespace ProjectAutomata {
    /// <summary>
    /// Time tree of bills. Its aggregator changes the first bill in place.
    /// </summary>
    [SavegameSpecialSerialized]
    public class MoneyBillTimeTree : TimeTree<MoneyBill> {
        /// <summary>
        /// Aggregating function that simply sums up all money bill amount values of newEntry to
        /// the total.
        /// </summary>
        /// <param name="total"></param>
        /// <param name="newEntry"></param>
        /// <returns></returns>
        private static MoneyBill MoneyBillAggregator(MoneyBill total, MoneyBill newEntry) {
            // Mutates total, so aggregating changes the stored bill rather than a copy.
            total.amount += newEntry.amount;
            return total;
        }
    }
}
