namespace ProjectAutomata
{
	public interface ISettlementNeedsFulfiller
	{
		void TryFulfillNeeds();
	}
}
