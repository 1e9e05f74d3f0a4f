/*
 * Returns a label string for a modifier value by index.
 */
namespace ProjectAutomata
{
	public interface IUnlockableModifierValueLabelProvider
	{
		string GetLabel(int index);
	}
}
