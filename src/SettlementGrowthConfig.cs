/*
 * Serializable tuning values for settlement growth, plus a check for which days consume products.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	public class SettlementGrowthConfig
	{
		public bool ShouldConsumeProducts(GameDate gameDate)
		{
			// An interval of zero or less means every day; with 15, only days whose count is a
			// multiple of 15 consume.
			return this.consumeProductsInterval <= 0 || gameDate.CountDays() % this.consumeProductsInterval == 0;
		}

		public int minPopulationLimit = 250000;
		public int maxPopulationLimit = 500000;
		public int maxProductsAffectingGrowth = 5;
		public int growthThreshold = 1;
		public int prosperityThreshold = 5;
		public int minGrowthPerConsumedProduct = 250;
		public int maxGrowthPerConsumedProduct = 750;
		public int consumeProductsInterval = 15;
	}
}
