/*
 * Mineable resource: MineResource tries to take an amount and returns a bool, and
 * resourceAmountChanged reports the source and an amount.
 */
namespace ProjectAutomata
{
	public interface IMineable
	{
		int resourceAmount { get; }

		event ResourceAmountChangedEventHandler resourceAmountChanged;

		bool MineResource(int amount);
	}
}
