/*
 * Actor component that holds loans: the current list and a cap on their number, checks before
 * taking a new loan by type or from a settlement, and checks before repaying. AddLoan records the
 * granting actor, loan info, amount, interest and duration, with an optional event source that
 * defaults to null; loanRepaid fires with the repaid Loan. Its attribute marks it as a savegame
 * entity component.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public interface ILoansAgent : IActorComponent
	{
		int maxLoans { get; }

		List<Loan> loans { get; }

		event Action<Loan> loanRepaid;

		void AddLoan(IActor grantingActor, LoanInfo info, float amount, float interest, int duration, StaticWorldEventData e = null);

		bool CanRepay(Loan loan);

		void RepayLoan(Loan loan);

		bool CanTakeNewLoan(LoanType loanType);

		bool CanTakeLoanFromSettlement(SettlementBase settlement);
	}
}
