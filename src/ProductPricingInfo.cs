/*
 * Per-product pricing state: base value, category-adjusted price, market modifier and trend.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	public class ProductPricingInfo
	{
		public float value;
		public float price;
		public float modifier;
		public PriceTrend trend;
	}
}
