/*
 * Kinds of wormhole; the wormhole manager groups its wormholes by kind.
 */
namespace ProjectAutomata
{
	public enum WormholeType
	{
		NONE,
		BRIDGE,
		/// <summary>
		/// For tunnels, each entry pairs a mouth tile with its other end.
		/// </summary>
		TUNNEL,
		ORE,
		COMBINED,
		DISCONNECTED,
	}
}
