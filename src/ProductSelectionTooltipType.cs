/*
 * Simple or advanced tooltip for product selection.
 */
namespace ProjectAutomata
{
	public enum ProductSelectionTooltipType
	{
		SIMPLE,
		ADVANCED
	}
}
