/*
 * How graph nodes are indexed: regular, by approach direction, or by approach tile.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	public enum NodeIndexingMethod
	{
		REGULAR,
		APPROACH_DIR,
		APPROACH_TILE
	}
}
