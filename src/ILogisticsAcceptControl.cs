/*
 * Decides whether a product is accepted from a given actor.
 */
namespace ProjectAutomata
{
	public interface ILogisticsAcceptControl
	{
		bool CanAccept(IActor actor, ProductDefinition product);
	}
}
