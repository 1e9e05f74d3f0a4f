/*
 * One predicted recurring warehouse transport: product, amount, interval in days, and warehouse.
 */
namespace ProjectAutomata
{
	public struct PredictedRecurringTransport
	{
		public ProductDefinition definition;

		public int amount;

		public float daysInterval;

		public Warehouse warehouse;
	}
}
