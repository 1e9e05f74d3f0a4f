/*
 * Single command that kills the settlement.
 */
namespace ProjectAutomata
{
	public interface ISettlementDeathManager
	{
		void KillSettlement();
	}
}
