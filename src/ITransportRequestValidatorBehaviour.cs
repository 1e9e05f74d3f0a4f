/*
 * Saved component that accepts or rejects a transport request handle.
 */
namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public interface ITransportRequestValidatorBehaviour
	{
		bool ValidateRequest(TransportRequestHandle request);
	}
}
