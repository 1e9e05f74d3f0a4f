/*
 * Flags choosing which speed modifiers apply; ALL = 3 combines ACTOR_MODIFIERS = 1 and
 * BUILDING_EFFICIENCY = 2.
 */
using System;

namespace ProjectAutomata
{
	[Flags]
	public enum ProductionSpeedModifierType
	{
		NONE = 0,
		ACTOR_MODIFIERS = 1,
		BUILDING_EFFICIENCY = 2,
		ALL = 3
	}
}
