using System;

namespace ProjectAutomata
{
	/// <summary>
	/// What changed on a tile; World passes the union of the flags set since the last frame.
	/// </summary>
	[Flags]
	public enum WorldUpdateMask
	{
		NONE = 0,
		VISUALS = 1 << 0,
		WATER = 1 << 1,
		BLOCK = 1 << 2,
		WORMHOLES = 1 << 3,
		NETWORK_TILE_PLACED = 1 << 4,
		NETWORK_TILE_REMOVED = 1 << 5,
		ALL_NOVISUALS = WATER | BLOCK | WORMHOLES | NETWORK_TILE_PLACED | NETWORK_TILE_REMOVED,
		ALL = VISUALS | ALL_NOVISUALS,
	}
}
