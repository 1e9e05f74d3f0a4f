/*
 * The states of a transport request; INVALID is the default value.
 */
namespace ProjectAutomata
{
	public enum TransportRequestStatus
	{
		INVALID,
		NEW,
		STARTED,
		SUCCEEDED,
		FAILED
	}
}
