/*
 * Kinds of loan, starter, settlement, bankruptcy and fine, as passed to CanTakeNewLoan.
 */
namespace ProjectAutomata
{
	public enum LoanType
	{
		STARTER,
		SETTLEMENT,
		BANKRUPTCY,
		FINE
	}
}
