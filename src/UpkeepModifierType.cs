using System;

namespace ProjectAutomata
{
	/// <summary>
	/// ALL = DIFFICULTY | ACTOR_MODIFIERS | BUILDING_EFFICIENCY = 7.
	/// </summary>
	[Flags]
	public enum UpkeepModifierType
	{
		DIFFICULTY = 1,
		ACTOR_MODIFIERS = 2,
		BUILDING_EFFICIENCY = 4,
		ALL = 7
	}
}
