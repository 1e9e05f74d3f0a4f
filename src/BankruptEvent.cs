/*
 * Event payload carrying only the actor that went bankrupt.
 */
namespace ProjectAutomata
{
	public struct BankruptEvent
	{
		public IActor actor;
	}
}
