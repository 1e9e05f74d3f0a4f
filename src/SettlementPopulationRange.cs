using System;

namespace ProjectAutomata
{
	/// <summary>
	/// A band of starting populations and the share of new settlements that should start in it.
	/// </summary>
	[Serializable]
	public class SettlementPopulationRange
	{
		public int minPopulation;
		public int maxPopulation;
		public float coverage;
	}
}
