/*
 * Flag set of logistics user options; AUTO_WH is bit 1, and NONE is the empty set.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	[Flags]
	public enum LogisticsUserOptions
	{
		NONE = 0,
		AUTO_WH = 1
	}
}
