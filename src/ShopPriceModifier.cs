/*
 * Serializable pair linking a product count to a price modifier.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	public class ShopPriceModifier
	{
		public int productCount = 1;

		public float priceModifier = 1f;
	}
}
