/*
 * Daily production, consumption and net production rates per product, as floats.
 */
namespace ProjectAutomata
{
	public interface IProductionTracker
	{
		float GetDailyProduction(ProductDefinition product);

		float GetDailyConsumption(ProductDefinition product);

		float GetDailyNetProduction(ProductDefinition product);
	}
}
