/*
 * uint pathfinding flags with one bit per option; DEFAULT equals NONE at 0, and MULTITHREADED |
 * USE_CACHE gives 3.
 */
using System;

namespace ProjectAutomata
{
	[Flags]
	public enum PathfinderOptions : uint
	{
		NONE = 0u,
		MULTITHREADED = 1u,
		USE_CACHE = 2u,
		ANALYSIS = 4u,
		DISABLE_NON_ADJACENT = 8u,
		PROHIBIT_NON_45DEGREE_TURNS = 0x10u,
		REVERSED_PATH = 0x20u,
		DEFAULT = 0u
	}
}
