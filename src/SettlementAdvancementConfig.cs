/*
 * Holds one setting, the advancement contract count, which defaults to 4.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	[Serializable]
	public class SettlementAdvancementConfig
	{
		public int advancementContracts = 4;
	}
}
