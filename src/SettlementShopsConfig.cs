/*
 * Serializable shop settings for settlements: tier demand modifiers, price modifiers, coverage and
 * a maximum.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	public class SettlementShopsConfig
	{
		public float[] demandTierModifiers;
		public ShopPriceModifier[] priceModifiers;
		public int shopPopulationCoverage = 100000;
		public int max = 9;
	}
}
