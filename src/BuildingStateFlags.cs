/*
 * Serializable building state bits; CanWork combines UserEnabled and RequirementsMet into one
 * mask.
 */
using System;

namespace ProjectAutomata
{
	[Flags]
	[Serializable]
	public enum BuildingStateFlags : uint
	{
		None = 0,
		UserEnabled = (1 << 0),
		RequirementsMet = (1 << 1),
		IsWorking = (1 << 2),
		CanWork = (UserEnabled | RequirementsMet)
	}
}
