/*
 * Returns a tooltip string for a modifier value by index.
 */
namespace ProjectAutomata
{
	public interface IUnlockableModifierValueTooltipProvider
	{
		string GetTooltip(int index);
	}
}
