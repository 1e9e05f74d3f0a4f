/*
 * Per-product tooltip text and enabled state for a product selection slot.
 */
namespace ProjectAutomata
{
	public interface IProductSelectionSlotCustomBehaviour
	{
		string GetTooltip(ProductDefinition product);

		bool IsEnabled(ProductDefinition product);
	}
}
