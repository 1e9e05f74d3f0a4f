/*
 * Callback carrying the IMineable and an amount when its resource amount changes.
 */
namespace ProjectAutomata
{
	public delegate void ResourceAmountChangedEventHandler(IMineable mineable, int amount);
}
