/*
 * A single parameterless check that returns whether a demolition may go ahead.
 */
namespace ProjectAutomata
{
	public interface IDemolishValidator
	{
		bool Validate();
	}
}
