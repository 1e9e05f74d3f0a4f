/*
 * Direction of a price: stable, going up or going down.
 */
namespace ProjectAutomata
{
	public enum PriceTrend
	{
		STABLE,
		GOING_UP,
		GOING_DOWN
	}
}
