/*
 * Actor component that handles bills and answers money questions: whether an amount can be paid,
 * with or without going negative, and bills, expenses, income and profit over a date range.
 * infiniteMoney and startingBalance are settable, while keepsHistoricalData is read-only. Its
 * attribute marks it as a savegame entity component.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public interface IMoneyAgent : IActorComponent
	{
		bool infiniteMoney { get; set; }

		double startingBalance { get; set; }

		bool keepsHistoricalData { get; }

		void HandleBill(MoneyBill bill);

		bool CanPay(double amount);

		bool CanPayWithoutGoingNegative(double amount);

		/// <summary>
		/// Ordering defaults to SORTED and the optional list to null; a list is returned either
		/// way.
		/// </summary>
		List<MoneyBill> GetBills(GameDate fromDate, GameDate toDate, MoneyAgentGetBillsOptions options = MoneyAgentGetBillsOptions.SORTED, List<MoneyBill> preAlloc = null);

		/// <summary>
		/// The category filter defaults to null for both expenses and income, while GetProfit takes
		/// no category at all.
		/// </summary>
		double GetExpenses(GameDate fromDate, GameDate toDate, MoneyBillCategory category = null);

		double GetIncome(GameDate fromDate, GameDate toDate, MoneyBillCategory category = null);

		double GetProfit(GameDate fromDate, GameDate toDate);

		int GetAgentInstanceID();
	}
}
