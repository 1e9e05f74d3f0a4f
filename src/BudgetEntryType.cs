/*
 * Budget entry categories: demand, supply, storage, sales, consumed and produced.
 */
namespace ProjectAutomata
{
	public enum BudgetEntryType
	{
		DEMAND,
		SUPPLY,
		STORAGE,
		SALES,
		CONSUMED,
		PRODUCED
	}
}
