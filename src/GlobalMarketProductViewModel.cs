/*
 * Inherits all price, modifier and trend state from ProductPriceViewModel without adding anything.
 */
namespace ProjectAutomata
{
	public class GlobalMarketProductViewModel : ProductPriceViewModel
	{
	}
}
