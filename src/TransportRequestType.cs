/*
 * The kinds of transport request; INVALID is the default value.
 */
namespace ProjectAutomata
{
	public enum TransportRequestType
	{
		INVALID,
		DELIVER_TO,
		PICKUP_FROM
	}
}
