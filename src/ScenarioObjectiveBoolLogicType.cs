/*
 * Normal or Optional objective logic; Normal is 0, the default.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	public enum ScenarioObjectiveBoolLogicType
	{
		Normal,
		Optional
	}
}
