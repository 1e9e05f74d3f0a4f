/*
 * Four cashflow levels for an actor, numbered zero to three in declared order.
 */
namespace ProjectAutomata
{
	public enum ActorCashflow
	{
		BLEEDING,
		LOSING, 
		GAINING,
		PROSPERING,
	}
}
