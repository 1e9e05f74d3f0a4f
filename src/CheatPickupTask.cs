/*
 * Task that puts maxAmount of a product straight into the vehicle's storage on its first update,
 * then finishes because UpdateTask returns false.
 */
namespace ProjectAutomata
{
	public class CheatPickupTask : Task
	{
		protected ProductDefinition definition;
		protected int maxAmount;

		public CheatPickupTask(ProductDefinition definition, int maxAmount)
		{
			this.definition = definition;
			this.maxAmount = maxAmount;
		}

		protected override bool UpdateTask()
		{
			vehicle.productStorage.Put(definition, maxAmount);
			return false;
		}
	}
}
