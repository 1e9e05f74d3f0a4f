/*
 * Reports whether every consumer of a product is satisfied.
 */
namespace ProjectAutomata
{
	public interface IManualProductProvider
	{
		bool AllConsumersSatisfied(ProductDefinition product);
	}
}
