/*
 * Task that, on start, pulls up to maxAmount of a product out of the vehicle's storage component
 * without putting it anywhere.
 */
namespace ProjectAutomata
{
	public class CheatDropoffTask : Task
	{
		protected ProductDefinition product;
		public int maxAmount;

		public CheatDropoffTask(ProductDefinition p, int maxAmount)
		{
			product = p;
			this.maxAmount = maxAmount;
		}

		protected override void StartTask()
		{
			var amountDropped = vehicle.GetComponent<IProductStorage>().Pull(product, maxAmount);
		}
	}
}
