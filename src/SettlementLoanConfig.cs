/*
 * Serializable group of three formula references for a settlement loan's amount, duration and apr.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	public class SettlementLoanConfig
	{
		[GameDataObjectProperty(typeof(Formula), null)]
		public Formula amount;

		[GameDataObjectProperty(typeof(Formula), null)]
		public Formula duration;

		[GameDataObjectProperty(typeof(Formula), null)]
		public Formula apr;
	}
}
