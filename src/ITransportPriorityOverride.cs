/*
 * Supplies a TransportPriority to use in place of the usual one.
 */
namespace ProjectAutomata
{
	public interface ITransportPriorityOverride
	{
		TransportPriority GetTransportPriority();
	}
}
