/*
 * Flags for GetBills ordering: SORTED is 1 and is GetBills' default, UNSORTED is 2, and there is
 * no zero member.
 */
using System;

namespace ProjectAutomata
{
	[Flags]
	public enum MoneyAgentGetBillsOptions
	{
		SORTED = 1,
		UNSORTED = 2
	}
}
